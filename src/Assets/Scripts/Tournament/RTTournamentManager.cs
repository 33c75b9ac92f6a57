/*
 * Keeps one lazily created connection to the live tournament server. It re-raises the client's
 * callbacks as public events, queuing each one through UnityRunner. Connect first settles a player
 * name, using the Facebook first name or a name derived from the user id, then tries to connect to
 * IPAddress. A successful connect sends JoinAs with the user's id, name, payer status, Facebook
 * id, VIP tier and game version. A failed connect or a disconnect schedules another attempt after
 * CONNECTION_RETRY_SECONDS. IPAddress must be set before Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using RTTournaments;
using Timer = System.Timers.Timer;
using Spin = Engine.Spin;
using PlatformConstants = Engine.PlatformConstants;

/// <summary>
/// Manages the live tournament connection.
/// </summary>
public class RTTournamentManager {

    /// <summary>
    /// Backing field for Instance; it is created on first access and never reset here.
    /// </summary>
    private static RTTournamentManager _Instance;

    /// <summary>
    /// Raised with the connect result. On failure it is raised after the retry has already been
    /// scheduled.
    /// </summary>
    public event Action<bool> OnConnected;
    public event Action OnDisconnected;
    public event Action OnNewTournaments;
    public event Action<Tournament> OnTournamentStarted;
    public event Action<Tournament> OnTournamentUpdated;
    /// <summary>
    /// Carries the tournament, the player's position and the win amount reported by the client.
    /// </summary>
    public event Action<Tournament, int, long> OnTournamentEnded;
    public event Action<WeeklyLeaderboardData> OnWeeklyLeaderboardReceived;

    /// <summary>
    /// Server address used by TryConnection and CanConnect; if it is empty or null, both of them
    /// refuse.
    /// </summary>
    public string IPAddress {
        get;
        set;
    }

    private TournamentClient Client { 
        get; 
        set; 
    }

    /// <summary>
    /// Number of seconds DelayedReconnect waits before it calls TryConnection again.
    /// </summary>
    private const float CONNECTION_RETRY_SECONDS = 10;
    /// <summary>
    /// Set by Connect through GetOrGenerateUserName; TryConnection waits until it is non-null
    /// before connecting.
    /// </summary>
    public string PlayerName { get; private set;  }

    /// <summary>    
    /// Optional facebook id, needs to be a string due to possibility large numbers.
    /// </summary>
    public string FBId { get; private set; }

    /// <summary>
    /// Name list loaded once from the "GenericNames" text resource and kept for all later name
    /// generation.
    /// </summary>
    private static string[] GenericNames { get; set; }

    public static RTTournamentManager Instance {
        get {
            if (_Instance == null) {
                _Instance = new RTTournamentManager();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// Re-Send the RTTourament login. This should only be invoked if a VIPStatus change.
    /// </summary>
    public void Rejoin() {
        StatsManager.Instance.QuickEvent("rtTournamentRejoin");
        var user = UserManager.Instance.User;
        // Sends the same payload as the join in OnClientConnected, with the VIP tier recomputed
        // from the current user.
        Client.JoinAs(user.UserID, PlayerName, user.Stats.PayerStatusVerified, FBId, user.CalculateVIPTier(), PlatformConstants.GAME_VERSION);
    }


    private void OnClientWeeklyLeaderboardReceived(WeeklyLeaderboardData data) {
        // The subscriber check here runs inside the queued action, when that action executes.
        UnityRunner.Instance.QueueAction(() => {
            if (OnWeeklyLeaderboardReceived != null) {
                OnWeeklyLeaderboardReceived(data);
            }
        });
    }

    public void RequestWeeklyLeaderboard() {
        if (Client != null) {
            Client.RequestWeeklyLeaderboard();
        }
    }
    
    public void ClaimReward(string claimId) {
        if (Client != null)
            Client.Claim(claimId);
    }

    private void OnClientNewTournaments() {
        // Here the subscriber check happens when the client calls back, before the action is
        // queued.
        if (OnNewTournaments != null) {
            UnityRunner.Instance.QueueAction(() => OnNewTournaments());
        }
    }

    private void OnClientTournamentStarted(Tournament tournament) {
        if (OnTournamentStarted != null) {
            UnityRunner.Instance.QueueAction(() => OnTournamentStarted(tournament));
        }
    }

    private void OnClientTournamentUpdated(Tournament tournament) {
        if (OnTournamentUpdated != null) {
            UnityRunner.Instance.QueueAction(() => OnTournamentUpdated(tournament));
        }
    }

    private void OnClientTournamentEnded(Tournament tournament, int position, long winAmount) {
        if (OnTournamentEnded != null) {
            UnityRunner.Instance.QueueAction(() => OnTournamentEnded(tournament, position, winAmount));
        }
    }

    private RTTournamentManager() {
        // All client callbacks are wired once, in this constructor; the client lives as long as
        // the singleton does.
        Client = new TournamentClient();
        Client.OnConnected += OnClientConnected;
        Client.OnDisconnected += OnClientDisconnected;
        Client.OnNewTournaments += OnClientNewTournaments;
        Client.OnTournamentStarted += OnClientTournamentStarted;
        Client.OnTournamentUpdated += OnClientTournamentUpdated;
        Client.OnTournamentEnded += OnClientTournamentEnded;       
        Client.OnWeeklyLeaderboardPosition += OnClientWeeklyLeaderboardReceived;       
    }

    private void OnClientConnected(bool success) {
        UnityRunner.Instance.QueueAction(() => {
            if (success) {
                StatsManager.Instance.QuickEvent("rtTournamentConnect");                
                var user = UserManager.Instance.User;
                // The join is only sent after a successful connect, from inside the queued action.
                Client.JoinAs(
                    user.UserID, PlayerName, user.Stats.PayerStatusVerified, FBId, user.CalculateVIPTier(), PlatformConstants.GAME_VERSION);
            } else {
                // Try connection again.
                UnityRunner.Instance.StartCoroutine(DelayedReconnect());
            }

            if (OnConnected != null)
                OnConnected(success);
        });
    }

    private void OnClientDisconnected() {
        // Each disconnect schedules a new attempt through DelayedReconnect, which then goes
        // through TryConnection's checks.
        UnityRunner.Instance.QueueAction(() => {
            StatsManager.Instance.QuickEvent("rtTournamentDisconnect");

            // Reconnect after a little while.
            UnityRunner.Instance.StartCoroutine(DelayedReconnect());

            if (OnDisconnected != null)
                OnDisconnected();
        });
    }

    /// <summary>
    /// The early returns below start no DelayedReconnect, so they end the retry cycle. Only a
    /// missing PlayerName schedules another try.
    /// </summary>
    private void TryConnection() {
        if (Client == null)
            return;

        if (string.IsNullOrEmpty(IPAddress))
            return;

        if (Client.IsConnected)
            return;

        if (PlayerName != null) {   // Sanity check.
            StatsManager.Instance.QuickEvent("rtTournamentAttemptedConnection");
            Client.Connect(IPAddress, 43321);
        } else {
            // This happens when Connect's Facebook name lookup hasn't finished yet; the attempt is
            // repeated after the retry delay.
            UnityRunner.Instance.StartCoroutine(DelayedReconnect());
        }
    }

    private IEnumerator DelayedReconnect() {
        yield return new WaitForSeconds(CONNECTION_RETRY_SECONDS);
        TryConnection();
    }

    /// <summary>
    /// When not logged in, onSuccess runs before this method returns. When logged in, it runs later
    /// from the Facebook API callback. It falls back to a generated name if the request errors, the
    /// result dictionary is null or the first name is empty.
    /// </summary>
    private void GetOrGenerateUserName(Action<string> onSuccess) {
        if (FB.IsLoggedIn) {
            FB.API("me?fields=id,first_name", HttpMethod.GET, (result) => {
                if (string.IsNullOrEmpty(result.Error)){
                    var data = result.ResultDictionary;
                    if (data == null){
                        onSuccess(GenerateDeterministicName());
                        return;
                    }
                    // FBId is only set here, when the Facebook result has a dictionary; otherwise
                    // it stays null.
                    FBId = data["id"] as string;
                    var userName = data["first_name"] as string;
                    if (string.IsNullOrEmpty(userName)){
                        userName = GenerateDeterministicName();
                    }
                    onSuccess(userName);
                }else{                       
                    onSuccess(GenerateDeterministicName());
                }
            });
        } else {
            // We still need to create a "name" for tournaments.
            onSuccess(GenerateDeterministicName());
        }
    }

    /// <summary>
    /// The same UserID and the same name list give the same name, as long as Util.HashString
    /// returns the same bytes for that id.
    /// </summary>
    private static string GenerateDeterministicName() {
        if (GenericNames == null) {
            TextAsset textAsset = Resources.Load("GenericNames") as TextAsset;
            // Splits on commas only; the entries are not trimmed.
            GenericNames = textAsset.text.Split(new char[1] { ',' });
        }
        string userId = UserManager.Instance.User.UserID; //userId

        // Reads the first four bytes of the hash as an Int32. Negative values are flipped so that
        // the modulo results below index and format as non-negative numbers.
        int hashCode = BitConverter.ToInt32(Util.HashString(userId), 0);
        if (hashCode < 0)
            hashCode = -hashCode; //flip the sign

        // Chose a name and suffix -- pseudo deterministiclly.
        string suffix = (hashCode % 1000).ToString();
        // For example, hash 123456 with 50 names picks index 123456 % 50 = 6 and suffix 123456 %
        // 1000 = 456, giving GenericNames[6] + "456". The suffix is not zero-padded, so a hash
        // ending in 005 adds just "5".
        string name = (GenericNames[hashCode % GenericNames.Length] + suffix);
        return name;
    }

	/// <summary>
	/// Connects to the live tournament. Using ones name if set else
    /// it will attempt to pull their firstname from Facebook.
	/// </summary>
	public void Connect() {
        // The name is only resolved once; later calls keep the existing PlayerName.
        if (string.IsNullOrEmpty(PlayerName)) {
            GetOrGenerateUserName((name) => {
                PlayerName = name;
            });
        }
        // If the Facebook lookup is still pending when this action runs, PlayerName is null and
        // TryConnection retries after the delay.
        UnityRunner.Instance.QueueAction(() =>{
            TryConnection();
        });
	}

    /// <summary>
    /// Calling disconnect will stop connection attempts.
    /// </summary>
    public void Disconnect() {
        if (Client.IsConnected) {
            Client.Disconnect();            
        }
    }

    public Tournament[] GetAllTournaments() {
        return Client.GetAllTournaments();
    }

    public Tournament GetTournamentForBet(int betAmount) {
        return Client.GetTournamentForBet(betAmount);
    }
    
    /// <summary>
    /// Requests the tournament position for us to use (i.e. did we win a tournament).
    /// NOTE: This will trigger a OnTournamentEnded event.
    /// </summary>
    /// <param name='tournamentId'>
    /// Tournament identifier.
    /// </param>
    public void RequestPosition(string tournamentId) {
        Client.RequestPosition(tournamentId, true, true);
    }

    public bool IsConnected { 
        get { return Client.IsConnected; } 
    }

    /// <summary>
    /// Should be called after the user is loaded.
    /// </summary>
    /// <param name="userManager">Instance of user manager.</param>
	public bool CanShow(UserManager userManager) {
		// Requires an "RTTournaments" experiment value of at least 2; a value of 1 passes
		// CanConnect but fails here.
		return CanConnect (userManager) && userManager.GetExperiment ("RTTournaments") > 1;
	}

    public bool CanShowWeeklyLeaders(UserManager userManager) {
        // Any positive "WeeklyLeaders" experiment value is enough.
        return CanConnect(userManager) && userManager.GetExperiment("WeeklyLeaders") > 0;
    }

    public bool CanConnect(UserManager userManager) {
        var user = userManager.User;
        // Marks users who hold at least 5,000,000 credits but whose PayerStatus is false. For
        // example, a non-payer with 6,000,000 credits can't connect, while a payer with the same
        // balance can.
        bool payingUser = user.Credits >= 5000000 && !user.Stats.PayerStatus;
        // All three conditions must hold: a non-empty address, a positive "RTTournamentsMaster"
        // experiment value and the credit check above.
        return !string.IsNullOrEmpty(IPAddress) && userManager.GetExperiment("RTTournamentsMaster") > 0 && !payingUser;
    }

    /// <summary>
    /// Tries to post results from a spin. This method checks the connection state, etc.
    /// and ignores them if invalid.
    /// </summary>
    /// <param name="spin"></param>
    public void TryPostResults(Spin spin) {
        if (spin == null) return;
        // Casts the bet to int and the award to long to fit the other overload.
        TryPostResults((int)spin.BetAmount, (long)spin.GetCreditsAwarded());
    }

    /// <summary>
    /// Preferred to use the spin overload.
    /// </summary>
    /// <param name="betAmount">Bet amount.</param>
    /// <param name="creditsWon">Credits won.</param>
    public void TryPostResults(int betAmount, long creditsWon) {
        if (Client == null)
            return;
        // Results posted while disconnected are dropped, not queued.
        if (!Client.IsConnected)
            return;        

        // Also reports the user's current credit balance, cast to long.
        Client.UpdateRank(betAmount, creditsWon, (long)UserManager.Instance.User.Credits);
    }

}
