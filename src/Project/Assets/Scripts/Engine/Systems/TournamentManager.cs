/*
 * Keeps a per-user tournament going against recorded opponent runs. RequestTournament asks the
 * server for a leaderboard and builds a Tournament from the opponents it returns. Those opponents
 * are shuffled so that names and score recordings are paired at random. Player setup (GetPlayer,
 * UpdatePlayer) must first store the user's TournamentPlayer, because requests and uploads read
 * its fields. CompleteTournament logs stats, uploads the user's run, asks for the next tournament
 * and then clears the finished one. Three pieces of state stop duplicate server calls:
 * tournamentsRequested, turnsBeingSent and userRequested.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Engine;
using Facebook.Unity;
using Parse;
using UnityEngine;
using MiniJSON;

public class TournamentManger
{
    /// <summary>
    /// Holds one entry per tournament key while a leaderboard request is in flight. It lists every
    /// success callback that should get the finished Tournament, and a key's presence is what marks
    /// the request as in flight.
    /// </summary>
    protected Dictionary<string, List<Action<Tournament>>> tournamentsRequested = new Dictionary<string, List<Action<Tournament>>>();
    /// <summary>
    /// Holds the tournament keys whose score upload is in flight, so the same run is not uploaded
    /// twice at once.
    /// </summary>
    protected HashSet<string> turnsBeingSent = new HashSet<string>();

    /// <summary>
    /// Set while a player get, create or update call is pending, and cleared on every success and
    /// failure path, so only one player setup runs at a time.
    /// </summary>
    protected bool userRequested;
    /// <summary>
    /// True once player setup has stored the user's TournamentPlayer. RequestTournament and
    /// SubmitTournamentEntry read that player's fields directly.
    /// </summary>
    public bool Ready
    {
        get { return UserManager.Instance.User.TournamentCollection.UserPlayer != null; }
    }

    public bool InializingUser
    {
        get
        {
            return userRequested;
        }
    }

    public const int DEFAULT_DELAY = 30;

    /// <summary>
    /// Unknown names fall through to the largest cap, so they are treated like Global100000.
    /// </summary>
    public static double GetCurrentTournamentMaxBet(string machineName)
    {
        switch (machineName)
        {
            case "Global100000":
                return 500000;
            case "Global5000":
                return 5000;
            case "Global500":
                return 500;
            default:
                return 500000;
        }        
    }

    /// <summary>
    /// Picks a tier from the current bet, with upper bounds that count as inclusive. For example, a
    /// bet of 500 gives "Global500", 1200 gives "Global5000" and 6000 gives "Global100000".
    /// </summary>
    public static string GenerateTournamentName()
    {
        string s = string.Empty;
        double bet = UserManager.Instance.User.BetAmount;
        if (bet <= 500)
        {
            s = "500";
        }
        else if (bet <= 5000)
        {
            s = "5000";
        }
        else
        {
            s = "100000";
        }

        return "Global" + s;
    }

    /// <summary>
    /// The argument is replaced by the key for the current bet, so the result depends only on
    /// BetAmount.
    /// </summary>
    public bool IsTournamentInializing(string machineName)
    {
        machineName = GenerateTournamentName();
        return tournamentsRequested.ContainsKey(machineName);
    }

    public bool IsTournamentRunning()
    {
        return UserManager.Instance.User.HasTournamentStarted(GenerateTournamentName());
    }

    /// <summary>
    /// The machineName argument is overwritten below, so the tournament key always comes from the
    /// current bet tier. The delay is in seconds and only shifts the start time of the Tournament
    /// that gets built.
    /// </summary>
    public void RequestTournament(string machineName, int delay = 0, Action<Tournament> success = null, Action error = null)
    {
        machineName = GenerateTournamentName();

        User user = UserManager.Instance.User;
        TournamentConfig config = GameConfig.Instance.GetTournamentConfigForMachine(machineName);
        
        // A second call for a key already in flight only queues its success callback, and its
        // error callback is dropped. With no config for the key, nothing happens at all and no
        // callback runs.
        if (config == null || tournamentsRequested.ContainsKey(machineName))
        {
            if (tournamentsRequested.ContainsKey(machineName))
            {
                tournamentsRequested[machineName].Add(success);
            }
            return;
        }

        // Clamping the level to at least 1 keeps the division below away from zero.
        var queryLevel = Math.Max(user.Level.LevelNum, 1);
        var betAtLevel = GetCurrentTournamentMaxBet(machineName);
        // Worked example: for Global5000 at level 10 with a TargetScoreScalar of 2, the amount is
        // 5000 / 10 * 2 = 1000. Because betAtLevel is a double, this is not integer division.
        var queryAmount = (betAtLevel / queryLevel) * config.TargetScoreScalar;

        // The key is registered before the request manager is checked, so it has to be removed
        // again if that check fails.
        tournamentsRequested[machineName] = new List<Action<Tournament>> { success };

        ParseRequestManager requestManager = PersistedLogicManager.Instance.RequestManager;
        if (requestManager == null)
        {
            tournamentsRequested.Remove(machineName);
            return;
        }

        // This player must already be set by player setup, since its fields are read without a
        // null check.
        TournamentPlayer player = user.TournamentCollection.UserPlayer;
        Dictionary<string, object> playerData = new Dictionary<string, object>
        { {"screenName", player.Name}, {"networkId_Facebook", player.FacebookId}, {"gameUserId", player.GameId} };

        // The start time is fixed when the request is sent, not when the response arrives.
        DateTime startTime = DateTime.UtcNow + TimeSpan.FromSeconds(delay);
        requestManager.SendRequest("getMachineLeaderboard", new Dictionary<string, object>
        { 
            {"player", playerData},
            { "machineName", machineName },
            { "level", queryLevel }, 
            { "queryAmount", queryAmount }, 
            { "duration", config.Time }  
        },
        result =>
        {
            var recording = new List<TournamentDataPoint>();
            Tournament t = new Tournament()
            {
                 UserCurrentScore = 0,
                 UserSpinCount = 0,
                 UserTotalBet = 0,
                 HasWonOneSpin = false,
                 UserRecording = recording,                 
                 Duration = TimeSpan.FromSeconds(GameConfig.Instance.GetTournamentConfigForMachine(machineName).Time),
                 StartTime = startTime,
                 UserLevelAtTournamentStart = queryLevel,
                 Opponents = ParseOpponents(result["opponents"] as List<object>),
                 TotalRewardPool = Convert.ToDouble(result["pool"])
            };

            // Opponents is null only when the response has no "opponents" list. In that case the
            // pending entry is dropped and just this call's error callback runs. Any queued
            // success callbacks are discarded.
            if (t.Opponents == null)
            {
                tournamentsRequested.Remove(machineName);
                if(error != null) error();
                return;
            }

            user.SetTournamentForMachine(machineName, t);            

            // The tournament is stored first, so each queued callback receives the stored
            // instance. If the entry was already removed, the callbacks are skipped.
            if (!tournamentsRequested.ContainsKey(machineName)) return;
            foreach (Action<Tournament> userCallback in tournamentsRequested[machineName])
            {
                if (userCallback != null)
                {
                    userCallback(user.GetTournamentForMachine(machineName));
                }
            }
            tournamentsRequested.Remove(machineName);
        }, 
        e =>
        {
            Debug.LogWarning(e.ToString());
            // On failure every queued success callback is discarded, and only the initiating
            // call's error callback is invoked.
            if (tournamentsRequested.ContainsKey(machineName))
            {
                tournamentsRequested.Remove(machineName);
            }

            if (error != null) error();
        }, 
        machineName);
    }

    /// <summary>
    /// Returns null only for a missing list. Entries that fail to parse are skipped, and the
    /// survivors are re-paired by MixPlayerAndScore.
    /// </summary>
    protected List<TournamentEntrant> ParseOpponents(List<object> opponentObjects)
    {
        if (opponentObjects == null) return null;
        List<TournamentEntrant> opponents = new List<TournamentEntrant>();
        foreach (object o in opponentObjects)
        {
            TournamentEntrant entrant = ParseOpponent(o as IEnumerable<KeyValuePair<string, object>>);
            if (entrant == null) continue;

            opponents.Add(entrant);
        }

        opponents = MixPlayerAndScore(opponents);
        return opponents;
    }

    /// <summary>
    /// Builds a new set of entrants from two independent random draws without replacement. One draw
    /// supplies Player and VIPPoints, and the other supplies Recording and CurrentScore. Each
    /// source entrant therefore gives exactly one identity and one score, not always to the same
    /// result. For example, with A and B, A's name may end up carrying B's run. The output has the
    /// same count as the input, and an empty input gives an empty list.
    /// </summary>
    protected List<TournamentEntrant> MixPlayerAndScore(List<TournamentEntrant> opponents)
    {
        List<TournamentEntrant> playersByScore = new List<TournamentEntrant>(opponents);
        List<TournamentEntrant> playersByName = new List<TournamentEntrant>(opponents);
        List<TournamentEntrant> mixedOpponents = new List<TournamentEntrant>();
        for (int i = 0; i < opponents.Count; i++)
        {
            var randomNameIndex1 = UnityEngine.Random.Range(0, playersByScore.Count - 1);
            var playerByName = playersByScore[randomNameIndex1];
            playersByScore.RemoveAt(randomNameIndex1);

            var randomScoreIndex = UnityEngine.Random.Range(0, playersByName.Count - 1);
            var playerByScore = playersByName[randomScoreIndex];
            playersByName.RemoveAt(randomScoreIndex);
            
            TournamentEntrant mixedOpponent = new TournamentEntrant();
            // Deep copies keep the mixed entrants separate from the source entrants, which are
            // discarded afterwards.
            mixedOpponent.Player = playerByName.Player.DeepCopy();
            mixedOpponent.Recording = playerByScore.Recording != null ? playerByScore.Recording.Select(d => d.DeepCopy()).ToList() : null;
            mixedOpponent.CurrentScore = playerByScore.CurrentScore;
            mixedOpponent.VIPPoints = playerByName.VIPPoints;

            mixedOpponents.Add(mixedOpponent);
        }

        return mixedOpponents;
    }

    /// <summary>
    /// Keys that are not listed are ignored. The entrant is rejected unless both a player and a
    /// valid recording were found. If the "player" key is absent, Player stays null and the entrant
    /// is dropped. If the key is present but not a ParseObject, a placeholder name is used instead.
    /// </summary>
    protected TournamentEntrant ParseOpponent(IEnumerable<KeyValuePair<string,object>> opponentData)
    {
        if (opponentData == null) return null;
        TournamentEntrant entrant = new TournamentEntrant()
        {
            CurrentScore = 0,
            VIPPoints = 0,
        };

        foreach (KeyValuePair<string, object> data in opponentData)
        {
            switch (data.Key)
            {
                case "player":
                    entrant.Player = ParsePlayer(data.Value as ParseObject);
                    break;
                case "runData":
                    entrant.Recording = ParseRecording(data.Value as string);
                    break;
                case "vipPoints":
                    entrant.VIPPoints = data.Value == null ? 0 : Convert.ToDouble(data.Value);
                    break;
            }
        }
        return entrant.Player == null || entrant.Recording == null ? null : entrant;
    }

    /// <summary>
    /// Expects a JSON array of objects, each with "time" in seconds plus "start" and "end" scores.
    /// Reading with the dictionary indexer means a missing key throws. A single element that is not
    /// an object makes the whole recording null.
    /// </summary>
    private static List<TournamentDataPoint> ParseRecording(string json)
    {
        if (json == null) return null;
        List<object> dataList = Json.Deserialize(json) as List<object>;
        if (dataList == null) return null;
        List<TournamentDataPoint> recording = new List<TournamentDataPoint>();
        foreach (object o in dataList)
        {
            Dictionary<string, object> data = o as Dictionary<string, object>;
            if (data == null) return null;
            TimeSpan time = TimeSpan.FromSeconds(Convert.ToSingle(data["time"]));
            float start = Convert.ToSingle(data["start"]);
            float end = Convert.ToSingle(data["end"]);
            recording.Add(new TournamentDataPoint() { 
                Time = time, 
                StartScore = start, 
                EndScore = end
            });
        }

        return recording;
    }

    /// <summary>
    /// Never returns null. Missing data produces a placeholder that has only a generated name, and
    /// its empty GameId later keeps it out of the real-player count. Missing screenName or Facebook
    /// id becomes an empty string, but gameUserId is read without a ContainsKey check.
    /// </summary>
    private static TournamentPlayer ParsePlayer(ParseObject playerData)
    {
        if (playerData == null)
        {
            return new TournamentPlayer()
            {
                Name = NameGenerator.GenerateName()
            };
        }
        TournamentPlayer player = new TournamentPlayer()
        {
            Name = playerData.ContainsKey("screenName") ? playerData.Get<string>("screenName") : string.Empty,
            FacebookId = playerData.ContainsKey("networkId_Facebook") ? playerData.Get<string>("networkId_Facebook") : string.Empty,
            GameId = playerData.Get<string>("gameUserId"),
        };
        // Opponents are expected to exclude the user. A match is only logged, and the player is
        // still returned.
        if (player.GameId == UserManager.Instance.User.UserID)
        {
            Debug.LogError("Filtering failed!!!");
        }

        return player;
    }

    #region player setup methods

    /// <summary>
    /// Runs only when the "TournamentRecordingEnabled" experiment equals 1 and no player call is
    /// pending. For a Facebook user who is not logged in, the flag is cleared and nothing is sent.
    /// </summary>
    public void UpdatePlayer()
    {
        bool tournamentsEnabled = UserManager.Instance.GetExperiment("TournamentsV2") == 1;
        bool recordingEnabled = UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1;
        if (!recordingEnabled || userRequested) return;
        userRequested = true;
        User user = UserManager.Instance.User;
        if (user.IsFBUser || FB.IsLoggedIn)
        {     
            if (!FB.IsLoggedIn)
            {
                userRequested = false;
                return;
            }
            // GetFacebookUserName calls back only while logged in, which the check above
            // guarantees here.
            GetFacebookUserName((name) => UpdatePlayerInner(name, AccessToken.CurrentAccessToken.UserId, user));
        }
        else
        {
            string name = NameGenerator.GenerateName();            
            UpdatePlayerInner(name, string.Empty, user);
        }
    }

    /// <summary>
    /// Tries "updatePlayer" first. If the server answers "playerNotFound", the same payload is sent
    /// as "createPlayer". UserPlayer is stored only after one of these succeeds.
    /// </summary>
    private void UpdatePlayerInner(string screenName, string fbId, User user)
    {
        TournamentPlayer player = new TournamentPlayer()
        {
            Name = screenName,
            FacebookId = fbId,
            GameId = user.UserID
        };
        Dictionary<string, object> requestObject = new Dictionary<string, object>
            { {"screenName", player.Name}, {"networkId_Facebook", player.FacebookId}, {"gameUserId", player.GameId} };

        ParseRequestManager requestManager = PersistedLogicManager.Instance.RequestManager;

        requestManager.SendRequest("updatePlayer", requestObject,
            updateResult => 
            {
                string result = updateResult["response"] as string;
                if (result != null && result == "playerNotFound")
                {
                    requestManager.SendRequest("createPlayer", requestObject,
                       createResult =>
                       {
                           user.TournamentCollection.UserPlayer = player;
                           userRequested = false;
                       },
                       e =>
                       {
                           userRequested = false;
                       }, string.Empty);
                }
                else
                {
                    user.TournamentCollection.UserPlayer = player;
                    userRequested = false;
                }
            },
            e =>
            {
                userRequested = false;
            }, string.Empty);
    }

    /// <summary>
    /// Loads the stored player for this user ID. If the server has none, one is created using the
    /// Facebook name or a generated name. Runs under the same experiment and in-flight guard as
    /// UpdatePlayer.
    /// </summary>
    public void GetPlayer()
    {
        bool tournamentsEnabled = UserManager.Instance.GetExperiment("TournamentsV2") == 1;
        bool recordingEnabled = UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1;
        if (!recordingEnabled || userRequested) return;        
        userRequested = true;

        User user = UserManager.Instance.User;

        ParseRequestManager requestManager = PersistedLogicManager.Instance.RequestManager;
        requestManager.SendRequest("getPlayer",
            new Dictionary<string, object> 
            { 
                { "gameUserId", user.UserID }
            },
            result =>
            {
                string playerResult = result["response"] as string;
                if (playerResult != null && playerResult == "playerNotFound")
                {
                    if (user.IsFBUser || FB.IsLoggedIn)
                    {
                        if (!FB.IsLoggedIn)
                        {
                            userRequested = false;
                            return;
                        }                        
                        GetFacebookUserName((name) => CreatePlayerInner(name, AccessToken.CurrentAccessToken.UserId, user, requestManager));
                    }
                    else
                    {
                        string name = NameGenerator.GenerateName();
                        CreatePlayerInner(name, string.Empty, user, requestManager);
                    }
                }
                else
                {
                    // Any other response is expected to be a dictionary holding a "player"
                    // ParseObject. If it is not, the flag is still cleared and UserPlayer is left
                    // unchanged.
                    var dict = result["response"] as Dictionary<string, object>;
                    if (dict != null)
                    {
                        var playerData = dict["player"] as ParseObject;
                        if (playerData != null)
                        {
                            user.TournamentCollection.UserPlayer = new TournamentPlayer()
                            {
                                Name = playerData.ContainsKey("screenName") ? playerData.Get<string>("screenName") : string.Empty,
                                FacebookId = playerData.ContainsKey("networkId_Facebook") ? playerData.Get<string>("networkId_Facebook") : string.Empty,
                                GameId = playerData.Get<string>("gameUserId"),
                            };
                        }
                    }

                    userRequested = false;
                }
            }, 
            error => 
            {
                userRequested = false;
            }, string.Empty);
    }

    /// <summary>
    /// Clears userRequested on both outcomes. This releases the guard that GetPlayer left set while
    /// it waited for the Facebook name.
    /// </summary>
    private void CreatePlayerInner(string screenName, string fbId, User user, ParseRequestManager requestManager)
    {
        TournamentPlayer player = new TournamentPlayer()
        {
            Name = screenName,
            FacebookId = fbId,
            GameId = user.UserID
        };

        requestManager.SendRequest("createPlayer", new Dictionary<string, object>
                   { {"screenName", player.Name}, {"networkId_Facebook", player.FacebookId}, {"gameUserId", player.GameId} },
                   createResult =>
                   {                                               
                       user.TournamentCollection.UserPlayer = player;
                       userRequested = false;
                   },
                   e =>
                   {
                       userRequested = false;
                   }, string.Empty);
    }

    /// <summary>
    /// Produces "First L." from the Graph API, for example "Maria Lopez" becomes "Maria L.". A
    /// missing last name is replaced by a full generated last name, which is not shortened, and a
    /// missing first name by a generated first name. An API error or a null result dictionary gives
    /// a fully generated name. When not logged in, onSuccess is never called.
    /// </summary>
    public void GetFacebookUserName(Action<string> onSuccess)
    {
        if (FB.IsLoggedIn)
        {
            FB.API("me?fields=first_name,last_name", HttpMethod.GET,
                result =>
                {     
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        var metaData = result.ResultDictionary;
                        if (metaData == null)
                        {
                            onSuccess(NameGenerator.GenerateName());
                            return;
                        }
                        string firstNameRaw = metaData["first_name"] as string;
                        string lastNameRaw = metaData["last_name"] as string;
                        lastNameRaw = string.IsNullOrEmpty(lastNameRaw) ? NameGenerator.GenerateLast() : lastNameRaw.Substring(0, 1);
                        if(string.IsNullOrEmpty(firstNameRaw))
                        {
                            firstNameRaw = NameGenerator.GenerateFirst();
                        }

                        onSuccess(firstNameRaw + " " + lastNameRaw + ".");
                    }
                    else
                    {
                        onSuccess(NameGenerator.GenerateName());
                    }
                });
        }
    }

    #endregion

    #region submit score methods

    /// <summary>
    /// Unlike the other methods, this looks up the finished tournament with the machineName as
    /// passed.
    /// </summary>
    public void CompleteTournament(string machineName, int delay = 0, Action<Tournament> callback = null)
    {
        User user = UserManager.Instance.User;
        if (user == null) return;

        Tournament completedTournament = user.GetTournamentForMachine(machineName);
        if (completedTournament == null) return;

        // Stats and an upload are sent only for a run that won at least one spin and scored above
        // zero.
        if (completedTournament.HasWonOneSpin && completedTournament.UserCurrentScore > 0)
        {
            user.CompleteTurn(machineName);
            // Both submissions read the stored tournament, so they must run before
            // ClearTournamentForMachine below. SubmitTournamentEntry builds its upload payload
            // before it returns.
            SubmitTournamentStats(machineName, user);
            SubmitTournamentEntry(machineName);
        }

        // The next tournament is requested unless one is already in flight, in which case the
        // callback is not queued. The request keys off the current bet tier.
        if (!IsTournamentInializing(machineName))
        {
            RequestTournament(machineName, delay, callback, null);
        }

        UserManager.Instance.User.ClearTournamentForMachine(machineName);
    }

    /// <summary>
    /// Logs a "tournament" analytics event and does nothing if the user, config, stats manager or
    /// tournament is missing. The stored place is sent one-based, since 1 is added to it.
    /// </summary>
    public static void SubmitTournamentStats(string machineName, User user)
    {
        if (user == null || GameConfig.Instance == null || StatsManager.Instance == null)
        {
            return;
        }

        var tournament = user.GetTournamentForMachine(machineName);

        if (tournament == null)
        {
            return;
        }

        int place = user.GetPlaceInTournament(machineName);
        double totalBet = tournament.UserTotalBet;
        int levelAtComplete = tournament.UserLevelAtTournamentStart;
        List<Bet> levelBets = GameConfig.Instance.GetBetsForLevel(levelAtComplete);
        if (levelBets == null || levelBets.Last() == null)
        {
            return;
        }

        // The maximum bet is the last entry in the bet list for the level the tournament started
        // at.
        double maxBet = levelBets.Last().BetAmount;
        int spinCount = tournament.UserSpinCount;
        double winAmount = tournament.UserCurrentScore;
        // Counts only opponents with a non-empty GameId, so placeholders built from missing player
        // data are left out.
        int realPlayerCount = tournament.Opponents.Count(entrant => !string.IsNullOrEmpty(entrant.Player.GameId));

        StatsManager.Instance.LogEvent("tournament",
                                        new Dictionary<string, object>
                                      {
                                          {"place", place + 1},
                                          {"total_bet", totalBet},
                                          {"max_bet_at_level", maxBet},
                                          {"spins", spinCount},
                                          {"machine", machineName},
                                          {"total_credits_won", winAmount},
                                          {"pool_size", tournament.TotalRewardPool},
                                          {"real_players", realPlayerCount},
                                          {"tournament_count", user.TournamentCollection.TournamentsPlayed},
                                      });
    }

    /// <summary>
    /// Uploads the user's run so it can later be served to others as opponent "runData". The key
    /// again comes from the current bet tier.
    /// </summary>
    public void SubmitTournamentEntry(string machineName)
    {
        machineName = GenerateTournamentName();

        if (UserManager.Instance == null || UserManager.Instance.User == null || 
            PersistedLogicManager.Instance == null || PersistedLogicManager.Instance.RequestManager == null) return;

        User user = UserManager.Instance.User;
        ParseRequestManager requestManager = PersistedLogicManager.Instance.RequestManager;

        bool recordingEnabled = UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1;
        // The in-flight guard applies only while the recording experiment is on.
        if (recordingEnabled && turnsBeingSent.Contains(machineName)) return;

        TournamentPlayer player = user.TournamentCollection.UserPlayer;
        // Players without a Facebook id never upload. The same is true whenever the
        // "BetMultiplierUI" experiment equals 1.
        if (string.IsNullOrEmpty(player.FacebookId)) return;

        int multiplierEnabled = UserManager.Instance.GetExperiment("BetMultiplierUI");
        if (multiplierEnabled == 1) return;

        Tournament completedTournament = user.GetTournamentForMachine(machineName);
        if (completedTournament == null) return;

        // Marks the upload as in flight. The mark is removed when the recording is empty and after
        // either server outcome.
        turnsBeingSent.Add(machineName);        

        // Uses the same keys that ParseRecording reads back. Time is cut down to whole seconds and
        // scores are rounded up, so 12.7 s, 100.2 and 250.0 become 12, 101 and 250.
        List<Dictionary<string, object>> recordingData =
            completedTournament.UserRecording.Select(tournamentDataPoint => new Dictionary<string, object>()
            {
                {"time", (int) tournamentDataPoint.Time.TotalSeconds},
                {"start", (int) Math.Ceiling(tournamentDataPoint.StartScore)},
                {"end", (int) Math.Ceiling(tournamentDataPoint.EndScore)}
            }).ToList();
        if (recordingData.Count == 0)
        {
            turnsBeingSent.Remove(machineName);
            return;
        }
        string jsonRunData = Json.Serialize(recordingData);

        Dictionary<string, object> playerData = new Dictionary<string, object>
        { {"screenName", player.Name}, {"networkId_Facebook", player.FacebookId}, {"gameUserId", player.GameId} };
        requestManager.SendRequest("uploadScore", new Dictionary<string, object> 
        { 
            {"player", playerData},
            { "machineName", machineName },
            { "level", user.Level.LevelNum }, 
            { "finalScore", completedTournament.UserCurrentScore },
            { "finalSpend", completedTournament.UserTotalBet },
            { "finalSpins", completedTournament.UserSpinCount },
            { "runData", jsonRunData },
            { "vipPoints", VIPUserEx.GetVIPPoints(user) }, 
        },
        result =>
        {
            turnsBeingSent.Remove(machineName);
        }, e =>
        {
            turnsBeingSent.Remove(machineName);
        }, machineName);
    }

    #endregion
}
