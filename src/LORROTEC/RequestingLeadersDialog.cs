/*
 * Shows a spinner while it connects to the tournament service and requests the weekly leaderboard.
 * Once the data arrives, it decides which leaderboard dialog to queue and closes itself. Init
 * subscribes to the connection and data events and connects if needed. Each handler unsubscribes
 * itself, so every event is handled at most once per Init. Closing early also unsubscribes both
 * handlers.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;

public class RequestingLeadersDialog : DialogView 
{
	public tk2dUIItem CloseButton;
	public tk2dSprite LoadingIcon;
	
	private float LoadingIconTurnDeltaTime = 0.0f;
	/// <summary>
	/// Starts at -1 so the first step shows rotation 0.
	/// </summary>
	private int LoadingIconTurnCount = -1;

	void Awake () {
		if (CloseButton != null) {
			CloseButton.OnClick += CloseButton_OnClick;
		}
	}
	
	void Update () {
		LoadingIconTurnDeltaTime += Time.deltaTime;
		// Every 0.1 s the icon turns another -30 degrees; 12 steps make a full turn.
		if (LoadingIconTurnDeltaTime >= 0.1f ) {
			LoadingIconTurnDeltaTime = 0.0f;
			LoadingIconTurnCount += 1;
			if (LoadingIconTurnCount >= 12) {
				LoadingIconTurnCount = 0;
			}
			LoadingIcon.transform.localRotation =  Quaternion.Euler (0f, 0f, -30*LoadingIconTurnCount);
		}
	}
	
	private void CloseButton_OnClick () {
		RTTournamentManager.Instance.OnConnected -= Connected;
		RTTournamentManager.Instance.OnWeeklyLeaderboardReceived -= DataReceived;
		Close();
	}
	
	public void Init() {
		RTTournamentManager.Instance.OnConnected += Connected;
		RTTournamentManager.Instance.OnWeeklyLeaderboardReceived += DataReceived;
		if (!RTTournamentManager.Instance.IsConnected) {
			RTTournamentManager.Instance.Connect();
		} else {
			// When already connected, the handler is called directly so the request goes out at
			// once.
			Connected(true);
		}
		
	}
	
	private void Connected(bool connected) {
		RTTournamentManager.Instance.OnConnected -= Connected;
		// If the connection fails, no request is made and the dialog stays open until closed.
		if (connected) {
			RTTournamentManager.Instance.RequestWeeklyLeaderboard();
		}
	}
	
	private void DataReceived(RTTournaments.WeeklyLeaderboardData data) {
		RTTournamentManager.Instance.OnWeeklyLeaderboardReceived -= DataReceived;
		
		UILogic ui = FindObjectOfType<UILogic>();
		// With no previous week's data, the current weekly leaders dialog is shown.
		if (data.Last != null) {
			bool jackpotUnclaimed = false;
			bool summaryUnclaimed = false;
			// A part counts as unclaimed when its stored claim date is missing or differs from
			// StopTime and at least one matching claim exists; with no claims, both flags stay
			// false.
			if (data.Last.Claims.Length > 0) {
				System.DateTime? jackpotClaimed = UserManager.Instance.User.GetDate("LeadersJackpotClaimed");
				if (!jackpotClaimed.HasValue || jackpotClaimed.Value != data.Last.StopTime) {
					foreach (RTTournaments.CreditClaim claim in data.Last.Claims) {
						if (claim.Id.Contains("jackpot")) {
							jackpotUnclaimed = true;
							break;
						}
					}
				}
				System.DateTime? summaryClaimed = UserManager.Instance.User.GetDate("LeadersSummaryClaimed");
				if (!summaryClaimed.HasValue || summaryClaimed.Value != data.Last.StopTime) {
					foreach (RTTournaments.CreditClaim claim in data.Last.Claims) {
						if (!claim.Id.Contains("jackpot")) {
							summaryUnclaimed = true;
							break;
						}
					}
				}
			}
			
			// If last week's stop time was already seen and nothing is unclaimed, the current
			// leaderboard is shown. Otherwise the stop time is stored and the jackpot dialog
			// (which leads to the summary) or the summary is queued. For a newly seen week with no
			// claims, the summary is shown with an OK button.
			if (UserManager.Instance.User.GetDate("PreviousWeeklyLeaders") != null) {
				if (UserManager.Instance.User.GetDate("PreviousWeeklyLeaders") != data.Last.StopTime || summaryUnclaimed || jackpotUnclaimed) {
					UserManager.Instance.User.SetDate("PreviousWeeklyLeaders", data.Last.StopTime);
					if (jackpotUnclaimed) {
						LeadersJackpotDialog dialog = ui.DialogManager.CreateDialog<LeadersJackpotDialog>("LeadersJackpotDialog");
						if (dialog != null) {
							dialog.Init(data);
							ui.DialogManager.Queue(dialog);
						}
					} else {
						LeadersSummaryDialog dialog = ui.DialogManager.CreateDialog<LeadersSummaryDialog>("LeadersSummaryDialog");
						if (dialog != null) {
							dialog.Init(data);
							ui.DialogManager.Queue(dialog);
						}
					}
				} else {
					WeeklyLeadersDialog dialog = ui.DialogManager.CreateDialog<WeeklyLeadersDialog>("LeadersDialog");
					if (dialog != null) {
						dialog.Init(data);
						ui.DialogManager.Queue(dialog);
					}
				}
			} else {
				UserManager.Instance.User.SetDate("PreviousWeeklyLeaders", data.Last.StopTime);
				if (jackpotUnclaimed) {
					LeadersJackpotDialog dialog = ui.DialogManager.CreateDialog<LeadersJackpotDialog>("LeadersJackpotDialog");
					if (dialog != null) {
						dialog.Init(data);
						ui.DialogManager.Queue(dialog);
					}
				} else {
					LeadersSummaryDialog dialog = ui.DialogManager.CreateDialog<LeadersSummaryDialog>("LeadersSummaryDialog");
					if (dialog != null) {
						dialog.Init(data);
						ui.DialogManager.Queue(dialog);
					}
				}
			}
		} else {
			WeeklyLeadersDialog dialog = ui.DialogManager.CreateDialog<WeeklyLeadersDialog>("LeadersDialog");
			if (dialog != null) {
				dialog.Init(data);
				ui.DialogManager.Queue(dialog);
			}
		}
		Close();
	}
}
