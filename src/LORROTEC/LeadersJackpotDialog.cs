/*
 * Shows the player's weekly leaderboard jackpot and pays it out when OK is clicked. Init fills the
 * card, prize and button from the previous week's data. The click handler claims each jackpot
 * claim, grants the total as credits and records the week's stop time. It then queues the summary
 * dialog and closes.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;

public class LeadersJackpotDialog : DialogView 
{
	public tk2dUIItem OKButton;
	public LeadersPlayerCard Rank1;
	public tk2dTextMesh Prize;
	public tk2dSprite DefaultIcon;
	public AudioClip dialogaudio;
	
	private RTTournaments.WeeklyLeaderboardData LeadersData;
	
	void Awake () {
		if (OKButton != null) {
			OKButton.OnClick += OkButton_OnClick;
		}
	}
	
	public void Init (RTTournaments.WeeklyLeaderboardData data) {
		LeadersData = data;
		
		if (Rank1 != null) {
			// Rank 0 is passed so the card shows "1", along with VIP tier 0 and the player's
			// score.
			Rank1.SetInfo(new TournamentPlayer() { FacebookId = RTTournamentManager.Instance.FBId,  Name = RTTournamentManager.Instance.PlayerName }, 0, 0, LeadersData.Last.PlayerScore);
			// With a Facebook id present, the default icon is hidden so the profile picture shows.
			if (!string.IsNullOrEmpty(RTTournamentManager.Instance.FBId) && DefaultIcon != null && DefaultIcon.gameObject != null) {
				DefaultIcon.gameObject.SetActive(false);
			}
		}
		
		if (Prize != null) {
			// The "n0" format shows the prize with group separators and no decimals.
			Prize.text = string.Format("{0:n0}", LeadersData.Last.JackpotPrize);
		}
		
		// OKButton is used without a null check here, although Awake checks it.
		GenericButton button = OKButton.GetComponent<GenericButton>();
		if (button != null) {
			button.ButtonText = "COLLECT";
		}
	
		SlotsAudioManager.Instance.Play(dialogaudio, 1f);
		
		StatsManager.Instance.LogEvent( "weeklyleaderDialogView", new Dictionary<string, object>() {{ "source", "LeadersJackpotDialog" }});
	}
	
	private void OkButton_OnClick () {
		long jackpot = 0;
		// ClaimReward is called for every claim whose id contains "jackpot", whatever the size
		// check below decides.
		foreach (RTTournaments.CreditClaim claim in LeadersData.Last.Claims) {
			if (claim.Id.Contains("jackpot")) {
				RTTournamentManager.Instance.ClaimReward(claim.Id);
				jackpot += claim.Amount;	
			}
		}
		// A total above 100,000,000 is only logged; no credits are granted and the claim date is
		// not stored.
		if (jackpot > 100000000) {
			StatsManager.Instance.LogEvent("weeklyleaderPrizeTooLarge", new Dictionary<string, object>() { { "source", "jackpot" }, { "amount", jackpot } } );					
		} else {
			Resource resource = new Resource() {
				Name = "Credits",
				Count = jackpot
			};
			
			UserManager.Instance.User.UpdateResource( resource );
			UserManager.Instance.Save( true );
			// The stored stop time marks this week's jackpot as claimed when the leaderboard
			// request dialog next checks it.
			UserManager.Instance.User.SetDate("LeadersJackpotClaimed", LeadersData.Last.StopTime);
			StatsManager.Instance.LogEvent("weeklyleaderPrizeCollect", new Dictionary<string, object>() { { "source", "jackpot" }, { "amount", jackpot } } );
			StatsManager.Instance.LogEvent("economyCreditInflow", new Dictionary<string, object>() { { "source", "LeadersJackpotDialog" } }, false, 0, true, jackpot);
		}

		UILogic ui = FindObjectOfType(typeof(UILogic)) as UILogic;
		if (ui != null) {
			// After the jackpot, the summary dialog for the same data is queued.
			LeadersSummaryDialog dialog = ui.DialogManager.CreateDialog<LeadersSummaryDialog>("LeadersSummaryDialog");
			dialog.Init(LeadersData);
			ui.DialogManager.Queue(dialog);
		}
		Close();
	}
}
