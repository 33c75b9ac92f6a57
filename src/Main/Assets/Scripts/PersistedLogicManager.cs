/*
 * Keeps a single persistent object alive across scenes that owns the Parse request manager and the
 * tournament manager. At start it hooks push notifications, collects pending incentive and push
 * rewards, and settles tournaments that ended. Every physics step it can show jackpot-win toasters
 * for the machine set by SetMachineFilter. When the TournamentsV2 experiment is off and the
 * tournament manager is ready, it also completes expired tournaments locally. Pausing and resuming
 * the app end and start stats sessions, and resuming checks incentives again.
 */
using UnityEngine;
using Engine;
using Assets.SlotMachineLogic;
using System.Collections.Generic;
using System.Linq;

public class PersistedLogicManager : MonoBehaviour {
	
 	public static PersistedLogicManager Instance { get; private set; }
	public ParseRequestManager RequestManager { get; private set; }
	public TournamentManger TournamentManger { get; private set; }
 
  	public Texture2D profilePicYou;
	public Texture2D profilePicLoading;

  	/// <summary>
  	/// True only after SetMachineFilter has been given a non-empty name.
  	/// </summary>
  	public bool IsInMachine { get { return !string.IsNullOrEmpty(Filter); } }

 	/// <summary>
 	/// Instance is overwritten by each new Awake, so the most recently woken copy is the one the
 	/// static property returns.
 	/// </summary>
 	void Awake() {
	    DontDestroyOnLoad(gameObject);
	    Instance = this;
      	RequestManager = gameObject.AddComponent<ParseRequestManager>();
	    TournamentManger = new TournamentManger();
	}
	
	void Start() {
		PushHandler.Instance.OnPushDataReceived += OnPushDataReceived;

		CheckIncentives();
		CheckForCompletedTournamentsWhereRewardsWereNotAccepted();
	}

	private void TournamentRecordingExperiment() {
		//get user object
		User user = UserManager.Instance.User;

		//get our experiment
		int TournamentExperimentID = UserManager.Instance.GetExperiment("TournamentsV2");
		int TournamentRecordingExperimentID = UserManager.Instance.GetExperiment("TournamentRecordingEnabled");
		// Only an experiment value of exactly 1 turns a flag on; any other value leaves it off.
		bool TournamentsV2Enabled = (TournamentExperimentID == 1 ? true : false);
		bool TournamentRecordingEnabled = (TournamentRecordingExperimentID == 1 ? true : false);

		// Tournaments are completed here only when V2 is off and recording is on; any other
		// combination returns without changes.
		if (!TournamentsV2Enabled) { 	
			//server completing tourneys will be our control experiment
			if (!TournamentRecordingEnabled) {
				return;
			} 
			//begin recording for completed tournaments
			var tourneys = user.TournamentCollection.Tournaments.Keys.ToList();
			foreach ( string machineName in tourneys)
			{
				if (!user.HasTournamantExpired(machineName)) continue;
				TournamentManger.CompleteTournament(machineName, 0);
			} 
		}
	}

