/*
 * Tracks timed challenges for the current user. It loads challenge definitions from the app, from
 * disk or from the web, decides which challenges are active, and turns bets, spin results, hourly
 * collections and purchases into progress. A non-empty version-specific list takes precedence over
 * the cross-version list. Per-user state lives in user.Challenges under each challenge key and is
 * created on first touch by FetchOrCreateUserData. When the "DailyChallenges" experiment is 1,
 * every eligible repeatable challenge progresses at once; otherwise only the single
 * ActiveChallenge does. Progress goes through AddProgress, which raises the progress, interval and
 * completion events, and Redeem later grants the reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Reached through the lazily created Instance, so the streak counters, last bet and current
/// machine below form one set of state shared by every caller.
/// </summary>
public class ChallengeManager {

	/// <summary>
	/// Used as a folder name in the web config path, so a config published under a different folder
	/// is not fetched.
	/// </summary>
	public const string CONFIG_VERSION = "V_1.0";
	/// <summary>
	/// Receives the challenge, the progress before the addition and the progress after it; raised
	/// only for additions that do not complete the challenge.
	/// </summary>
	public event Action<Challenge, double, double> OnChallengeProgress;
	/// <summary>
	/// Raised, before OnChallengeProgress, when an addition crosses a MilestoneInterval or
	/// MilestonePercent boundary.
	/// </summary>
	public event Action<Challenge, double, double> OnChallengeInterval;
	/// <summary>
	/// Raised once per completion, on the addition that first reaches the goal.
	/// </summary>
	public event Action<Challenge> OnChallengeCompleted;
	public event Action<Challenge> OnChallengeRedeemed;

	/// <summary>
	/// Filled only by SetChallenges(..., true); when non-empty, GetChallenges returns it instead of
	/// CrossVersionChallenges.
	/// </summary>
	private List<Challenge> Challenges = new List<Challenge>();
	private List<Challenge> CrossVersionChallenges = new List<Challenge>();
	protected String CurrentMachine = null;
	/// <summary>
	/// The most recent bet; IsProgressEligible compares it to the minimum bet and big-win checks
	/// multiply it by the threshold.
	/// </summary>
	protected double LastBet = 0;
	/// <summary>
	/// Counts of consecutive winning and losing spins; each resets the other and is cleared when a
	/// streak challenge gains progress.
	/// </summary>
	protected int WinStreak = 0;
	protected int LoseStreak = 0;

	protected static ChallengeManager instance = null;
	public static ChallengeManager Instance {
		get {
			// Created on first access and reused afterwards.
			return instance == null ? instance = new ChallengeManager() : instance;
		}
	}

	private readonly RemoteAssetManager AssetManager = new RemoteAssetManager();
	/// <summary>
	/// Caches one remote texture per badge id so repeated displays share a single download.
	/// </summary>
	private readonly Dictionary<string, RemoteTexture> BadgeImages = new Dictionary<string, RemoteTexture>();
	public bool CrossVersionChallengesConfigLoaded = false;
	/// <summary>
	/// Version of the cross-version config currently applied; LoadFromWeb only applies a web config
	/// whose version is greater, and -1 marks an override.
	/// </summary>
	public static int CROSS_VERSION_CONFIG_VERSION = 0;
	public static string CROSS_VERSION_CONFIG_LOADED_FROM;

	public DialogView CurrentChallengeDialog { get; private set; }

	private static readonly string CHALLENGE_PIC_URL_BASE = PlatformConstants.REMOTE_GAME_BASE + "/ChallengeBadges/";

	/// <summary>
	/// Coroutine that downloads the cross-version config and applies it only when it is newer than
	/// what is loaded. Any exception while parsing or applying is logged rather than thrown, and
	/// CheckForConfigOverride runs afterwards whether or not the download succeeded.
	/// </summary>
	public IEnumerator LoadFromWeb() {
		DateTime UnixEpoch = new DateTime(1970, 1, 1);
		DateTime now = DateTime.UtcNow;
		TimeSpan timeSpan = now.Subtract(UnixEpoch);
		// Seconds since the Unix epoch, appended as the t query parameter so each request URL
		// differs from the last.
		int timestamp = (int)timeSpan.TotalSeconds;

		string remotePath = PlatformConstants.REMOTE_GAME_BASE + "/Content/CrossVersionChallengesConfig/" + CONFIG_VERSION +
		                    "/" 
		                    + "CrossVersionChallengesConfig" + ".txt?t=" + timestamp;
		using (WWW remoteFile = new WWW(remotePath)) {
			yield return remoteFile;

			try {
				Dictionary<string, object> onWebConfigObject =
					Util.LoadDeserializedConfigObjectFromWeb(remoteFile, "CrossVersionChallengesConfig" + ".txt");

				// A missing object, or a version not above the current one, leaves the existing
				// challenges untouched.
				if (onWebConfigObject != null && Util.GetVersionFromObject(onWebConfigObject) > CROSS_VERSION_CONFIG_VERSION) {
					if (onWebConfigObject.ContainsKey("Challenges")) {
						List<object> challenges = onWebConfigObject["Challenges"] as List<object>;
						SetChallenges(Challenge.ParseChallenges(challenges), false);
						CrossVersionChallengesConfigLoaded = true;
						CROSS_VERSION_CONFIG_LOADED_FROM = "Web";
						CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(onWebConfigObject);
						// GameObject.Find returns null when no object has this name, so
						// GetComponent then throws; inside this try the exception is only logged.
						var challengeConfigTrackerScript =
							GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
						challengeConfigTrackerScript.updateText();
					}
				}
			} catch (Exception e) {
				Debug.LogError(e.Message);
			}
		}
		CheckForConfigOverride();
	}

	/// <summary>
	/// Picks the downloaded copy on disk when Util reports it newer than the config bundled with
	/// the app, and otherwise falls back to the bundled config. Either way the result replaces the
	/// cross-version list, and CheckForConfigOverride runs last. Unlike LoadFromWeb, this does not
	/// set CrossVersionChallengesConfigLoaded.
	/// </summary>
	public void LoadFromDisk() {
		Dictionary<string, object> configObject =
			Util.LoadDeserializedConfigObjectFromApp("CrossVersionChallengesConfig");
		Dictionary<string, object> DLCConfig = Util.LoadDeserializedConfigObjectFromDisk("CrossVersionChallengesConfig" + ".txt");
		if (DLCConfig != null && Util.IsNewerVersionThan(DLCConfig, configObject)) {
			if (DLCConfig.ContainsKey("Challenges")) {
				List<object> challenges = DLCConfig["Challenges"] as List<object>;
				SetChallenges(Challenge.ParseChallenges(challenges), false);
				CROSS_VERSION_CONFIG_LOADED_FROM = "Disk";
				CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(DLCConfig);
				var challengeConfigTrackerScript = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
				challengeConfigTrackerScript.updateText();
			}
		} else if (configObject != null) {
			if (configObject.ContainsKey("Challenges")) {
				List<object> challenges = configObject["Challenges"] as List<object>;
				SetChallenges(Challenge.ParseChallenges(challenges), false);
				CROSS_VERSION_CONFIG_LOADED_FROM = "App";
				CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(configObject);
				var challengeConfigTrackerScript = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
				challengeConfigTrackerScript.updateText();
			}
		}
		CheckForConfigOverride();
	}

	/// <summary>
	/// When a version-specific list is present, the tracker reports the source as "Override" with
	/// version -1, because GetChallenges will ignore the cross-version list that was just loaded.
	/// </summary>
	public void CheckForConfigOverride() {
		if (Challenges != null && Challenges.Count > 0) {
			CROSS_VERSION_CONFIG_LOADED_FROM = "Override";
			CROSS_VERSION_CONFIG_VERSION = -1;
			var challengeConfigTrackerScript = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
			challengeConfigTrackerScript.updateText();
		}
	}

	/// <summary>
	/// Replaces the chosen list outright; entries are not merged with the previous list.
	/// </summary>
	public void SetChallenges(List<Challenge> challenges, bool versionSpecific) {
		if (versionSpecific) {
			Challenges = challenges;
		} else {
			CrossVersionChallenges = challenges;
		}
	}
	
	/// <summary>
	/// Returns the version-specific list when it has entries, otherwise the cross-version list.
	/// </summary>
	public List<Challenge> GetChallenges() {
		if (Challenges != null && Challenges.Count > 0) {
			return Challenges;
		}
		return CrossVersionChallenges;
	}
	
	/// <summary>
	/// Scans challenges in list order and returns the first one that is completed but not redeemed,
	/// falling back to the first one that is eligible and not redeemed. In daily mode both picks
	/// must also be Repeatable. Reading this property also has a side effect: any challenge the
	/// user already has data for that is neither eligible, completed nor failed is marked failed
	/// and logged.
	/// </summary>
	public Challenge ActiveChallenge {
		get {
			Challenge activeChallenge = null;
			Challenge eligibleChallege = null;
			User user = UserManager.Instance.User;
			foreach (var ch in GetChallenges()) {
				
				if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
					if (activeChallenge == null && IsCompleted(ch) && !IsRedeemed(ch) && ch.Repeatable) {
						activeChallenge = ch;
					}
					if (eligibleChallege == null && IsEligible(ch) && !IsRedeemed(ch) && ch.Repeatable) {
						eligibleChallege = ch;
					}
				} else {
					if (activeChallenge == null && IsCompleted(ch) && !IsRedeemed(ch)) {
						activeChallenge = ch;
					}
					if (eligibleChallege == null && IsEligible(ch) && !IsRedeemed(ch)) {
						eligibleChallege = ch;
					}
				}

				// Because Failed is set here and checked first, each challenge logs
				// challengeFailed at most once; for example, progress 30 against a goal of 100
				// logs 0.3.
				if (user != null && user.Challenges.ContainsKey(ch.Key) && !IsEligible(ch) && !IsCompleted(ch) && !IsFailed(ch)) {
					user.Challenges[ch.Key].Failed = true;
					Dictionary<string, object> statParams = GetStatParams(user, ch);
					statParams["challengeProgress"] = user.Challenges[ch.Key].Progress / CalculateGoal(user, ch);
					StatsManager.Instance.LogEvent("challengeFailed", statParams, false);
				}
			}
			return activeChallenge != null ? activeChallenge : eligibleChallege;
		}
	}

	/// <summary>
	/// Every eligible, unredeemed challenge (only repeatable ones in daily mode). Unlike
	/// ActiveChallenge, this omits completed challenges that are no longer eligible and marks
	/// nothing as failed.
	/// </summary>
	public List<Challenge> ActiveChallenges {
		get {
			if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
				return GetChallenges().Where(ch => IsEligible(ch) && !IsRedeemed(ch) && ch.Repeatable).ToList();
			}
			return GetChallenges().Where(ch => IsEligible(ch) && !IsRedeemed(ch)).ToList();
		}
	}

	/// <summary>
	/// The button is offered from level 7 upward.
	/// </summary>
	public bool CanShowChallengeButton() {
		return UserManager.Instance.User.Level.LevelNum >= 7;
	}
	
	/// <summary>
	/// First challenge in list order that WillBeEligible accepts, or null when none will start.
	/// </summary>
	public Challenge NextChallenge {
		get {
			foreach (var ch in GetChallenges()) {
				if (WillBeEligible(ch)) {
					return ch;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Appends " Left" only to text longer than three characters, so "N/A" and the empty string
	/// pass through unchanged, while "2 Days" becomes "2 Days Left".
	/// </summary>
	public string FormatRemainingTime(Challenge ch) {
		string time = FormatRemainingTimeShort(ch);
		if (time.Length > 3) {
			time += " Left";
		}
		return time;
	}

	/// <summary>
	/// Uses the days form only above one full day: 1 day 5 hours gives "1 Day", exactly 24 hours
	/// gives "24:00:00", 3h 4m 5s gives "3:04:05" and 45m 7s gives "45:07".
	/// </summary>
	public string FormatRemainingTimeShort(Challenge ch) {
		if (!IsEligible(ch)) {
			return "N/A";
		}
		TimeSpan ts = CalculateTimeRemaining(ch);
		//Since timespan can sometimes be -milliseconds, if that's the case set it to an empty string
		if (ts.TotalSeconds <= 0) {
			return string.Empty;
		}
		
		//DAYS
		if (ts.TotalDays > 1) {
			int d = (int)ts.TotalDays;
			string days = d == 1 ? "Day" : "Days";
			return String.Format("{0} {1}", d, days);
		}
		//HOURS
		if (ts.TotalHours > 1) {
			return String.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(ts.TotalHours), ts.Minutes, ts.Seconds);
		}
		//MINUTES
		return String.Format("{0:00}:{1:00}", (int)Math.Floor(ts.TotalMinutes), ts.Seconds);
	}

	/// <summary>
	/// Same formatting as FormatRemainingTimeShort, but counts down to the next start date in local
	/// time, and returns "NOW!" once that date has passed.
	/// </summary>
	public string FormatNextStartRemainingTime(Challenge ch) {
		if (!WillBeEligible(ch)) {
			return "N/A";
		}

		TimeSpan ts = ch.GetNextStartDate() - DateTime.Now;

		//Since timespan can sometimes be -milliseconds, if that's the case the challenge starts now
		if (ts.TotalSeconds <= 0) {
			return "NOW!";
		}

		//DAYS
		if (ts.TotalDays > 1) {
			int d = (int)ts.TotalDays;
			string days = d == 1 ? "Day" : "Days";
			return String.Format("{0} {1}", d, days);
		}
		//HOURS
		if (ts.TotalHours > 1) {
			return String.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(ts.TotalHours), ts.Minutes, ts.Seconds);
		}
		//MINUTES
		return String.Format("{0:00}:{1:00}", (int)Math.Floor(ts.TotalMinutes), ts.Seconds);
	}

	/// <summary>
	/// A cooldown condition takes precedence over a date range. The cooldown end is compared in
	/// local or UTC time to match the frame FetchOrCreateUserData used to store it. This may create
	/// user data, which logs challengeActive.
	/// </summary>
	public TimeSpan CalculateTimeRemaining(Challenge ch) {
		if (!IsEligible(ch)) {
			return TimeSpan.Zero;
		}

		var coolDownCondition = ch.Conditions.OfType<CooldownCondition>().FirstOrDefault();
		if (coolDownCondition != null) {
			var chData = FetchOrCreateUserData(UserManager.Instance.User, ch);
			if (coolDownCondition.UseLocalTime) {
				return chData.NextCoolTimeDate - DateTime.Now;
			}
			return chData.NextCoolTimeDate - DateTime.UtcNow;
		}
		var dateRangeCondition = ch.Conditions.OfType<DateRangeCondition>().FirstOrDefault();
		if (dateRangeCondition != null) {
			return dateRangeCondition.EndDate - DateTime.Now;
		}
		return TimeSpan.Zero;
	}

	/// <summary>
	/// Chooses which dialog to queue. In daily mode, it queues the single-challenge dialog when
	/// showSingle is set and the daily set is not finished, and the daily summary otherwise.
	/// Without daily mode it uses the V2 dialog when that experiment is on, and the classic dialog
	/// otherwise. The optional callback is attached to whichever dialog was created, and
	/// CurrentChallengeDialog keeps the last one.
	/// </summary>
	public void InitChallengeDialog(UILogic ui, Challenge activeChallenge, string curMachine, Action onChallengeDialogClosed = null, bool showSingle = false) {
		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
			if (showSingle && !IsDailyChallengesCompleted(UserManager.Instance.User)) {
				var challengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
				CurrentChallengeDialog = challengeDialog;
				challengeDialog.Init(activeChallenge, curMachine, false);
				if (onChallengeDialogClosed != null) {
					CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
				}
			}
				
			else {
				CurrentChallengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialogDaily>("TimedChallengeDialogDaily");
				((TimedChallengeDialogDaily)CurrentChallengeDialog).Init(curMachine, ui);
				if (onChallengeDialogClosed != null) {
					CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
				}
			}
		} else if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1) {
			CurrentChallengeDialog =
				ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2");
			((TimedChallengeDialogV2) CurrentChallengeDialog).Init(activeChallenge, curMachine);
			if (onChallengeDialogClosed != null) {
				CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
			}
		}
		else {
			var challengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
			CurrentChallengeDialog = challengeDialog;
			challengeDialog.Init(activeChallenge, curMachine, true);
			if (onChallengeDialogClosed != null) {
				CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
			}
		}
	}
	
	/// <summary>
	/// These status checks return false when there is no user or no data for the key, and unlike
	/// the Calculate methods they never create data.
	/// </summary>
	public bool IsCompleted(Challenge ch) {
		var user = UserManager.Instance.User;
		return user != null && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Completed;
	}

	public bool IsRedeemed(Challenge ch) {
		var user = UserManager.Instance.User;
		return user != null && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Redeemed;
	}

	public bool IsFailed(Challenge ch) {
		var user = UserManager.Instance.User;
		return user != null && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Failed;
	}

	/// <summary>
	/// Eligible only while every condition of the challenge currently holds.
	/// </summary>
	public bool IsEligible(Challenge ch) {
		return Condition.AreConditionsValid(ch.Conditions);
	}
	
	/// <summary>
	/// True only for a challenge that has not started yet. Every date range must start in the
	/// future, every day-of-week condition must be currently false, and every other condition must
	/// already hold. A challenge whose date range started yesterday gives false, and one with no
	/// conditions gives true.
	/// </summary>
	public bool WillBeEligible(Challenge ch) {
		foreach (var condition in ch.Conditions) {
			if (condition is DateRangeCondition) {
				var drc = condition as DateRangeCondition;
				if (drc.StartDate <= DateTime.Now) {
					return false;
				}
			}
			else if (condition is DayOfTheWeekCondition) {
				var dotwc = condition as DayOfTheWeekCondition;
				if (dotwc.IsValid()) {
					return false;
				}
			}
			else if (!condition.IsValid()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Sets the machine name that IsProgressEligible checks against TargetMachines.
	/// </summary>
	public void OnEnterMachine(String machineName) {
		CurrentMachine = machineName;
	}
	
	/// <summary>
	/// Records the bet without adding any progress, unlike OnBet.
	/// </summary>
	public void SetBet(double bet) {
		LastBet = bet;
	}
	
	/// <summary>
	/// The bet is stored before progress is added so that the minimum-bet check in AddProgress sees
	/// this bet.
	/// </summary>
	public void OnBet(double bet, UILogic ui = null) {
		LastBet = bet;
		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
			List<Challenge> activeChallenges = ActiveChallenges;
			if (activeChallenges != null) {
				foreach (var activeChallenge in activeChallenges) {
					AddProgressOnBet(activeChallenge, bet, ui);
				}
			}
		} else {
			Challenge activeChallenge = ActiveChallenge;
			if (activeChallenge != null) {
					AddProgressOnBet(activeChallenge, bet, ui);
			}
		}
	}

	/// <summary>
	/// Spin challenges gain 1 per bet, while bet challenges gain the bet rounded by Math.Round's
	/// default to-even rule, so 2.5 adds 2 and 3.5 adds 4.
	/// </summary>
	private void AddProgressOnBet(Challenge challenge, double bet, UILogic ui = null) {
		if (challenge is SpinChallenge) {
			AddProgress(UserManager.Instance.User, challenge, 1, ui);
		}
		else if (challenge is BetChallenge) {
			AddProgress(UserManager.Instance.User, challenge, (int)Math.Round(bet), ui);
		}
	}

	/// <summary>
	/// Credits are summed over all winnings of the spin.
	/// </summary>
	public void OnSpinResult(Spin spin, SlotConfig config, UILogic ui = null) {
		double creditsEarned = spin.AllWinnings().SumResource("Credits");
		AddProgressForChallengeOnSpinResult(ActiveChallenge, spin, config, creditsEarned, ui);
	}

	/// <summary>
	/// Streaks are counted only while ActiveChallenge is non-null. In daily mode, every repeatable
	/// challenge that is not yet completed is considered, regardless of eligibility; this creates
	/// user data for any that lack it.
	/// </summary>
	private void AddProgressForChallengeOnSpinResult(Challenge activeChallenge, Spin spin, SlotConfig config, double creditsEarned, UILogic ui = null) {
		if (activeChallenge == null) {
			return;
		}
		
		if (creditsEarned > 0) {
			WinStreak++;
			LoseStreak = 0;
		} else {
			WinStreak = 0;
			LoseStreak++;
		}

		//Check all repeatable challenges
		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
			List<Challenge> repeatableChallenges = GetChallenges().Where(ch => ch.Repeatable).ToList();
			foreach (var challenge in repeatableChallenges) {
				var chData = FetchOrCreateUserData(UserManager.Instance.User, challenge);
				if (!chData.Completed) {
					UpdateProgressBasedOnChallengeType(challenge, spin, config, creditsEarned, ui);
				}
			}
		} else {
			UpdateProgressBasedOnChallengeType(activeChallenge, spin, config, creditsEarned, ui);
		}
	}

	/// <summary>
	/// Spin result conditions gate all types, and only the first matching type branch runs. For a
	/// big win with LastBet 100 and threshold 10, the spin must earn at least 1000 credits. Streak
	/// counters are shared fields, so a reset here is seen by later challenges processed for the
	/// same spin.
	/// </summary>
	private void UpdateProgressBasedOnChallengeType(Challenge activeChallenge, Spin spin, SlotConfig config, double creditsEarned, UILogic ui = null) {
		if (!SpinResultCondition.AreConditionsValid(activeChallenge.SpinResultConditions, spin.Result, config)) {
			return;
		}
		
		if (activeChallenge is WinChallenge && creditsEarned > 0) {
			AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
		} else if (activeChallenge is BigWinChallenge) {
			//By default use the config settings, but allow the challenge to override with its own value
			double bigWinThreshold = (activeChallenge as BigWinChallenge).BigWinThreshold ?? config.BigWinThreshold;
			if (creditsEarned >= LastBet * bigWinThreshold) {
				AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
			}
		} else if (activeChallenge is WinningsChallenge && creditsEarned > 0) {
			AddProgress(UserManager.Instance.User, activeChallenge, (int)Math.Round(creditsEarned), ui);
		} else if (activeChallenge is WinStreakChallenge && WinStreak >= (activeChallenge as WinStreakChallenge).StreakLength) {
			AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
			// Clearing the streak means a StreakLength of 3 adds progress on the 3rd and 6th
			// consecutive wins, not on every win after the 3rd.
			WinStreak = 0;
		} else if (activeChallenge is LoseStreakChallenge && LoseStreak >= (activeChallenge as LoseStreakChallenge).StreakLength) {
			AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
			LoseStreak = 0;
		}
	}

	/// <summary>
	/// Adds one unit of progress to CollectHourly challenges: all active ones in daily mode, or
	/// only ActiveChallenge otherwise.
	/// </summary>
	public void OnCollectHourly() {
		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
			List<Challenge> activeChallenges = ActiveChallenges;
			if (activeChallenges != null) {
				foreach (var activeChallenge in activeChallenges.Where(ch => ch is CollectHourlyChallenge)) {
					AddProgress(UserManager.Instance.User, activeChallenge);
				}
			}
		} else {
			Challenge activeChallenge = ActiveChallenge;
			if (activeChallenge != null && activeChallenge is CollectHourlyChallenge) {
				AddProgress(UserManager.Instance.User, activeChallenge);
			}
		}
	}

	/// <summary>
	/// "All" in TargetMachines matches any machine. With TargetMachines ["All"], a minimum bet of
	/// 50 and LastBet 20, this returns false. The minimum bet comes from the user's goal tier, so
	/// calling this can create user data.
	/// </summary>
	public bool IsProgressEligible(User user, Challenge ch) {
		double minBet = CalculateMinBet(user, ch);
		//No targets or min bets specified in the config
		if (ch.TargetMachines.Length == 0 && minBet == 0) {
			return true;
		}
		
		if (ch.TargetMachines.Length > 0) {
			if (Array.IndexOf(ch.TargetMachines, "All") == -1 && Array.IndexOf(ch.TargetMachines, CurrentMachine) == -1) {
				return false;
			}
		}

		if (minBet > 0 && LastBet < minBet) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks run in this order: machine and bet eligibility, then the daily-completed flag in
	/// daily mode, then whether the challenge is already completed. The completing addition raises
	/// only OnChallengeCompleted; other additions may raise OnChallengeInterval and then
	/// OnChallengeProgress.
	/// </summary>
	public void AddProgress(User user, Challenge ch, int progressAmount = 1, UILogic ui = null) {
		if (!IsProgressEligible(user, ch)) {
			return;
		}
		//Don't allow progress if the user is already completed the daily challenges!
		if (IsDailyChallengesCompleted(user) && UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
			return;
		}
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		//If already completed there's no need to worry about the progress so just return
		if (chData.Completed) {
			return;
		}
		double oldProgress = chData.Progress;
		chData.Progress += progressAmount;

		double goal = CalculateGoal(user, ch);
		if (chData.Progress >= goal && !chData.Completed) {
			chData.Completed = true;
			// The completion time is UTC unless daily mode applies and the challenge's cooldown
			// uses local time.
			chData.CompletedTime = DateTime.UtcNow;
			//In case the condition contains a cooldown, apply the completed time based on what the cooldown was set it to
			if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
				var cooldownCondition = ch.Conditions.FirstOrDefault(cond => cond is CooldownCondition);
				if (cooldownCondition != null && ((CooldownCondition) cooldownCondition).UseLocalTime) {
					chData.CompletedTime = DateTime.Now;
				}
				UpdateDailyProgress(user, ch, ui, chData);
			}
			if (OnChallengeCompleted != null) {
				OnChallengeCompleted(ch);
			}
		} else {
			// Interval example: MilestoneInterval 10, old progress 18, adding 5 gives 8 + 5 = 13 ≥
			// 10. Percent example: goal 200, MilestonePercent 25, old 40 gives 20 % 25 = 20, plus
			// 5/200·100 = 2.5, so 22.5 < 25 and no interval.
			bool isProgressInterval = (ch.MilestoneInterval > 0 &&
			                           oldProgress % ch.MilestoneInterval + progressAmount >= ch.MilestoneInterval) ||
			                          (ch.MilestonePercent > 0 && oldProgress / goal * 100 % ch.MilestonePercent +
			                           progressAmount / goal * 100 >= ch.MilestonePercent);
			if (isProgressInterval && OnChallengeInterval != null) {
				OnChallengeInterval(ch, oldProgress, chData.Progress);
			}
			if (OnChallengeProgress != null) {
				OnChallengeProgress(ch, oldProgress, chData.Progress);
			}
		}
	}

	/// <summary>
	/// Runs only when a UI is passed. It refreshes the classic machine's daily icons, and for a
	/// BuyCredits completion queues either the daily summary, once DailyChallengeRequiredNum
	/// repeatable challenges are complete, or the single-challenge dialog.
	/// </summary>
	private void UpdateDailyProgress(User user, Challenge ch, UILogic ui, ChallengeData challengeData) {
		if (ui == null) {
			return;
		}
		//Update icons to complete without changing drawers
		ClassicMachineSpecificUI classicMachine = (ClassicMachineSpecificUI) ui.CurrentSlotMachineUI;
		if (classicMachine != null) {
			classicMachine.UpdateDailyChallenges();
		}
		if (ch is BuyCreditsChallenge) {
			bool displayDailyChallengeDialog = false;
			int completedRepeatableChallenges = 0;
			foreach (var chal in GetChallenges()) {
				if (user.Challenges.ContainsKey(chal.Key) && chal.Repeatable && user.Challenges[chal.Key].Completed) {
					completedRepeatableChallenges++;
					if (completedRepeatableChallenges >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum && ui != null) {
						//Play the final dialog that includes all challenges/rewards
						TimedChallengeDialogDaily challengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialogDaily>("TimedChallengeDialogDaily");
						challengeDialog.Init("BuyCredits", ui);
						displayDailyChallengeDialog = true;
						break;
					}
				}
			}
			//If we haven't opened the final dialog, show the single dialog
			if (!displayDailyChallengeDialog) {
				var challengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
				challengeDialog.Init(ch, "BuyCredits", false);
			}
		}
	}

	/// <summary>
	/// Creates the user's entry at its start progress when none exists yet.
	/// </summary>
	public double GetProgress(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		return chData.Progress;
	}

	/// <summary>
	/// Returns null for a challenge that is not completed or is already redeemed, so a second
	/// redeem grants nothing. The completed counter is incremented on UserManager.Instance.User's
	/// stats.
	/// </summary>
	public Resource Redeem(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		if (!chData.Completed || chData.Redeemed) {
			return null;
		}
		chData.Redeemed = true;
		Resource reward = CalculateReward(user, ch);
		user.UpdateResource(reward);
		if (reward.Name == "Credits") {
			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "timedChallenge", reward.Count);
		}
		UserManager.Instance.User.Stats.ChallengesCompleted++;

		if (OnChallengeRedeemed != null) {
			OnChallengeRedeemed(ch);
		}
		StatsManager.Instance.LogEvent("challengeCompleted", GetStatParams(user, ch), false);
		return reward;
	}

	/// <summary>
	/// A new entry takes its start progress and reward from the user's VIP-derived goal tier,
	/// clamped to the last list element. With a cooldown, NextCoolTimeDate is now plus Hours, in
	/// local or UTC time; without one it stays MinValue.
	/// </summary>
	public ChallengeData FetchOrCreateUserData(User user, Challenge ch) {
		if (user.Challenges.ContainsKey(ch.Key)) {
			return user.Challenges[ch.Key];
		}
		
		DateTime now = DateTime.MinValue;
		DateTime dt = DateTime.MinValue;
		var coolDownCondition = ch.Conditions.FirstOrDefault(co => co is CooldownCondition);
		if (coolDownCondition != null) {
			now = DateTime.Now;
			if (!((CooldownCondition)coolDownCondition).UseLocalTime) {
				now = DateTime.UtcNow;
			}
			dt = now.AddHours(((CooldownCondition)coolDownCondition).Hours);
		}
		
		//Set goal tier based on the user's VIP level, and default to 0
		int goalTier = CalculateGoalTier(user);
		//Init the user challenge data and set the progress to the config start progress
		user.Challenges[ch.Key] = new ChallengeData() {
			Key = ch.Key,
			Progress = ch.StartProgress[Math.Min(goalTier, ch.StartProgress.Count - 1)],
			GoalTier = goalTier,
			Completed = false,
			CompletedTime = DateTime.MinValue,
			CooldownTime = ch.CooldownTime,
			NextCoolTimeDate = dt,
			Redeemed = false,
			Failed = false,
			ChallengeName = ch.ChallengeName,
			Badge = ch.Badge,
			Reward = ch.Rewards[Math.Min(goalTier, ch.Rewards.Count - 1)]
		};
		// The entry is stored before logging because GetStatParams calls back into this method and
		// must find it rather than create another.
		StatsManager.Instance.LogEvent("challengeActive", GetStatParams(user, ch), false);
		return user.Challenges[ch.Key];
	}
	
	/// <summary>
	/// Each list is indexed by goal tier and clamped to its last element: Goals [100, 250] at tier
	/// 2 gives 250. The lists therefore need at least one entry.
	/// </summary>
	public Resource CalculateReward(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		return ch.Rewards[Math.Min(chData.GoalTier, ch.Rewards.Count - 1)];
	}
	
	public double CalculateMinBet(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		return ch.MinBets[Math.Min(chData.GoalTier, ch.MinBets.Count - 1)];
	}
	
	public double CalculateGoal(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		return ch.Goals[Math.Min(chData.GoalTier, ch.Goals.Count - 1)];
	}
	
	public double CalculateStartProgress(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		return ch.StartProgress[Math.Min(chData.GoalTier, ch.StartProgress.Count - 1)];
	}
	
	/// <summary>
	/// Recomputes the goal tier and restarts every repeatable challenge with fresh progress,
	/// reward, cooldown end and an unredeemed state. Failed is left as it was. Entries that are
	/// missing are created first, which logs challengeActive.
	/// </summary>
	public void ResetDailyChallenge(User user) {
		int goalTier = CalculateGoalTier(user);
		//In the daily version of the challenges, reset all repeatable challenges to have their goal tier updated and reset progress
		foreach (var chal in GetChallenges()) {
			if (chal.Repeatable) {
				var coolDownCondition = chal.Conditions.FirstOrDefault(co => co is CooldownCondition);
				var cooldownSetting = (CooldownCondition) coolDownCondition;
				DateTime now = DateTime.Now;
				DateTime dt = DateTime.MinValue;
				if (cooldownSetting != null) {
					if (!cooldownSetting.UseLocalTime) {
						now = DateTime.UtcNow;
					}
					dt = now.AddHours(cooldownSetting.Hours);
				}

				ChallengeData chData = FetchOrCreateUserData(user, chal);
				chData.GoalTier = goalTier;
				chData.Reward = chal.Rewards[Math.Min(goalTier, chal.Rewards.Count - 1)];
				chData.Progress = chal.StartProgress[Math.Min(goalTier, chal.StartProgress.Count - 1)];
				chData.Completed = false;
				// CompletedTime is set to the reset moment, in local time or UTC to match the
				// cooldown setting.
				chData.CompletedTime = now;
				chData.Redeemed = false;
				chData.CooldownTime = chal.CooldownTime;
				chData.NextCoolTimeDate = dt;
				user.UnsetFlag("DailyCompleted");
			}
		}
	}

	/// <summary>
	/// Only counts repeatable challenges the user has data for and has completed.
	/// </summary>
	public int GetCompletedRepeatableChallenges(User user) {
		int completedRepeatableChallenges = 0;
		foreach (var chal in GetChallenges()) {
			if (chal.Repeatable && user.Challenges.ContainsKey(chal.Key) && user.Challenges[chal.Key].Completed) {
				completedRepeatableChallenges++;
			}
		}
		return completedRepeatableChallenges;
	}

	public void SetDailyChallengesCompleted(User user) {
		user.SetFlag("DailyCompleted");
	}

	public bool IsDailyChallengesCompleted(User user) {
		return user.HasFlag("DailyCompleted");
	}

	/// <summary>
	/// Challenges the user has no data for are skipped, so this returns the first repeatable
	/// challenge already started and not yet completed.
	/// </summary>
	public Challenge GetFirstActiveChallenge(User user) {
		foreach (var challenge in GetChallenges()) {
			if (challenge.Repeatable && user.Challenges.ContainsKey(challenge.Key) && !user.Challenges[challenge.Key].Completed) {
				return challenge;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds one unit of progress to every currently active BuyCredits challenge through
	/// AddProgress, so the usual eligibility checks still apply.
	/// </summary>
	public void UpdatePurchaseChallenge(UILogic ui, User user, bool isPurchased) {
		//If a purchase is done with a challenge that has an active buy creds challenge, increase progress!
		List<Challenge> activeChallenges = ActiveChallenges;
		foreach (var activeChallenge in activeChallenges) {
			if (activeChallenge is BuyCreditsChallenge) {
				AddProgress(user, activeChallenge, 1, ui);
			}
		}
	}
	
	/// <summary>
	/// Starts a download once per badge id. If the texture is already present, it is applied
	/// immediately; otherwise a completion handler applies it later, and each call made while
	/// loading adds another handler.
	/// </summary>
	public void DisplayChallengeImage(string id, tk2dSprite sprite) {
		if (!BadgeImages.ContainsKey(id)) {
			var remoteSpriteDefinition = AssetManager.Load<RemoteTexture>(CHALLENGE_PIC_URL_BASE + id);
			BadgeImages[id] = remoteSpriteDefinition;
		}

		if (BadgeImages[id].Texture != null) {
			if (sprite != null) {
				Tk2dUtil.SwitchToTexture(sprite, BadgeImages[id].Texture);
			}
		}
		else {
			BadgeImages[id].OnComplete += (RemoteAsset remoteAsset) => {
				if (remoteAsset != null && ((RemoteTexture) remoteAsset).Texture != null) {
					if (sprite != null) {
						Tk2dUtil.SwitchToTexture(sprite, ((RemoteTexture) remoteAsset).Texture);
					}
				}
			};
		}
	}
	
	/// <summary>
	/// Returns a new dictionary holding only completed entries that have a badge; the input is not
	/// modified.
	/// </summary>
	public Dictionary<string, ChallengeData> GetBadges(Dictionary<string, ChallengeData> data) {
		var dict = data.Where(kvp => kvp.Value.Completed && kvp.Value.Badge != null)
			.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		
		return dict;
	}

	/// <summary>
	/// Maps VIP tier 0 to goal tier 0, tiers 1 and 2 to goal tier 1, and anything higher to goal
	/// tier 2. Without a VIP config the result is 0.
	/// </summary>
	protected int CalculateGoalTier(User user) {
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (vipConfig == null) {
			return 0;
		}
		var vipTier = VIPUserEx.CalculateVIPTier(user, vipConfig.Tiers);
		//If there's no valid VIP tier, there's no VIP tier specific goals, so the 0 tier value should be returned
		if (vipTier == 0) {
			return 0;
		}
		//If at VIP tier 1 or 2, it's goal tier 1
		if (vipTier == 1 || vipTier == 2) {
			return 1;
		}
		//Otherwise, it's tier 2
		return 2;
	}

	/// <summary>
	/// Builds the analytics payload used by the active, failed and completed events. minLevel
	/// defaults to 1 when no player level condition exists, and the daily completion count is 0
	/// outside daily mode.
	/// </summary>
	protected Dictionary<string, object> GetStatParams(User user, Challenge ch) {
		ChallengeData chData = FetchOrCreateUserData(user, ch);
		Resource reward = CalculateReward(user, ch);
		var playerLevelCondition =  ch.Conditions.OfType<PlayerLevelCondition>().FirstOrDefault();
		int completedRepeatableChallenges = 0;
		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1) {
			completedRepeatableChallenges = GetCompletedRepeatableChallenges(user);
		}
		var statParams = new Dictionary<string, object> {
			{"challengeTier", chData.GoalTier},
			{"challengeType", ch.Type},
			{"challengeGoal", CalculateGoal(user, ch)},
			{"challengeName", ch.Key},
			{"rewardType", reward.Name},
			{"rewardAmount", reward.Count},
			{"startProgress", CalculateStartProgress(user, ch)},
			{"minBet", CalculateMinBet(user, ch)},
			{"minLevel", ((playerLevelCondition != null) ? playerLevelCondition.MinLevel : 1)},
			{"totalDailyChallengesCompletedToday ", completedRepeatableChallenges}
		};
		return statParams;
	}
}
