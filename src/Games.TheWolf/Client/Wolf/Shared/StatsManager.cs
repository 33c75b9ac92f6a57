/*
 * Collects session, economy, purchase and gameplay analytics for the player held by UserManager
 * and sends them as Amplitude events, with Adjust, Facebook and Singular used for session and
 * revenue tracking. Every event passes through LogEvent, which builds segmentation properties with
 * AppendSegmentationStats, runs the optional LogEventHook and UserPropertyHook, and then sends
 * user properties and the event to Amplitude. SessionStart compares the user's saved timestamps to
 * decide whether a new session has begun. If one has, it flushes the previous session's
 * accumulated flows through SendSessionEndData, takes a start-of-session snapshot that later
 * events carry, and updates daily counters. SessionEnd records the time that the next SessionStart
 * measures from, and separate heartbeat dictionaries keep gameplay, spin and general data until
 * callers read and clear them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using Engine;
using Facebook.Unity;
using Talvirio;
using com.adjust.sdk;
using System.Linq;

/// <summary>
/// A process-wide singleton reached through Instance. The private constructor means all state
/// below, including the FTUE counters, the session snapshot and the heartbeat buffers, is shared by
/// every caller.
/// </summary>
public class StatsManager
{
    //Gameplay heartbeat types
    public const string HEARTBEAT_INFLOW = "Inflow";
    /// <summary>
    /// Stat names containing this text carry a currency name after it, which
    /// AppendHeartbeatStatsData splits off. For example, "Inflow_ResourcesGems" gives the currency
    /// "Gems".
    /// </summary>
    public const string HEARTBEAT_INFLOW_RESOURCES = "Inflow_Resources";
    public const string HEARTBEAT_OUTFLOW = "Outflow";
    public const string HEARTBEAT_SPINS = "Spins";
    public const string HEARTBEAT_BONUS = "Bonus";
    public const string HEARTBEAT_FREESPINS = "Freespins";
    public const string HEARTBEAT_BIGWIN = "BigWin";
    public const string HEARTBEAT_MEGAWIN = "MegaWin";
    public const string HEARTBEAT_EPICWIN = "EpicWin";
    public const string HEARTBEAT_FIVEOFAKIND = "5OfAKind";
    public const string HEARTBEAT_PLAYERVIEW = "PlayerView";

    // Try to prevent multiple amplitude sessions starting overlapping
    public static long SESSION_TIMEOUT = 30;

    /// <summary>
    /// Created lazily by Instance the first time it is read.
    /// </summary>
    static private StatsManager instance;

    /// <summary>
    /// Set by the first effective Init call. SessionStart clears it so that a timed-out session can
    /// start Amplitude again. SESSION_TIMEOUT is in seconds, because it is compared against
    /// TotalSeconds.
    /// </summary>
    bool Initialized = false;

    /// <summary>
    /// True when the last effective Init came with byLoad set. While it is true, Init does nothing
    /// even after Initialized has been cleared. SessionStart resets it right after its own Init
    /// attempt.
    /// </summary>
    bool InitializedByLoad = false;
    /// <summary>
    /// Turned on by NewInstall. Every FTUE method below does nothing while it is false.
    /// </summary>
    public bool TrackFTUE;
    /// <summary>
    /// Counters for the FTUE methods. They live only in this object, so they start again from zero
    /// in each new process.
    /// </summary>
    int FTUESpinCount = 0;
    int FTUEBigWinCount = 0;
    int FTUEFreeSpinCount = 0;
    int FTUEBonusCount = 0;

    double FTUEHighestCredits = 1;

    /// <summary>
    /// Milestone names already sent, so that FTUEMilestone sends each name at most once per
    /// process.
    /// </summary>
    public List<string> TrackedFTUEMilestones = new List<string>();


    private StatsManager()
    {
    }

    public string GameLocation { get; set; }
    /// <summary>
    /// Called by LogEvent with the event name and the event's own parameter dictionary before the
    /// Amplitude call, so keys a subscriber adds are sent with the event. SessionStart subscribes
    /// LogSeedStats here.
    /// </summary>
    public Action<string, Dictionary<string,object>> LogEventHook { get; set; }
    /// <summary>
    /// Called by LogEvent with the segmentation properties built for that event, before they are
    /// set as Amplitude user properties.
    /// </summary>
    public Action<string, Dictionary<string, object>> UserPropertyHook { get; set; }

    /// <summary>
    /// Only the first call does any work. It starts Amplitude only when an AmplitudeConfig exists,
    /// and it records byLoad in InitializedByLoad.
    /// </summary>
    public void Init(bool byLoad = false)
    {
        if (!Initialized && !InitializedByLoad)
        {
            AmplitudeConfig amplitudeConfig = PlatformConstants.GetConfig<AmplitudeConfig>();
            if (amplitudeConfig != null)
            {
                string Key = amplitudeConfig.Key;
                bool LOGGING = false;

                RocketAmplitude.Instance.UseAdID();
                RocketAmplitude.Instance.init(Key);

                RocketAmplitude.Instance.startSession();

                RocketAmplitude.Instance.logging = LOGGING;
            }

            // Marked even when there is no Amplitude config, so later calls do nothing and the
            // missing config is not retried unless SessionStart clears the flag.
            Initialized = true;
            InitializedByLoad = byLoad;
        }
    }

    /// <summary>
    /// Lazily creates the single instance on first read and returns that same object afterwards.
    /// </summary>
    public static StatsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new StatsManager();
            }

            return instance;
        }
    }

    /// <summary>
    /// Forwards the id to Amplitude only when an AmplitudeConfig exists. Otherwise the call does
    /// nothing.
    /// </summary>
    public void SetUserId(string userId)
    {
        if (PlatformConstants.GetConfig<AmplitudeConfig>() != null)
        {
            RocketAmplitude.Instance.setUserId(userId);
        }
    }

    public void SetAge(int age)
    {
    }

    public void SetGender(int gender)
    {
    }

    /// <summary>
    /// Logs an event with an empty parameter dictionary. LogEvent still adds the sum key, which is
    /// 0 here.
    /// </summary>
    public void QuickEvent(string eventName, bool primary = false)
    {
        LogEvent(eventName, new Dictionary<string, object>(), false, 0, primary);
    }

    /// <summary>
    /// Sends a name only while TrackFTUE is on and only the first time that name is seen. The name
    /// is recorded after Milestone runs, so it is never sent twice.
    /// </summary>
    public void FTUEMilestone(string eventName)
    {
        if (TrackFTUE && !TrackedFTUEMilestones.Contains(eventName))
        {
            Milestone(eventName);
            TrackedFTUEMilestones.Add(eventName);
        }
    }

    public void FTUESpin()
    {
        if (TrackFTUE)
        {
            FTUESpinCount++;
            // Fires on every 15th spin up to 300, giving ftue_spins_15, ftue_spins_30 and so on up
            // to ftue_spins_300, which is twenty milestones in all. Past 300 the counter keeps
            // growing but nothing more is sent.
            if (FTUESpinCount % 15 == 0 && FTUESpinCount > 0 && FTUESpinCount <= 300)
            {
                FTUEMilestone ("ftue_spins_" + FTUESpinCount);
            }
        }
    }

    public void FTUEBigWin()
    {
        if (TrackFTUE)
        {
            FTUEBigWinCount++;
            // Only the first ten big wins send a milestone, ftue_bigwin_1 through ftue_bigwin_10.
            // The counter keeps counting after that.
            if (FTUEBigWinCount <= 10)
            {
                FTUEMilestone("ftue_bigwin_" + FTUEBigWinCount);
            }
        }
    }

    public void FTUEFreeSpin()
    {
        if (TrackFTUE)
        {
            FTUEFreeSpinCount++;
            // Same scheme as big wins: ftue_freespin_1 through ftue_freespin_10, and nothing after
            // the tenth.
            if (FTUEFreeSpinCount <= 10)
            {
                FTUEMilestone("ftue_freespin_" + FTUEFreeSpinCount);
            }
        }
    }

    public void FTUEBonus()
    {
        if (TrackFTUE)
        {
            FTUEBonusCount++;
            // Same scheme again: ftue_bonus_1 through ftue_bonus_10.
            if (FTUEBonusCount <= 10)
            {
                FTUEMilestone("ftue_bonus_" + FTUEBonusCount);
            }
        }
    }

    public void Milestone(string eventName)
    {
    }

    /// <summary>
    /// Converts dictionary parameters to Strings
    /// </summary>
    /// <param name="parameters">Dictionary of parameters</param>
    /// <param name="maxParams">Max count of parameters to send. 0 for all</param>
    /// <returns></returns>
    public Dictionary<string, string> ConvertParamsToString(Dictionary<string, object> parameters, int maxParams = 0)
    {
        // Entries whose key or value is null are reported with Debug.LogError and left out. Other
        // values are converted with ToString. A maxParams of zero or less means there is no limit.
        var oResults = new Dictionary<string, string>();

        int n = 0;
        foreach (var item in parameters)
        {
            if (item.Key != null && item.Value != null)
                oResults[item.Key] = item.Value.ToString();
            else
                UnityEngine.Debug.LogError(String.Format("Stats Null Param: key - {0}", item.Key));

            if (maxParams > 0)
            {
                if (++n > maxParams)
                    break;
            }
        }

        return oResults;
    }

    /// <summary>
    /// Lower-case names of the events that LogSeedStats adds seed values to. LogSeedStats
    /// lowercases the incoming name first, so names such as "startSessionPlayerInfo" and
    /// "selectMachine" match.
    /// </summary>
    static HashSet<string> EventNamesForSeedTracking = new HashSet<string>{
        "buypageclickpackage",
        "buypagepurchasesuccess",
        "buypageview",
        "economycreditinflow",
        "economycreditoutflow",
        "levelup",
        "outofcredits",
        "purchase",
        "purchase_invalid",
        "purchase_unsure",
        "purchase_verified",
        "ratemachinedialogcancel",
        "ratemachinedialogcompleted",
        "ratemachinedialogview",
        "selectmachine",
        "session_start",
        "session_end",
        "startsessionplayerinfo",
        "tournament"
    };

    /// <summary>
    /// The subset of seed-tracked events that receive the seeds of every machine in the bundle
    /// config, rather than only the last machine spun.
    /// </summary>
    static HashSet<string> EventNamesNeedingAllMachineSeeds = new HashSet<string>()
    {
        "session_start",
        "session_end",
        "startsessionplayerinfo",
    };

    /// <summary>
    /// Every event goes through here. parameters must be non-null and must not already contain a
    /// "sum" key, because Dictionary.Add throws on a duplicate. The dictionary is changed in place,
    /// so a caller that reuses it will see the added sum and any seed keys.
    /// </summary>
    public void LogEvent(string eventName, Dictionary<string, object> parameters, bool isTimed = false, long CLV = 0, bool primary = false, double sum = 0)
    {
        parameters.Add("sum", sum);

        Dictionary<string, object> segParams = new Dictionary<string, object>();
        // A NullReferenceException while building segmentation is logged, and the event is still
        // sent with whatever properties were added before the failure. Other exception types
        // propagate to the caller.
        try
        {
            AppendSegmentationStats(segParams);
        }
        catch (NullReferenceException e)
        {
            UnityEngine.Debug.LogError("Segmentation data NullReferenceError: " + e.ToString());
        }

        // The hook runs before Amplitude receives parameters. This is why keys it adds, such as
        // the seeds from LogSeedStats, become part of the logged event.
        if (LogEventHook != null)
        {
            LogEventHook(eventName, parameters);
        }

        if (UserPropertyHook != null)
        {
            UserPropertyHook(eventName, segParams);
        }

        // Segmentation goes to Amplitude as user properties, separate from the event's own
        // parameters.
        RocketAmplitude.Instance.setUserProperties(segParams);
        RocketAmplitude.Instance.logEvent(eventName, parameters);
    }

    /// <summary>
    /// Called when a session starts or resumes. It decides whether this counts as a new session and
    /// runs the per-session bookkeeping only in that case. A call within SESSION_TIMEOUT seconds of
    /// the last SessionEnd continues the old session.
    /// </summary>
    public void SessionStart()
    {
        User user = UserManager.Instance.User;

        // only count as one session if events are within the session timeout.
        // Any events outside the session timeout count as a new session
        bool startNewSession = false;

        // A null install date marks a new player. NewInstall stamps the date and logs install and
        // levelUp, and the first session always counts as new.
        if (user.Stats.InstallDate == null)
        {
            NewInstall();
            startNewSession = true;
        }

        // Example: SessionEnd stamped 12:00:00 and this runs at 12:00:45. Since 45 > 30 seconds, a
        // new session starts. A null stamp never starts a new session through this check.
        if (user.Stats.LastPossibleSessionEnd != null &&
            (DateTime.UtcNow - user.Stats.LastPossibleSessionEnd.Value).TotalSeconds > SESSION_TIMEOUT)
        {
            startNewSession = true;

            // Re-initialize Amplitude for the new session
            Initialized = false;
            // If Init last ran with byLoad true, InitializedByLoad is still set at this point, so
            // this call does nothing and the load-time Amplitude session is kept. Clearing the
            // flag just below lets later timeouts re-initialize.
            Init();
        }
        InitializedByLoad = false;

        // Attach stats that must be sent with EVERY event
        LogEventHook -= LogSeedStats;
        // Removing before adding keeps exactly one LogSeedStats subscription, however many times
        // SessionStart runs.
        LogEventHook += LogSeedStats;



        if (startNewSession)
        {
            // Flows from the previous session that were never sent are sent now.
            // SendSessionEndData clears them, so they are not added into the new session's totals.
            if (!user.Stats.SessionDataFlushed)
            {
                SendSessionEndData();
            }

            // Cleared again, even though SendSessionEndData just set it, so that this new
            // session's data is flushed at the next new session.
            user.Stats.SessionDataFlushed = false;

            user.Stats.HasSpunOnceThisSession = false;

            // The snapshot taken here is merged into the user properties of every later event by
            // AppendSegmentationStats.
            SetSessionStartStats();

            // Log Session starting stats
            UserManager.Instance.User.GetResource("Sessions").Count++;

            // Track credits at session start
            UserManager.Instance.SessionStartingCredits = UserManager.Instance.User.Credits;

            // When stages exist, the reported level is the active stage ID, or one past the last
            // stage ID when no stage is active. For example, stages 1 to 5 with none active gives
            // 6. levelBucket still uses the plain level number.
            int usersLevel = user.Level.LevelNum;

            if (StageManager.Instance.Stages != null && StageManager.Instance.Stages.Count > 0)
            {
                usersLevel = (StageManager.Instance.GetActiveStage() != null)
                    ? StageManager.Instance.GetActiveStage().ID
                    : StageManager.Instance.Stages.Last().ID + 1;
            }
                        
            // sessionStats is captured by the Facebook callbacks below and logged asynchronously,
            // so it may be sent after the rest of this method has finished. installWeek relies on
            // InstallDate having been set before this point.
            var sessionStats = new Dictionary<string, object>() {
                { "level", usersLevel.ToString() },
                { "UserID", user.UserID },
                { "levelBucket", getLevelBucket(user.Level.LevelNum) },
                { "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") },
                { "payerStatus", user.Stats.PayerStatus.ToString() },
                { "payerStatusVerified", user.Stats.PayerStatusVerified.ToString() },
                { "playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString() },
                { "totalCredits", user.Credits.ToString() },
                { "totalCreditsBucket", getCreditsBucket(user.Credits) },
                { "pendingIncentives", user.PendingIncentives.Count.ToString() },
                { "currentSpins", user.GetResource(Engine.Machine.LobbyWheelMachine.SpinAmountKey).Count },
            };

            // Add VIP stats.
            VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
            if (vipConfig != null)
            {
                sessionStats["vipTier"] = VIPUserEx.CalculateVIPTier(user, vipConfig.Tiers);
                sessionStats["vipPoints"] = VIPUserEx.GetVIPPoints(user);
            }

            GameEvent activeEvent = GameEventManager.Instance.ActiveEvent;
            if (activeEvent != null)
            {
                sessionStats["activeEvent"] = activeEvent.Key;
            }

            // Adds one machineLevel_ key per bundle in the last bundle config, named after that
            // bundle.
            foreach (var bundle in user.LastBundleConfig.Bundles)
            {
                sessionStats[$"machineLevel_{bundle.Name}"] = bundle.Level;
            }

            // startSessionPlayerInfo is logged once on either path. If Facebook returns an app
            // link, the event is logged with it; otherwise it is logged after the deferred app
            // link lookup, whether or not that lookup finds a link.
            FB.GetAppLink((IAppLinkResult result) =>
            {
                if (result != null && string.IsNullOrEmpty(result.Error))
                {
                    // Url is preferred, and TargetUrl is used when Url is empty.
                    string link = string.IsNullOrEmpty(result.Url) ? result.TargetUrl : result.Url;
                    if (!string.IsNullOrEmpty(link))
                    {
                        sessionStats["deepLink"] = link;
                        LogEvent("startSessionPlayerInfo", sessionStats, primary: true);
                        return;
                    }
                }

                FB.Mobile.FetchDeferredAppLinkData(
                  defferedResult =>
                    {
                        if (defferedResult != null && string.IsNullOrEmpty(defferedResult.Error))
                        {
                            string link = string.IsNullOrEmpty(defferedResult.Url) ? defferedResult.TargetUrl : defferedResult.Url;

                            if (!string.IsNullOrEmpty(link))
                            {
                                // A deferred link is also stored on IncentiveManager, which does
                                // not happen for a direct app link.
                                IncentiveManager.DefferedAppLink = link;
                                sessionStats["deepLink"] = link;
                            }
                        }

                        LogEvent("startSessionPlayerInfo", sessionStats, primary: true);
                  });
            });

            // Purchase history is sent only for players who have paid.
            if (user.Stats.PayerStatus)
            {
                Dictionary<string, object> sessionPurchaseHistory =
                        new Dictionary<string, object>() {
                            { "totalPurchased", user.Stats.SumPurchases.ToString() },
                            { "firstPurchasePrice", user.Stats.FirstPurchasePrice.ToString() },
                            { "totalTransactions", user.Stats.TotalTransactions.ToString() },
                            { "totalSpend", user.Stats.TotalSpend.ToString() }
                        };
                LogEvent("startSessionPurchaseHistory", sessionPurchaseHistory, primary: true);
            }

            if (user.Stats.LastPlayed != null)
            {
                TimeSpan lastPlayedSpan = DateTime.UtcNow - user.Stats.LastPlayed.Value;
                // A gap longer than 7 days logs reactivate. The bucket is 30d when the gap is over
                // 30 days and 7d otherwise, so 12.5 days gives 7d.
                if (lastPlayedSpan.TotalDays > 7)
                {
                    Dictionary<string, object> sessionReactivateInfo =
                        new Dictionary<string, object>() {
                            { "lastPlayed", lastPlayedSpan.TotalDays.ToString() },
                            { "reactivateBucket", (lastPlayedSpan.TotalDays > 30) ? "30d" : "7d" },
                            { "reactivationWeek", GetWeekOf(Util.ToPST(DateTime.UtcNow)).ToString("d") },
                            { "reactivationDay", Util.ToPST(DateTime.UtcNow).ToString("d") }
                        };
                    LogEvent("reactivate", sessionReactivateInfo, primary: false);
                }

                // This is a difference of local calendar day numbers, not elapsed time. Last play
                // at 23:50 and now 00:10 the next day gives 1. A value of one or more resets the
                // daily bonus flag. Two or more, meaning a whole day was skipped, resets the
                // consecutive-days count.
                double lastPlayedDays = Math.Floor((Util.ConvertToLocal(DateTime.UtcNow) - DateTime.MinValue).TotalDays) -
                    Math.Floor((Util.ConvertToLocal(user.Stats.LastPlayed.Value) - DateTime.MinValue).TotalDays);

                if (lastPlayedDays >= 1)
                {
                    user.GetResource("Daily_Bonus_Collected").Count = 0;
                }

                if (lastPlayedDays >= 2)
                {
                    user.GetResource("Concurrent_Days_Played").Count = 0;
                }

                // Reset on every new session for a player who has played before.
                user.GetResource("TangoGiftReceived").Count = 0;
            }

            //Session start token...
            var sessionStartToken = PlatformConstants.GetConfig<AdjustConfig>().SessionStartToken;
            // Adjust gets a session event for every new session. The AdjustConfig is dereferenced
            // without a null check, so it must exist.
            var sessionStartEvent = new AdjustEvent(sessionStartToken);
            Adjust.trackEvent(sessionStartEvent);

            // Runs for the first session of a PST calendar day, or the first session ever. It
            // sends daily player info and a retained_d milestone, advances the consecutive-day
            // count, and uses up one grace day.
            if ((user.Stats.LastPlayedDay == null) || (Util.ToPST(DateTime.UtcNow).Date != Util.ToPST(user.Stats.LastPlayedDay.Value).Date))
            {
                var sessionFirstStats = new Dictionary<string, object>() {
                    { "level", user.Level.LevelNum.ToString() },
                    { "UserID", user.UserID },
                    { "levelBucket", getLevelBucket(user.Level.LevelNum) },
                    { "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") },
                    { "payerStatus", user.Stats.PayerStatus.ToString() },
                    { "payerStatusVerified", user.Stats.PayerStatusVerified.ToString() },
                    { "playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString() },
                    { "totalCredits", user.Credits.ToString() },
                    { "totalCreditsBucket", getCreditsBucket(user.Credits) },
                    { "pendingIncentives", user.PendingIncentives.Count.ToString() },
                };

                LogEvent("firstSessionPlayerInfo", sessionFirstStats, primary:true);

                // The suffix is whole days since install, so a player installed 3.7 days ago gives
                // retained_d3.
                Milestone("retained_d" + Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString());

                if (user.Stats.PayerStatus)
                {
                    Dictionary<string, object> firstSessionPurchaseHistory =
                            new Dictionary<string, object>() {
                                { "totalPurchased", user.Stats.SumPurchases.ToString() },
                                { "firstPurchasePrice", user.Stats.FirstPurchasePrice.ToString() },
                                { "totalTransactions", user.Stats.TotalTransactions.ToString() },
                                { "totalSpend", user.Stats.TotalSpend.ToString() }
                            };
                    LogEvent("firstSessionPurchaseHistory", firstSessionPurchaseHistory, primary: true);
                }

                // Stamped so that later sessions on the same PST day skip this block.
                user.Stats.LastPlayedDay = DateTime.UtcNow;

                // Setup Rating Promotion day count
                user.GetResource("Concurrent_Days_Played").Count++;

                // Use up one grace day
                if (user.GetResource("ManagedGraceDays").Count > 0)
                {
                    // Only decremented while positive, so this step never takes the count below
                    // zero.
                    user.GetResource("ManagedGraceDays").Count--;
                }
            }

            //Setup Rating Promotion Nag Count
            user.GetResource("RatingSessionDays").Count++;

            // Stamped after the gap checks above, so those checks compared against the previous
            // session's value.
            user.Stats.LastPlayed = DateTime.UtcNow;

            // A bump time of zero or less turns the upper-band bump off. The first pass only
            // records the date. After that, each new session at least that many minutes after the
            // stored date adds ManagedUpperBandDailyBump to SpinsSinceUpperBand and restarts the
            // clock.
            if (GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBumpTime > 0.0)
            {
                var key = "LastManagedUpperBandDailyBump";
                var lastManagedUpperBandDailyBump = user.GetDate(key);
                if (lastManagedUpperBandDailyBump == null)
                {
                    user.SetDate(key, DateTime.UtcNow);
                }
                else
                {
                    DateTime? lastUpperBandFirstGameTime =
                        lastManagedUpperBandDailyBump + TimeSpan.FromMinutes(GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBumpTime);


                    // Example: with a bump time of 1440 minutes and a stored date 25 hours ago, 24
                    // hours have passed, so the bump applies and the date becomes now.
                    if (lastUpperBandFirstGameTime != null && lastUpperBandFirstGameTime < DateTime.UtcNow)
                    {
                        user.GetResource("SpinsSinceUpperBand").Count += GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBump;
                        user.SetDate(key, DateTime.UtcNow);
                    }
                }
            }
        }
        else if (UserManager.Instance.UpdatedThisSession)
        {
            // The same session is continuing. If user data changed, the flag is consumed and
            // Updated is called once.
            UserManager.Instance.UpdatedThisSession = false;
            Updated();
        }
    }

    /// <summary>
    /// Logs startSessionSocialData with friend counts when logged in to Facebook. Otherwise it logs
    /// only fbConnected as false.
    /// </summary>
    public void SendSocialData()
    {
        if (FB.IsLoggedIn)
        {
            int friendsCount = 0;
            int friendsInstalled = 0;
            // Every friend key counts toward fbFriends, and only friends marked Installed count
            // toward fbConnectedFriends.
            foreach (var fbid in UserManager.Instance.User.FBFriends.Keys)
            {
                if (UserManager.Instance.User.FBFriends[fbid].Installed)
                {
                    friendsInstalled++;
                }
                friendsCount++;
            }

            Dictionary<string, object> socialData =
                new Dictionary<string, object>() {
                    { "fbConnected", "true" },
                    { "fbFriends", friendsCount.ToString() },
                    { "fbConnectedFriends", friendsInstalled.ToString() }
            };

            LogEvent("startSessionSocialData", socialData, primary: true);
        }
        else
        {
            LogEvent("startSessionSocialData", new Dictionary<string, object>() 
                                                        {
                                                            { "fbConnected", "false" },
                                                        }, primary: true);
        }
    }

    /// <summary>
    /// Adds segmentation keys to original in place and returns the same dictionary. Nothing is
    /// added when UserManager reports a failed load. A key written later replaces an earlier one,
    /// so the session snapshot and social stats, merged last, win any name clash.
    /// </summary>
    public Dictionary<string, object> AppendSegmentationStats(Dictionary<string, object> original)
    {
        if (UserManager.Instance != null && !UserManager.Instance.LoadFailed)
        {
            List<String> defaultExperimentNames = UserManager.Instance.GetAllExperimentNames();

            foreach (string experimentName in defaultExperimentNames)
            {
                // Each local experiment becomes an Experiment_ key and each network experiment a
                // NetworkExperiment_ key, so names from the two sets cannot overwrite each other.
                original["Experiment_" + experimentName] = UserManager.Instance.GetExperiment(experimentName).ToString();
            }

            foreach (string remoteExperimentName in Talvirio.NetworkConfig.Experiments.ExperimentNames)
            {
                original["NetworkExperiment_" + remoteExperimentName] = Talvirio.NetworkConfig.Experiments.GetVariant(remoteExperimentName);
            }

            User user = UserManager.Instance.User;

            if (user != null)
            {
                original["totalCredits"] = user.Credits.ToString();
                original["totalCreditsBucket"] = getCreditsBucket(user.Credits);

                int usersLevel = user.Level.LevelNum;

                // Same stage-based level as in SessionStart: the active stage ID, or one past the
                // last stage ID when no stage is active.
                if (StageManager.Instance.Stages != null && StageManager.Instance.Stages.Count > 0)
                {
                    usersLevel = (StageManager.Instance.GetActiveStage() != null)
                        ? StageManager.Instance.GetActiveStage().ID
                        : StageManager.Instance.Stages.Last().ID + 1;
                }

                original["level"] = usersLevel.ToString();
                original["levelBucket"] = getLevelBucket(user.Level.LevelNum);
                original["payerStatus"] = user.Stats.PayerStatus.ToString();
                original["payerStatusVerified"] = user.Stats.PayerStatusVerified.ToString();
                original["fbStatus"] = user.IsFBUser.ToString();
                original["paymentStrictMode"] = UserManager.Instance.StrictPurchaseGranting();
                original["managedResultMode"] = user.ResultMode.ToString();
                original["GameConfigVersion"] = GameConfig.Instance.ManagedGameConfig.ConfigVersion.ToString();
                original["BundleConfigVersion"] = user.LastBundleConfig != null ? user.LastBundleConfig.ConfigVersion.ToString() : string.Empty;
                original["RemoteConfigVersion"] = RemoteConfig.LastLoadedVersion;
                original["CrossVersionChallengeConfigVersion"] = ChallengeManager.CROSS_VERSION_CONFIG_VERSION;
                original["legacyUserId"] = user.LegacyUserId ?? string.Empty;
                original["registeredEmail"] = user.Stats.RegisteredEmail;
                original["completedChallenges"] = user.Stats.ChallengesCompleted;

                double totalSpend = user.Stats.TotalSpend;
                original["totalSpend"] = totalSpend.ToString();

                // High-roller status is sticky. Once total spend reaches 4999 or the purchased
                // amount reaches 29995000, the flag is set on the saved stats, and nothing in this
                // class clears it.
                if(totalSpend >= 4999 || user.Stats.SumPurchases >= 29995000)
                {
                    user.Stats.IsHighRoller = true;
                }
                original["highRoller"] = user.Stats.IsHighRoller;

                // Add VIP stats.
                int vipTier = VIPUserEx.CalculateVIPTier(user);
                original["vipTier"] = vipTier;

                // Wild West: Add Energy/Upgrade Token totals.
                var missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
                // Energy and upgrade token totals are reported only when a MissionAppConfig
                // exists.
                if(missionConfig != null)
                {
                    original["totalEnergy"] = user.GetResource("Energy").Count;
                    original["totalUpgradeTokens"] = user.GetResource("UpgradeTokens").Count;
                }
            }

            original["unityVersion"] = UnityEngine.Application.unityVersion;

            // Network stats are copied key by key and can overwrite keys set above.
            foreach (var entry in RocketNetwork.GetNetworkStats())
                original[entry.Key] = entry.Value;

            // Only Facebook profile fields that are not empty are added.
            if (FacebookManager.Instance.LocalUser is FBUser fbuser)
            {
                if (!string.IsNullOrEmpty(fbuser.Id))
                    original["fbID"] = fbuser.Id;

                if (!string.IsNullOrEmpty(fbuser.Gender))
                    original["fbGender"] = fbuser.Gender;

                if (!string.IsNullOrEmpty(fbuser.AgeRange))
                    original["fbAge"] = fbuser.AgeRange;

                if (!string.IsNullOrEmpty(fbuser.Email))
                    original["fbEmail"] = fbuser.Email;
            }

            var seedConfig = UserManager.Instance.SeedConfig;
            if (seedConfig != null)
            {
                original["seedConfigVersion"] = seedConfig.FileVersion;
            }

            // track app bundle  
            original["gameCode"] = PlatformConstants.APP_PREFIX;
            

            // Add data from session start from player info event
            if (sessionStartStats != null)
            {
                // The snapshot is null until SetSessionStartStats first runs, so events sent
                // before the first new session carry none of these keys.
                foreach (var key in sessionStartStats.Keys)
                {
                    original[key] = sessionStartStats[key];
                }
            }

            // Add results from social data
            if (socialStats != null)
            {
                // socialStats stays null, and adds nothing, until SetSocialStats is called.
                foreach (var key in socialStats.Keys)
                {
                    original[key] = socialStats[key];
                }
            }
        }

        return original;
    }

    /// <summary>
    /// Snapshot of the player taken at the last new session, or null before the first one.
    /// </summary>
    Dictionary<string, object> sessionStartStats;

    /// <summary>
    /// Requires InstallDate to be set, because its Value is read. SessionStart ensures this by
    /// calling NewInstall first. platform is always reported as Android.
    /// </summary>
    public void SetSessionStartStats()
    {
        var user = UserManager.Instance.User;
        sessionStartStats = new Dictionary<string, object>();
        sessionStartStats["sessionStartTotalCredits"] = user.Credits.ToString();
        sessionStartStats["sessionStartTotalCreditsBucket"] = getCreditsBucket(user.Credits);
        sessionStartStats["sessionStartLevel"] = user.Level.LevelNum.ToString();
        sessionStartStats["UserID"] = user.UserID;
        sessionStartStats["sessionStartLevelBucket"] = getLevelBucket(user.Level.LevelNum);
        sessionStartStats["installWeek"] = GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d");
        sessionStartStats["installDate"] = Util.ToPST(user.Stats.InstallDate).Value.ToString("MM/dd/yyyy");
        sessionStartStats["sessionStartPayerStatus"] = user.Stats.PayerStatus.ToString();
        sessionStartStats["playerTenure"] = Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString();
        sessionStartStats["platform"] = "Android";
    }

    Dictionary<string, object> socialStats;

    public void SetSocialStats(Dictionary<string, object> data)
    {
        // Stores the caller's dictionary itself, not a copy, so the caller's later changes appear
        // in every following event.
        socialStats = data;
    }

    /// <summary>
    /// Builds a fresh dictionary of the current level, payer and credit fields. InstallDate must be
    /// set.
    /// </summary>
    public Dictionary<string, object> BuildPlayerStateStats()
    {
        User user = UserManager.Instance.User;

        return new Dictionary<string, object>(){
                { "level", user.Level.LevelNum.ToString() },
                { "levelBucket", getLevelBucket(user.Level.LevelNum) },
                { "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") },
                { "payerStatus", user.Stats.PayerStatus.ToString() },
                { "payerStatusVerified", user.Stats.PayerStatusVerified.ToString() },
                { "playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString() },
                { "totalCredits", user.Credits.ToString() },
                { "totalCreditsBucket", getCreditsBucket(user.Credits) },
            };
    }

    /// <summary>
    /// Once set, nothing in this class sets it back, so experiment stats are sent at most once per
    /// process.
    /// </summary>
    bool sentThisSession = false;

    public void SendExperimentStats()
    {
        if (!sentThisSession)
        {
            sentThisSession = true;

            var playerProperties = new Dictionary<string, object>();

            List<String> defaultExperimentNames = UserManager.Instance.GetAllExperimentNames();

            foreach (string experimentName in defaultExperimentNames)
            {
                // Local experiments use their bare name as the key here, and network experiments
                // get a Network_ prefix. The event name carries the stats game version.
                playerProperties[experimentName] = UserManager.Instance.GetExperiment(experimentName);
            }

            foreach (string remoteExperimentName in Talvirio.NetworkConfig.Experiments.ExperimentNames)
            {
                playerProperties["Network_" + remoteExperimentName] = Talvirio.NetworkConfig.Experiments.GetVariant(remoteExperimentName);
            }

            LogEvent("Experiments_" + PlatformConstants.STATS_GAME_VERSION, playerProperties, primary: true);
        }
    }

    /// <summary>
    /// Records a purchase before verification. price is in hundredths, so TotalSpend grows by price
    /// / 100; for example, 499 adds 4.99, and the same value becomes the event's sum. The first
    /// purchase also stores its price, level and tenure.
    /// </summary>
    public void TrackPurchase(double amount, double price, string source, string detail)
    {
        var user = UserManager.Instance.User;


        if (!user.Stats.PayerStatus)
        {
            user.Stats.PayerStatus = true;
            user.Stats.FirstPurchasePrice = price;
            user.Stats.FirstPurchaseLevel = user.Level.LevelNum;
            if (user.Stats.InstallDate != null)
            {
                user.Stats.FirstPurchaseTenure = (int)Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays);
            }
        }

        // Counters are updated before the event is built, so transactionNumber includes this
        // purchase.
        user.Stats.TotalTransactions += 1;

        user.Stats.TotalSpend += price / 100.0;
        RocketNetwork.TotalSpend = (float)user.Stats.TotalSpend;

        user.Stats.SumPurchases += amount;
        // creditsBeforePurchase buckets the current balance minus the purchased amount. For
        // example, 12000 credits after buying 10000 gives 2000, which is bucket 1001-5000.
        var purchaseData = new Dictionary<string, object>()
            {
                { "level", user.Level.LevelNum.ToString() },
                { "transactionNumber", user.Stats.TotalTransactions.ToString() },
                { "timeSinceLastTransaction", ((user.Stats.LastPurchase == null) ? "null" : (DateTime.UtcNow - user.Stats.LastPurchase.Value).TotalDays.ToString()) },
                { "purchaseAmount", amount.ToString() },
                { "purchasePrice", price.ToString() },
                { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount) },
                { "userID", user.UserID },
                { "source", source },
                { "detail", detail }
            };

        // Wild West: Add stats about first transaction
        if (user.Stats.FirstPurchaseLevel != null &&
            user.Stats.FirstPurchaseTenure != null)
        {
            purchaseData["firstTxnLevel"] = user.Stats.FirstPurchaseLevel.ToString();
            purchaseData["firstTxnTenure"] = user.Stats.FirstPurchaseTenure.ToString();
        }

        AddMissionPurchaseDetails(purchaseData);

        LogEvent("purchase", purchaseData, primary: false, CLV: 0, sum: price / 100.0);

        // Updated after logging, so timeSinceLastTransaction measured the gap since the previous
        // purchase.
        user.Stats.LastPurchase = DateTime.UtcNow;

        // Grant Grace Days
        if (UserManager.Instance.User.GetResource("ManagedGraceDays").Count <= 0)
        {
            // A negative grace-day count is raised to zero before the configured days are added.
            // For example, -2 with 3 configured ends at 3, not 1.
            UserManager.Instance.User.GetResource("ManagedGraceDays").Count = 0;
        }

        UserManager.Instance.User.GetResource("ManagedGraceDays").Count += GameConfig.Instance.ManagedGameConfig.ManagedGraceDays;
    }

    /// <summary>
    /// Logs the result of server verification: purchase_verified for Real, purchase_invalid for
    /// Fake, and purchase_unsure for anything else. Only a Real result sets CLV, and only a
    /// positive CLV drives the Adjust, Amplitude, Facebook and Singular revenue calls.
    /// </summary>
    public void TrackPurchaseVerification(
        string id,
        double amount,
        double price,
        double vipPoints,
        PurchaseVerificationResult result,
        PurchaseAttempt attempt)
    {
        User user = UserManager.Instance.User;

        if (!user.Stats.PayerStatusVerified && result == PurchaseVerificationResult.Real)
        {
            user.Stats.PayerStatusVerified = true;
        }

        string eventName;
        long CLV = 0;
        switch (result)
        {
            case PurchaseVerificationResult.Real:
                eventName = "purchase_verified";
                // CLV is the price truncated to whole hundredths, and the revenue sent is CLV /
                // 100, so a price of 499 reports 4.99.
                CLV = (long)price;

                user.Stats.PayerVerifiedCount++;
                break;
            case PurchaseVerificationResult.Fake:
                eventName = "purchase_invalid";
                break;
            default:
                eventName = "purchase_unsure";
                break;
        }

        // machine is before_spin when nothing has been spun this session, and isFeatured is false
        // in that case too.
        var data = new Dictionary<string, object>()
            {
                { "level", user.Level.LevelNum.ToString() },
                { "machine", String.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession) ? "before_spin" : UserManager.Instance.LastMachineSpunInSession },
                { "transactionNumber", user.Stats.TotalTransactions.ToString() },
                { "purchaseAmount", amount.ToString() },
                { "purchasePrice", price.ToString() },
                { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount) },
                { "userID", user.UserID },
                { "source", attempt.Source },
                { "detail", attempt.Detail },
                { "isFeatured", String.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession) ? false : (UserManager.Instance.User.GetResource("isFeatured").Count == 1)  },
            };

        // Wild West: Add stats about first transaction
        if (user.Stats.FirstPurchaseLevel != null &&
            user.Stats.FirstPurchaseTenure != null)
        {
            data["firstTxnLevel"] = user.Stats.FirstPurchaseLevel.ToString();
            data["firstTxnTenure"] = user.Stats.FirstPurchaseTenure.ToString();
        }

        // Track VIP Tier and Boost.
        int vipTier = VIPUserEx.CalculateVIPTier(user);
        data["vipTier"] = vipTier;

        VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();

        // Clamp the tier to the configured range
        if (vipTier < 0)
        {
            vipTier = 0;
        }
        else if (vipConfig != null && vipTier >= vipConfig.Tiers.Length)
        {
            vipTier = vipConfig.Tiers.Length - 1;
        }

        // With no VIPConfig, vip_boost is logged as null. Otherwise the clamped tier picks the
        // boost, so tier 7 with 5 configured tiers uses the last tier.
        VIPTier currentTier = vipConfig == null ? null : vipConfig.Tiers[vipTier];
        if (currentTier != null)
        {
            data["vip_boost"] = currentTier.CreditBonusPercent;
        }
        else
        {
            data["vip_boost"] = null;
        }

        data["vip_points"] = vipPoints;

        // Track Sales Info
        if (SaleManager.Instance != null)
        {
            // The sale fields are always present in the event, holding null when no sale is active
            // or there is no SaleManager.
            Sale activeSale = SaleManager.Instance.ActiveSale;
            if (activeSale != null)
            {
                data["sale_time_remaining"] = SaleManager.Instance.CalculateTimeRemaining(activeSale);
                data["sale_duration"] = activeSale.Duration;
            }
            else
            {
                // Log with null data
                data["sale_time_remaining"] = null;
                data["sale_duration"] = null;
            }
        }
        else
        {
            // Log with null data
            data["sale_time_remaining"] = null;
            data["sale_duration"] = null;
        }

        AddMissionPurchaseDetails(data);

        LogEvent(eventName, data, primary:true, CLV: CLV, sum: price / 100.0);

        // Revenue trackers only see Real results with a positive CLV. A price below 1 truncates to
        // 0 and is skipped.
        if (CLV > 0)
        {
            var adjustToken = PlatformConstants.GetConfig<AdjustConfig>().PurchaseToken;
            var t = new AdjustEvent(adjustToken);

            // Adjust receives the revenue in whole units, CLV / 100, labelled USD.
            t.setRevenue(CLV / 100.0, "USD");

            Adjust.trackEvent(t);

            var firstPurchaseToken = PlatformConstants.GetConfig<AdjustConfig>().FirstPurchaseToken;
            var firstPurchase = new AdjustEvent(firstPurchaseToken);
            Adjust.trackEvent(firstPurchase);

            RocketAmplitude.Instance.logRevenue(id, 1, CLV / 100.0);

            // Log to FB's revenue analytics suite (this is automatic for amplitude)
            FB.LogPurchase((float)(CLV / 100.0), null, null);

            SingularConfig singularConfig = PlatformConstants.GetConfig<SingularConfig>();
            if (singularConfig != null)
            {
                // Singular is only told about revenue when a SingularConfig exists.
                Singular.Instance.TrackRevenue(id, 1, CLV / 100.0);
            }
        }
    }

    /// <summary>
    /// Adds mission fields only when a MissionAppConfig exists and a mission is active.
    /// Collect-symbol missions also report their Symbol and OnlyOnWin values.
    /// </summary>
    protected void AddMissionPurchaseDetails(Dictionary<string, object> data)
    {
        MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
        if(missionConfig != null && MissionManager.Instance.ActiveMission != null)
        {
            Mission mission = MissionManager.Instance.ActiveMission;

            data["mission_type"] = mission.GetTypeForStats();
            data["mission_key"] = mission.Key;

            MissionData missionData = MissionManager.Instance.GetMissionData(UserManager.Instance.User, mission);

            data["current_value"] = missionData.Progress;
            data["goal_value"] = missionData.Goal;

            if(mission is CollectSymbolsMission)
            {
                CollectSymbolsMission collectMission = mission as CollectSymbolsMission;
                data["symbol"] = collectMission.Symbol;
                data["is_payline_only"] = collectMission.OnlyOnWin;
            }
        }
    }

    /// <summary>
    /// Levels up to 3, and 4 to 9, have fixed buckets. Above that, buckets span ten levels using
    /// integer division, so 27 gives 20-29 and 10 gives 10-19. Zero or negative levels fall into
    /// 1-3.
    /// </summary>
    public string getLevelBucket(int level)
    {
        if (level <= 3)
        {
            return "1-3";
        }
        else if (level <= 9)
        {
            return "4-9";
        }
        else
        {
            int buckethundred = level / 10;
            int lowerLimit = buckethundred * 10;
            int upperLimit = lowerLimit + 9;

            return lowerLimit + "-" + upperLimit;
        }
    }
    /// <summary>
    /// Upper bounds are inclusive: 1000 gives 251-1000 and 1000.5 gives 1001-5000. Negative
    /// balances fall into 0-250.
    /// </summary>
    public string getCreditsBucket(double credits)
    {
        if (credits <= 250)
        {
            return "0-250";
        }
        else if (credits <= 1000)
        {
            return "251-1000";
        }
        else if (credits <= 5000)
        {
            return "1001-5000";
        }
        else if (credits <= 10000)
        {
            return "5001-10000";
        }
        else if (credits <= 50000)
        {
            return "10001-50000";
        }
        else if (credits <= 300000)
        {
            return "50001-300000";
        }
        else if (credits <= 1000000)
        {
            return "300001-1000000";
        }
        else if (credits <= 5000000)
        {
            return "1000001-5000000";
        }
        else
        {
            return "5000000+";
        }
    }

    // STAT-2332: Buckets for Credits Used
    public string getCreditsBucketForBets(double credits)
    {
        // Same scheme as getCreditsBucket but with finer steps between 10000 and 300000. For
        // example, 30000 gives 25001-50000 here but 10001-50000 there.
        if (credits <= 250)
        {
            return "0-250";
        }
        else if (credits <= 1000)
        {
            return "251-1000";
        }
        else if (credits <= 5000)
        {
            return "1001-5000";
        }
        else if (credits <= 10000)
        {
            return "5001-10000";
        }
        else if (credits <= 25000)
        {
            return "10001-25000";
        }
        else if (credits <= 50000)
        {
            return "25001-50000";
        }
        else if (credits <= 100000)
        {
            return "50001-100000";
        }
        else if (credits <= 300000)
        {
            return "100001-300000";
        }
        else if (credits <= 1000000)
        {
            return "300001-1000000";
        }
        else if (credits <= 5000000)
        {
            return "1000001-5000000";
        }
        else
        {
            return "5000000+";
        }
    }

    public void Updated()
    {

    }

    /// <summary>
    /// Starts tracking a new install. It creates Stats if absent, stamps InstallDate in UTC, logs
    /// install with PST week and day, turns on FTUE tracking, and logs a timed levelUp through the
    /// same singleton.
    /// </summary>
    void NewInstall()
    {
        User user = UserManager.Instance.User;

        if (user.Stats == null)
        {
            user.Stats = new Stats();
        }

        user.Stats.InstallDate = DateTime.UtcNow;
        LogEvent("install", new Dictionary<string, object>() {
            { "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") },
            { "installDay", Util.ToPST(user.Stats.InstallDate).Value.Date.ToString("d") },
        }, primary: true);

        TrackFTUE = true;

        Instance.LogEvent("levelUp", new Dictionary<string, object>(){
            { "level", user.Level.LevelNum.ToString() }}, true, primary: true);
    }

    /// <summary>
    /// Walks back one day at a time to the Monday on or before date, keeping the time of day. A
    /// Sunday moves back six days and a Monday is returned unchanged, so there are at most six
    /// steps.
    /// </summary>
    DateTime GetWeekOf(DateTime date)
    {
        // Weeks start on Monday
        while (date.DayOfWeek != DayOfWeek.Monday)
        {
            date -= TimeSpan.FromDays(1);
        }

        return date;
    }

    /// <summary>
    /// Stamps LastPossibleSessionEnd, saves, and ends the Amplitude session. The next SessionStart
    /// measures SESSION_TIMEOUT from this stamp.
    /// </summary>
    public void SessionEnd()
    {
        UserManager.Instance.User.Stats.LastPossibleSessionEnd = DateTime.UtcNow;
        UnityEngine.Debug.Log("Session ended at: " + UserManager.Instance.User.Stats.LastPossibleSessionEnd);
        UserManager.Instance.Save(true);

        RocketAmplitude.Instance.endSession();
    }

    /// <summary>
    /// Sends the flows accumulated over a session and then resets them. SessionStart calls it when
    /// a new session begins and SessionDataFlushed is false. Order matters here: the win-multiplier
    /// loop reads each machine's _SpinCountSession value before the outflow loop sets it to zero.
    /// </summary>
    public void SendSessionEndData()
    {
        User user = UserManager.Instance.User;

        // average spins  - NOTE: With Auto-Play, the current avg spins stat is number of MANUAL spins per session.
        // Added average bet stat for total bet divided by total number of spins.
        if (user.Stats.BetCount > 0)
        {
            // This runs only when BetCount is positive, so the average never divides by zero. For
            // example, SumBets 5000 over 20 bets gives 250.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("avgBetAmount", (user.Stats.SumBets / user.Stats.BetCount).ToString());
            parameters.Add("playerLevel", user.Level.LevelNum.ToString());
            parameters.Add("isFeatured", (UserManager.Instance.User.GetResource("isFeatured").Count == 1));

            // add Mission appendage to event if on type of workflow
            Dictionary<string, object> data = parameters;

            MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
            if (missionConfig != null && MissionManager.Instance.ActiveMission != null)
            {
                Mission mission = MissionManager.Instance.ActiveMission;

                // data is the same dictionary as parameters, so these mission fields land in the
                // spins event.
                data["is_mission"] = true;
                data["mission_key"] = mission.Key;
            }

            LogEvent("spins", data, primary: true, sum: user.Stats.BetCount);
        }
        // Spin and bet counters are reset even when no spins event was sent.
        user.Stats.SpinCount = 0;
        user.Stats.SumBets = user.Stats.BetCount = 0;

        // average win multipliers
        List<string> statsKeys = new List<string>();
        // The average win multiplier per machine is SumWinMultipliers divided by that machine's
        // session spin count, so 45 over 30 spins gives 1.5. Sources not in the bundle config, or
        // with no spins, are skipped.
        foreach (var key in user.Stats.SumWinMultipliers.Keys)
        {
            // A copy of the loop variable, used inside the Find lambda.
            string fKey = key;

            BundleDescription desc = UserManager.Instance.User.LastBundleConfig.Bundles.Find((b) => { return b.Name == fKey; });
            if (desc != null)
            {
                double spins = user.GetResource(fKey + "_SpinCountSession").Count;
                if (spins > 0)
                {
                    LogEvent("averageWinMultiplier", new Dictionary<string, object>() {
                    {"source", fKey},
                    {"machineLevel", desc.Level},
                    {"spins", spins},
                    {"isFeatured", (UserManager.Instance.User.GetResource("isFeatured").Count == 1)}
                    }, primary: true, sum: user.Stats.SumWinMultipliers[fKey] / spins);
                }

            }
        }

        // credit inflows
        foreach (var key in user.Stats.CreditInflow.Keys)
        {
            string fKey = key;
            BundleDescription desc = UserManager.Instance.User.LastBundleConfig.Bundles.Find((b) => { return b.Name == fKey; });

            if (desc != null)
            {
                bool featured = false;

                // isFeatured comes from the stat params recorded for that source and defaults to
                // false.
                if (user.Stats.CreditInflowStatParams.ContainsKey(key))
                    featured = user.Stats.CreditInflowStatParams[key].IsFeaturedMachine;

                LogEvent("economyCreditInflow", new Dictionary<string, object>()
                {
                    {"source", key},
                    {"machineLevel", desc.Level},
                    {"isFeatured", featured}
                }, primary: true, sum: user.Stats.CreditInflow[key]);
            }
            else
            {
                // Sources not found in the bundle config are still logged, without machineLevel.
                LogEvent("economyCreditInflow", new Dictionary<string, object>()
                {
                    {"source", key},
                    {"isFeatured", false}
                }, primary: true, sum: user.Stats.CreditInflow[key]);
            }

            // statsKeys gathers the union of inflow and outflow sources, each once, for the
            // net-flow events below.
            if (!statsKeys.Contains(key))
            {
                statsKeys.Add(key);
            }
        }

        // credit outflows
        foreach (var key in user.Stats.CreditOutflow.Keys)
        {
            string fKey = key;

            BundleDescription desc = UserManager.Instance.User.LastBundleConfig.Bundles.Find((b) => { return b.Name == fKey; });

            if (desc != null)
            {
                var spins = user.GetResource(fKey + "_SpinCountSession").Count;

                bool featured = false;

                if (user.Stats.CreditOutflowStatParams.ContainsKey(key))
                    featured = user.Stats.CreditOutflowStatParams[key].IsFeaturedMachine;

                LogEvent("economyCreditOutflow", new Dictionary<string, object>(){
                    {"source", key},
                    {"machineLevel", desc.Level},
                    {"spins", spins},
                    {"isFeatured", featured}
                }, primary: true, sum: user.Stats.CreditOutflow[key]);

                // The session spin count is set to zero here, after both the win-multiplier and
                // outflow events have read it. Machines that have inflow but no outflow keep their
                // count.
                user.SetResource(fKey + "_SpinCountSession", 0.0);
            }
            else
            {
                LogEvent("economyCreditOutflow", new Dictionary<string, object>(){
                    {"source", key},
                    {"isFeatured", false}
                }, primary: true, sum: user.Stats.CreditOutflow[key]);
            }

            if (!statsKeys.Contains(key))
            {
                statsKeys.Add(key);
            }
        }

        //Heartbeat stats for generic currencies, just amounts/sources. Every currency has its own event name
        foreach (var currencyKVP in user.Stats.GenericInflow)
        {
            // Each currency gets its own event name, such as economyGemsInflow for a Gems
            // currency, with one event per source.
            string eventName = "economy" + currencyKVP.Key + HEARTBEAT_INFLOW;
            foreach (var sourceKVP in currencyKVP.Value)
            {
                LogEvent(eventName, new Dictionary<string, object>(){
                        {"source", sourceKVP.Key}
                    }, primary: true, sum: sourceKVP.Value);
            }
        }
        foreach (var currencyKVP in user.Stats.GenericOutflow)
        {
            string eventName = "economy" + currencyKVP.Key + HEARTBEAT_OUTFLOW;
            foreach (var sourceKVP in currencyKVP.Value)
            {
                LogEvent(eventName, new Dictionary<string, object>(){
                        {"source", sourceKVP.Key}
                    }, primary: true, sum: sourceKVP.Value);
            }
        }



        // credit flows
        foreach (var key in statsKeys)
        {
            var fKey = key;

            // The net flow is inflow minus outflow for the source, so 500 in and 800 out gives
            // -300. A source that appears on only one side uses 0 for the other.
            var net = 0.0;

            if (user.Stats.CreditInflow.ContainsKey(key))
            {
                net += user.Stats.CreditInflow[key];
            }

            if (user.Stats.CreditOutflow.ContainsKey(key))
            {
                net -= user.Stats.CreditOutflow[key];
            }

            BundleDescription desc = UserManager.Instance.User.LastBundleConfig.Bundles.Find((b) => { return b.Name == fKey; });
            if (desc != null)
            {
                // These net-flow events use the LogEvent defaults, so their sum is 0 and the
                // amount travels in quantity.
                LogEvent("economyCreditFlow", new Dictionary<string, object>(){
                    {"source", key},
                    {"machineLevel", desc.Level},
                    {"quantity", net.ToString()},
                    {"playerLevel", user.Level.LevelNum.ToString()}
                });
            }
            else
            {
                LogEvent("economyCreditFlow", new Dictionary<string, object>(){
                    {"source", key},
                    {"quantity", net.ToString()},
                    {"playerLevel", user.Level.LevelNum.ToString()}
                });
            }
        }

        // STAT-1609: VIP Point Inflow
        foreach (string key in user.Stats.VIPPointInflow.Keys)
        {
            LogEvent("economyVIPPointInflow", new Dictionary<string, object>(){
                    {"source", key}
                }, primary: true, sum: user.Stats.VIPPointInflow[key]);
        }

        // per machine spin stats
        var bundles = user.LastBundleConfig.Bundles;
        // Manual and auto spins are logged as separate machineSpins events, each only when
        // positive, and both counters are reset for every bundle.
        foreach (var bundle in bundles)
        {
            var source = bundle.Name;

            var manualSpins = user.GetResource(source + "_ManualSpinCountSession").Count;
            if (manualSpins > 0)
            {
                LogEvent("machineSpins", new Dictionary<string, object>(){
                    {"source", source},
                    {"machine", source},
                    {"spins", manualSpins},
                    {"autoSpin", false}
                });
            }

            var autoSpins = user.GetResource(source + "_AutoSpinCountSession").Count;
            if (autoSpins > 0)
            {
                LogEvent("machineSpins", new Dictionary<string, object>(){
                    {"source", source},
                    {"machine", source},
                    {"spins", autoSpins},
                    {"autoSpin", true}
                });
            }

            user.SetResource(source + "_ManualSpinCountSession", 0.0);
            user.SetResource(source + "_AutoSpinCountSession", 0.0);
        }

        // The flag lets the next new session skip re-sending. All flow dictionaries are cleared
        // and the user is saved, so these amounts are not counted again.
        user.Stats.SessionDataFlushed = true;
        user.Stats.CreditInflow.Clear();
        user.Stats.CreditOutflow.Clear();
        user.Stats.CreditInflowStatParams.Clear();
        user.Stats.CreditOutflowStatParams.Clear();
        user.Stats.SumWinMultipliers.Clear();
        user.Stats.VIPPointInflow.Clear();
        user.Stats.GenericInflow.Clear();
        user.Stats.GenericOutflow.Clear();
        UserManager.Instance.Save(true);
    }

    //Appends one data field to the heartbeat event sent to the server
    //one event may have many different fields(spin count, big wins, inflow, etc) appended to it
    public void AppendHeartbeatStatsData(string statName, string sourceName, double count)
    {
        string key = string.Empty;

        //If its  a custom generic currency inflow, the event name should have the currency appended, but the user resource is dynamic
        string currencyName = string.Empty;
        // Generic-resource names carry the currency after the prefix, so "Inflow_ResourcesGems"
        // splits into the currency "Gems" and the stat name "Inflow_Resources".
        if (statName.Contains(HEARTBEAT_INFLOW_RESOURCES))
        {
            currencyName = statName.Substring(HEARTBEAT_INFLOW_RESOURCES.Length);
            statName = statName.Substring(0, HEARTBEAT_INFLOW_RESOURCES.Length);
        }

        // Credit and resource flows are also passed on to the user's own trackers. Every case then
        // adds count to a running total per key. Flow, spin, bonus and free-spin keys include the
        // source, while win-tier keys do not, so big wins from all sources share one total.
        switch (statName)
        {
            case HEARTBEAT_INFLOW:              //credit inflow  
                UserManager.Instance.TrackInflow(sourceName, count);
                key = statName + "_" + sourceName;
                break;
            case HEARTBEAT_INFLOW_RESOURCES:    //like Inflow but for generic resources, that have their own stats
                UserManager.Instance.User.Stats.TrackGenericInflow(currencyName, sourceName, count);
                key = statName + "_" + sourceName;
                break;
            case HEARTBEAT_OUTFLOW:             //credit outflow
                UserManager.Instance.TrackOutflow(sourceName, count);
                key = statName + "_" + sourceName;
                break;
            case HEARTBEAT_SPINS:
            case HEARTBEAT_BONUS:
            case HEARTBEAT_FREESPINS:
                key = statName + "_" + sourceName;
                break;
            case HEARTBEAT_BIGWIN:
            case HEARTBEAT_MEGAWIN:
            case HEARTBEAT_EPICWIN:
            case HEARTBEAT_FIVEOFAKIND:
                key = statName;
                break;
        }

        // Repeated calls with the same key add up. For example, Outflow for one source with 100
        // and then 250 holds 350.
        if (!gameplayHeartbeatStats.ContainsKey(key))
        {
            gameplayHeartbeatStats[key] = count;
        }
        else
        {
            gameplayHeartbeatStats[key] += count;
        }
    }

    /// <summary>
    /// Running totals keyed as built by AppendHeartbeatStatsData, kept until
    /// ClearGameplayHeartbeatStatsData is called.
    /// </summary>
    Dictionary<string, double> gameplayHeartbeatStats = new Dictionary<string, double>();

    //called when the gameplay heartbeat event needs its data
    public Dictionary<string, double> GetGameplayHeartbeatStatsData()
    {
        // Returns the live dictionary, not a copy, so a later clear also empties what the caller
        // holds.
        return gameplayHeartbeatStats;
    }

    //reset the event data for the next round
    public void ClearGameplayHeartbeatStatsData()
    {
        gameplayHeartbeatStats.Clear();
    }


    //every spin event has the exact same fields, just different values
    public void AppendSpinStatsData(double spinNumber, double machineSpinNumber, double winMultiplier, string type, string machine, string seed, double timestamp, double bet)
    {
        // Each spin becomes one JSON object string serialized with MiniJSON.
        Dictionary<string, object> spinData = new Dictionary<string, object>();
        spinData["SpinNumber"] = spinNumber;
        spinData["MachineSpinNumber"] = machineSpinNumber;
        spinData["WinMultiplier"] = winMultiplier;
        spinData["Type"] = type;
        spinData["Machine"] = machine;
        spinData["Seed"] = seed;
        spinData["Timestamp"] = timestamp;
        spinData["Bet"] = bet;

        string json = Json.Serialize(spinData);

        // The key is the entry count before insertion, giving "0", "1", "2" in order. After a
        // clear, numbering starts again at "0".
        string key = spinHeartbeatStats.Count.ToString();

        spinHeartbeatStats[key] = json;
    }

    //Spin events are kept a JSON strings in a dictionary
    //key is a count, just to make the analytics event generation easier
    Dictionary<string, string> spinHeartbeatStats = new Dictionary<string, string>();

    //reutrn dictionary of JSON data for Spins
    public Dictionary<string, string> GetSpinHeartbeatStatsData()
    {
        // Returns the live dictionary, not a copy, so a later clear empties it for the caller too.
        return spinHeartbeatStats;
    }

    //reset the data for the next round
    public void ClearSpinHeartbeatStatsData()
    {
        spinHeartbeatStats.Clear();
    }

    //place to put ongoing data like timestamps, player level, version numbers, etc
    public void AppendGeneralHeartbeatStatsData(string statName, string sourceName)
    {
        // A later call with the same statName replaces the earlier value.
        generalHeartbeatStats[statName] = sourceName;
    }

    Dictionary<string, string> generalHeartbeatStats = new Dictionary<string, string>();
    public Dictionary<string, string> GetGeneralHeartbeatStatsData()
    {
        return generalHeartbeatStats;
    }

    public void ClearGeneralHeartbeatStatsData()
    {
        generalHeartbeatStats.Clear();
    }

    public void ForceUpload()
    {
    }

    /// <summary>
    /// Subscribed to LogEventHook by SessionStart. It adds seed resource values to data for
    /// seed-tracked events. data.Add throws if a seed key is already present, so callers must not
    /// fill those keys in beforehand.
    /// </summary>
    private void LogSeedStats(string eventName, Dictionary<string, object> data)
    {
        // Lowercased so that any casing of a tracked name matches, such as selectMachine.
        eventName = eventName.ToLower();

        if (!EventNamesForSeedTracking.Contains(eventName))
        {
            return;
        }

        bool needsAllSeeds = EventNamesNeedingAllMachineSeeds.Contains(eventName);

        User user = UserManager.Instance.User;

        // Special case: Send all seeds for certain events
        if (needsAllSeeds)
        {
            // Without a bundle config or a bundle list, nothing is added.
            if (user.LastBundleConfig == null)
            {
                return;
            }

            var bundles = user.LastBundleConfig.Bundles;

            if (bundles == null)
            {
                return;
            }

            foreach (BundleDescription machine in bundles)
            {
                if (machine == null || String.IsNullOrEmpty(machine.Name))
                {
                    continue;
                }

                // Each named machine can add an FTUESeed_ and a Seed_ key, each one only if the
                // user holds that resource.
                string targetFTUEStatKey = "FTUESeed_" + machine.Name;
                string currentSeedKey = "Seed_" + machine.Name;

                if (user.Resources.ContainsKey(targetFTUEStatKey))
                {
                    data.Add(targetFTUEStatKey, user.GetResource(targetFTUEStatKey).Count);
                }

                if (user.Resources.ContainsKey(currentSeedKey))
                {
                    data.Add(currentSeedKey, user.GetResource(currentSeedKey).Count);
                }
            }

            return;
        }

        // Use the last machine spun (if available)
        string targetMachineId = UserManager.Instance.LastMachineSpunInSession;

        // For selectMachine, the event's own machine value takes priority over the last machine
        // spun. It must be a string because of the cast.
        if (eventName == "selectmachine" && data.ContainsKey("machine"))
        {
            targetMachineId = (string)data["machine"];
        }

        // Don't include the seed if there was no machine
        if (String.IsNullOrEmpty(targetMachineId))
        {
            return;
        }

        string ftueStatKey = "FTUESeed_" + targetMachineId;
        string fullSeedKey = "Seed_" + targetMachineId;

        // The same two keys as in the all-machines case, but only for the single target machine.
        if (user.Resources.ContainsKey(ftueStatKey))
        {
            data.Add(ftueStatKey, user.GetResource(ftueStatKey).Count);
        }

        if (user.Resources.ContainsKey(fullSeedKey))
        {
            data.Add(fullSeedKey, user.GetResource(fullSeedKey).Count);
        }

    }
}