	public void StartJackpotResetLogic() {
		// Jackpot toasters are enabled only when at least one progressive jackpot is configured.
		if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0) {
			RunJackpotResetLogic = true;
		}
	}

	public void SuspendJackpotResetLogic() {
		RunJackpotResetLogic = false;
	}

	private bool RunJackpotResetLogic;
	private string Filter;

	void FixedUpdate() {
		User user = UserManager.Instance.User;
		
		// Toasters appear only for entries of the current machine that have a nonzero value; a
		// name outside the three cases leaves the display name empty.
		if (RunJackpotResetLogic) {
			List<User.ResetEntry> jackpots = user.InitJackpotCounters();
			if (!string.IsNullOrEmpty(Filter)) {
				foreach (User.ResetEntry jackpotData in jackpots) {
					if (jackpotData.MachineName != Filter) {continue;};
					if (jackpotData.JackpotValue == 0.0) continue;
					string jackpotName = string.Empty;
					switch (jackpotData.JackpotName) {
					case "MiniJackpot":
						jackpotName = "Mini Jackpot";
						break;
					case "MajorJackpot":
						jackpotName = "Major Jackpot";
						break;
					case "GrandJackpot":
						jackpotName = "Grand Jackpot";
						break;
					}
					// The n0 format adds group separators with no decimals, so a value of 1234567
					// shows as 1,234,567 in an English culture.
					UI.ShowProgressiveToaster(new ToasterConfig {Title = NameGenerator.GenerateName() + " just won the " + jackpotName + ": " + string.Format("{0:n0}", jackpotData.JackpotValue) + "!"});
				}
			}
		}
		
		//tournament experiment logic
		int TournamentExperimentID = UserManager.Instance.GetExperiment("TournamentsV2");
		
		bool TournamentsV2Enabled = (TournamentExperimentID == 1 ? true : false);
		// The recording check runs only when V2 is off and the tournament manager reports Ready,
		// and it reads both experiment flags again.
		if (TournamentsV2Enabled) {
			return;
		}
		
		//wait until we're properly initialized
		if (!this.TournamentManger.Ready) {
			return;
		}
		
		TournamentRecordingExperiment();
	}

	public UILogic UI;

	/// <summary>
	/// UpdateTournaments returns the names of tournaments that have ended. When RTTournamentManager
	/// can show, none are handled and the method returns early.
	/// </summary>
	private void CheckForCompletedTournamentsWhereRewardsWereNotAccepted() {
		User user = UserManager.Instance.User;
		List<string> endedTournaments = user.UpdateTournaments();
		
		//only inform players of unclaimed rewards if no new tournaments are available
		if (RTTournamentManager.Instance.CanShow(UserManager.Instance)) {
			return;
		}
		
		foreach (var endedTournament in endedTournaments) {
			if (endedTournament == Filter) continue; // Don't show for this game
			Tournament tournament = user.GetTournamentForMachine(endedTournament);
			
			// Don't show rewards for tounaments that the user hasn't played in
			if (tournament == null || !tournament.HasWonOneSpin)
				continue;
			
			//Safe guard. We can disable tournaments for a player 
			//if something goes wrong. In this case, don't show results dialog.
			if (!UserManager.Instance.User.TournamentsDisabled) {
				int place = user.GetPlaceInTournament(endedTournament);
				double reward = user.GrantTournamentReward(endedTournament);
				// The reward is always granted, but the results dialog is queued only when the
				// place value is below 3.
				if (place < 3) {
					UILogic ui = FindObjectOfType(typeof(UILogic)) as UILogic;
					TournamentResultsDialog dialog = ui.DialogManager.CreateDialog<TournamentResultsDialog>("TournamentResults");
					dialog.Init(place, reward);
					ui.DialogManager.Queue(dialog);
				}
			}

			// Completion happens whether or not tournaments are disabled for the user.
			TournamentManger.CompleteTournament(endedTournament, 0);
		}
	}

	public void SetMachineFilter(string filter) {
		Filter = filter;
	}
	
	void OnDestroy() {
		PushHandler.Instance.OnPushDataReceived -= OnPushDataReceived;
	}

	public void OnPushDataReceived() {
		CheckPushData();
	}

	void OnApplicationPause(bool pauseStatus)
	{
      // A false pauseStatus means the app is resuming: stats, app links, notification id and
      // network config are refreshed before incentives are checked again.
      if (!pauseStatus)
      {
        IncentiveManager.Instance.CheckAppLink();
        StatsManager.Instance.SessionStart();
		Debug.Log("NOTIF ID: "+ELANManager.GetNotifID());
        ELANManager.ClearNotifID();
        //Check open request on re-open
        Talvirio.RocketNetwork.Refresh();
        Talvirio.NetworkConfig.ReloadConfig();
        CheckIncentives();
      }
      else
      {
         StatsManager.Instance.SessionEnd();
      }
      Singular.Instance.OnApplicationPause(pauseStatus);
	}

	void OnApplicationQuit()
	{
	    // Clears the saved lobby position on quit, so the next launch does not restore it.
	    UserManager.Instance.User.LastLobbyPosition = 0;
	    UserManager.Instance.User.LobbyPositionSaved = false;
        StatsManager.Instance.SessionEnd();
	}

	public void CheckIncentives() {
		IncentiveManager.Instance.CheckCleanIncentives();
		// Check incentive rewards for buttons that have been pressed
		// but were without adequate internet connectivity and thus did not receive rewards.
		List<Incentive> rewards = IncentiveManager.Instance.CollectRewards();
		IncentiveManager.Instance.RefreshIncentives();
		bool gotMoney = false;

		foreach (Incentive incentive in rewards) {
			// The nested loops stop at the first resource named Credits found in any collected
			// reward.
			if (incentive.Reward != null && incentive.Reward.Count > 0) {					
				foreach(Engine.Resource res in incentive.Reward){
					if (res.Name == "Credits"){
						gotMoney = true;
						break;
					}   
				}
				if(gotMoney) break;
			}
		}

		if(gotMoney){
			StatsManager.Instance.QuickEvent("Incentives_ReceivedCredits");
		}
		// Because || short-circuits, pending push data is checked here only when no incentive
		// credits were found. Passing false leaves the sounds and the save to this method.
		gotMoney = gotMoney || CheckPushData(false);

		if(gotMoney){
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
		}
		// Saves once at the end, after both incentives and push rewards are applied.
		UserManager.Instance.Save(true);
	}

	protected bool CheckPushData(bool handleRewardResults = true) {
		bool gotMoney = false;
		// Each eligible push with a reward updates the user's resource, sets the CollectedPush
		// flag for its ID and logs an event. Only Credits rewards add to the heartbeat inflow and
		// count as money.
		foreach (PushData pushData in PushHandler.Instance.PendingPushData) {
			if (pushData.IsUserEligible(UserManager.Instance.User)) {
				if(pushData.Reward != null){
					UserManager.Instance.User.UpdateResource(pushData.Reward);
					UserManager.Instance.User.SetFlag("CollectedPush_" + pushData.ID);
					Debug.Log(string.Format("Collected {0} {1} from push data: {2}!",
					                        pushData.Reward.Count, pushData.Reward.Name, pushData.ID));
					StatsManager.Instance.LogEvent("pushRewardCollected", new Dictionary<string, object>() {
						{"pushID", pushData.ID},
						{"token", PushHandler.Instance.DeviceToken},
            {"variant", UserManager.Instance.GetExperiment("PushNotifs")}
					});
					if(pushData.Reward.Name == "Credits"){
						StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "PushNotif", pushData.Reward.Count);
						gotMoney = true;
					}
				}
			}
		}
		// When false, the caller must play the sounds and save the user itself.
		if (handleRewardResults) {
			if(gotMoney){
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
			}
			UserManager.Instance.Save(true);
		}

		return gotMoney;
	}

}
