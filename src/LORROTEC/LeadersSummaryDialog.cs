/*
 * Shows the previous week's leaderboard: top ranks with their prizes, the player's rank and score,
 * and any non-jackpot winnings. Init fills the view and totals those winnings into the Winnings
 * field. The OK handler then claims and grants that amount, records the week's stop time, queues
 * the weekly leaders dialog and closes.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;


public class LeadersSummaryDialog : DialogView 
{
	public tk2dUIItem OKButton;
	public LeadersPlayerCard[] TopRanks;
	public tk2dTextMesh PlayerRank;
	public tk2dTextMesh PlayerScore;
	public tk2dTextMesh Prize;
	public tk2dTextMesh[] TopPrizes;
	public tk2dSpriteCollectionData FakeCardCollectionData;
	public AudioClip dialogaudio;
	
	private RTTournaments.WeeklyLeaderboardData LeadersData;
	
	long Winnings;
	
	
	void Awake () {
		if (OKButton != null) {
			OKButton.OnClick += OkButton_OnClick;
		}
	}
	
	public void Init (RTTournaments.WeeklyLeaderboardData data) {
		LeadersData = data;

		RTTournaments.TournamentEntrant[] leaders = LeadersData.Last.Leaders;
		// Cards beyond the number of leaders are hidden; TopPrizes must be at least as long as the
		// number of shown cards.
		for (int i = 0; i < TopRanks.Length; i++) {
			if (i < leaders.Length) {
				TournamentPlayer player = new TournamentPlayer() { FacebookId = leaders[i].FBId, Name = leaders[i].Name };
				if (TopRanks[i] != null && TopRanks[i].gameObject != null) {
					TopRanks[i].gameObject.SetActive(true);
					// PlayerRank is zero-based, so the card at index i belongs to the player when
					// they are equal.
					if (LeadersData.Last.PlayerRank == i) {
						if (string.IsNullOrEmpty(RTTournamentManager.Instance.FBId)) {
							player.Name = "You";
						}
					} else if (FakeCardCollectionData != null) {
						// Cards of other players fall back to the fake icon collection, with the
						// card's current profile collection as their default.
						TopRanks[i].DefaultIconCollection = TopRanks[i].ProfilePic.Collection;
						TopRanks[i].FallbackFakePlayerIconCollection = FakeCardCollectionData;
					}
					TopRanks[i].SetInfo(player, i, leaders[i].VIPLevel, leaders[i].Score);
				}
							
				if (TopPrizes[i] != null) {
					// Each position payout is converted to Int32 before formatting.
					TopPrizes[i].text = string.Format("{0:n0}",System.Convert.ToInt32(LeadersData.Last.PositionPayouts[i]));
				}
			} else if (TopRanks[i] != null && TopRanks[i].gameObject != null) {
				TopRanks[i].gameObject.SetActive(false);
			}
		}
		
		if (PlayerRank != null) {
			// A negative rank means the player is unranked; otherwise it is shown one-based.
			if (LeadersData.Last.PlayerRank < 0) {
				PlayerRank.text = "Unranked";
			} else {
				PlayerRank.text = string.Format("{0:n0}", LeadersData.Last.PlayerRank + 1);
			}
		}
		
		if (PlayerScore != null) {
			PlayerScore.text = string.Format("{0:n0}",LeadersData.Last.PlayerScore);
		}
		
		
		// Winnings is not reset here, so Init is expected once per dialog. Jackpot claims are
		// skipped because LeadersJackpotDialog pays them.
		foreach (RTTournaments.CreditClaim claim in LeadersData.Last.Claims) {
			if (claim.Id.Contains("jackpot")) { continue; }
			Winnings += claim.Amount;
		}
		
		GenericButton button = OKButton.GetComponent<GenericButton>();
		tk2dTextMesh text = null;
		if (button != null) {
			text = button.Content.GetComponent<tk2dTextMesh>();
		}
		
		if (text != null) {
			if (Winnings > 0L) {
				// An amount above 100,000,000 is logged and Winnings is set to 0, so the OK click
				// grants nothing. This happens only when the button's text mesh was found.
				if (Winnings > 100000000) {
					StatsManager.Instance.LogEvent("weeklyleaderPrizeTooLarge", new Dictionary<string, object>() { { "source", "main" }, { "amount", Winnings } } );
					Winnings = 0L;
					text.text = "OK";
				} else {
					text.text = "COLLECT";
					if (Prize != null ) {
						Prize.gameObject.SetActive(true);
						Prize.text = string.Format("{0:n0}",Winnings);
					}
				}
			} else {
				text.text = "OK";
				if (Prize != null && Prize.gameObject != null) {
					Prize.gameObject.SetActive(false);
				}
			}
		}

		SlotsAudioManager.Instance.Play(dialogaudio, 1f); //play the dialog opening sound;

		StatsManager.Instance.LogEvent( "weeklyleaderDialogView", new Dictionary<string, object>() {{ "source", "LeadersSummaryDialog" }});
		StatsManager.Instance.LogEvent( "weeklyleaderRank", new Dictionary<string, object>() {{ "rank", LeadersData.Last.PlayerRank }});
	}
	
	private void OkButton_OnClick () {
		// Nothing is claimed or granted when Winnings is 0.
		if (Winnings > 0L) {
			foreach (RTTournaments.CreditClaim claim in LeadersData.Last.Claims) {
				if (claim.Id.Contains("jackpot")) { continue; }
				RTTournamentManager.Instance.ClaimReward(claim.Id);
			}
			
			Resource resource = new Resource() {
				Name = "Credits",
				Count = Winnings
			};
			
			UserManager.Instance.User.UpdateResource( resource );
			UserManager.Instance.Save( true );
			SlotsAudioManager.Instance.Play( Resources.Load( "Audio/CreditsRollUp") as AudioClip);
			SlotsAudioManager.Instance.Play( Resources.Load( "Audio/PayoutSound") as AudioClip);
			// Storing the stop time marks this week's summary as claimed for the next leaderboard
			// check.
			UserManager.Instance.User.SetDate("LeadersSummaryClaimed", LeadersData.Last.StopTime);
			
			StatsManager.Instance.LogEvent("weeklyleaderPrizeCollect", new Dictionary<string, object>() { { "source", "main" }, { "amount", Winnings } } );
			StatsManager.Instance.LogEvent("economyCreditInflow", new Dictionary<string, object>() { { "source", "LeadersSummaryDialog" } }, false, 0, true, Winnings);
		}

		UILogic ui = FindObjectOfType(typeof(UILogic)) as UILogic;
		if (ui != null) {
			// The current weekly leaders dialog follows the summary.
			WeeklyLeadersDialog dialog = ui.DialogManager.CreateDialog<WeeklyLeadersDialog>("LeadersDialog");
			if (dialog != null) {
				dialog.Init(LeadersData);
				ui.DialogManager.Queue(dialog);
			}
		}
		Close();
	}
}
