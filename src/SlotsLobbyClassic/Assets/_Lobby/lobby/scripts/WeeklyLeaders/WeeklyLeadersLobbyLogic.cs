/*
 * Drives the lobby's weekly leaders button: the button starts hidden and is shown only once the
 * tournament manager delivers leaderboard data that has a current tournament. Start subscribes to
 * the manager only when the "RTTournamentsMaster" experiment is above zero and the manager allows
 * the feature, then connects or, if already connected, requests the leaderboard right away. A new
 * tournament also triggers a fresh leaderboard request. RTDataReceived fills in the rank and
 * countdown, Update ticks the countdown, and OnDestroy removes the subscriptions under the same
 * condition Start used.
 */
using UnityEngine;
using System.Collections.Generic;
using RTTournaments;

public class WeeklyLeadersLobbyLogic : MonoBehaviour {
	public tk2dUIItem WeeklyLeadersButton;
	public tk2dTextMesh WeeklyLeadersRank;
	public CountdownTimer WeeklyLeadersTimer;
	
	// Use this for initialization
	void Start () {
		if(WeeklyLeadersButton != null && WeeklyLeadersButton.gameObject != null) {
			//hidden / disabled until confirmation of db availability
			WeeklyLeadersButton.gameObject.SetActive(false);
			
			if(UserManager.Instance.GetExperiment("RTTournamentsMaster") > 0 && RTTournamentManager.Instance.CanShowWeeklyLeaders(UserManager.Instance)) {
				WeeklyLeadersButton.OnClick += OnWeeklyLeadersButtonClick;
				RTTournamentManager.Instance.OnNewTournaments += RTTournamentManager.Instance.RequestWeeklyLeaderboard;
				RTTournamentManager.Instance.OnWeeklyLeaderboardReceived += RTDataReceived;
				if(!RTTournamentManager.Instance.IsConnected) {
					RTTournamentManager.Instance.Connect();
				} else {
					RTTournamentManager.Instance.RequestWeeklyLeaderboard();
				}
				StatsManager.Instance.LogEvent("weeklyleaderRequest", new Dictionary<string, object>(){{"source", "lobby"}});
			}
		}
	}

	void RTDataReceived(WeeklyLeaderboardData data) {
		//only have rank for tournaments right now, don't display if none
		if(data.Current != null) {
			if(WeeklyLeadersButton != null && WeeklyLeadersButton.gameObject != null) {
				WeeklyLeadersButton.gameObject.SetActive(true);
				
				if(WeeklyLeadersRank != null) {
					// PlayerRank is zero-based, with -1 meaning the player has no rank, so the
					// shown value is one higher with group separators: a PlayerRank of 1233 shows
					// as "1,234".
					if(data.Current.PlayerRank == -1) {
						//don't break layout by having display when player has not played
						WeeklyLeadersRank.text = "---";
					} else {
						WeeklyLeadersRank.text = string.Format("{0:n0}", (data.Current.PlayerRank + 1));
					}
				}
				if(WeeklyLeadersTimer != null) {
					// Once the tournament has started, the timer counts down to its stop time;
					// before that only a placeholder is shown.
					if(data.Current.StartTime < System.DateTime.UtcNow) {
						WeeklyLeadersTimer.SetEnd(data.Current.StopTime);
					} else {
						WeeklyLeadersTimer.Text.text = "---"; //display during tournament free period
					}
				}
			}
		}
	}
	
	private void OnDestroy() {
		if(WeeklyLeadersButton != null && WeeklyLeadersButton.gameObject != null && UserManager.Instance.GetExperiment("RTTournamentsMaster") > 0 && RTTournamentManager.Instance.CanShowWeeklyLeaders(UserManager.Instance)) {
			// Removing the same method group works because delegate equality compares target and
			// method; the condition mirrors Start's so the same pair of handlers is removed.
			RTTournamentManager.Instance.OnNewTournaments -= RTTournamentManager.Instance.RequestWeeklyLeaderboard;
			RTTournamentManager.Instance.OnWeeklyLeaderboardReceived -= RTDataReceived;
		}
	}
	
	void Update() {
		// Ticks the countdown every frame, but only while the timer object is active.
		if(WeeklyLeadersTimer != null && WeeklyLeadersTimer.gameObject != null && WeeklyLeadersTimer.gameObject.activeSelf) {
			WeeklyLeadersTimer.UpdateTimer();
		}
	}
	
	void OnWeeklyLeadersButtonClick() {
		UILogic UI = FindObjectOfType(typeof(UILogic)) as UILogic;
		var dialog = UI.DialogManager.CreateDialog<RequestingLeadersDialog>("RequestingLeadersDialog");
		if(dialog != null) {
			dialog.Init();
			UI.DialogManager.Queue(dialog);
			
			StatsManager.Instance.LogEvent("weeklyleaderRequest", new Dictionary<string, object>(){{"source", "button"}});
		}
	}
}
