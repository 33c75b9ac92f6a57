/*
 * Shows the daily challenge set: every repeatable challenge with its own progress bar, a bar for
 * how many are done, the daily prize and a countdown. Init must run before Open, because Open
 * calls StartProcess, which fills the view and may grant the daily prize at once. Challenge i is
 * drawn into element i of each parallel GUI list, so those lists need at least as many entries as
 * there are repeatable challenges. Close stops the timer and removes the button handlers Awake
 * added.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;

public class TimedChallengeDialogDaily : DialogView {

	public tk2dTextMesh PrizeText;
	/// <summary>
	/// ChallengesGUI, CheckMarks, InfoBtns, ProgressBars, RewardValueTexts, BarValueTexts and
	/// Dimmers are indexed in parallel by the challenge's position in VisibleChallenges.
	/// </summary>
	public List<GameObject> ChallengesGUI;
	public List<GameObject> CheckMarks;
	public List<tk2dUIItem> InfoBtns; 
	public List<tk2dSlicedSprite> ProgressBars;
	public List<tk2dTextMesh> RewardValueTexts;
	public List<tk2dTextMesh> BarValueTexts;
	public List<GameObject> Dimmers;
	public tk2dTextMesh TimeLeftText;
	public GameObject ClockHand;
	public GameObject CoinEffects;
	public tk2dUIItem CloseButton;

	//Total Progress Bar
	public tk2dSlicedSprite BarSprite;
	public tk2dSlicedSprite DailyTotalBar;
	public tk2dTextMesh DailyTotalBarValue;

	public AudioClip DailyChallengeWinAudio;

	private Vector2 BarWidthDimensions;
	private List<tk2dTextMesh> ChallengeText;
	/// <summary>
	/// The first active challenge that is not completed. Its remaining time drives TimeLeftText.
	/// </summary>
	private Challenge FirstActiveChallenge;
	private UILogic UI;
	private string Source;
	private List<Challenge> VisibleChallenges;

	public event Action OnClose;

	// Use this for initialization
	void Awake() {
		if(CloseButton != null)
			CloseButton.OnClick += CloseButton_OnClick;
		for(int i = 0; i < InfoBtns.Count; i++) {
			// All info buttons share one handler, which finds its challenge from the button's
			// position in InfoBtns.
			InfoBtns[i].OnClickUIItem += OInfoButton_OnClick;
		}
	}

	public void Init(string source, UILogic ui) {
		UI = ui;
		Source = source;
	}

	void StartProcess() {
		User user = UserManager.Instance.User;

		var challenges = ChallengeManager.Instance.GetChallenges();
		VisibleChallenges = challenges.Where(ch => ch.Repeatable).ToList();

		foreach(var challenge in ChallengeManager.Instance.ActiveChallenges) {
			var userData = ChallengeManager.Instance.FetchOrCreateUserData(user, challenge);
			if(!userData.Completed) {
				// Stops at the first incomplete challenge. If every challenge is complete, the
				// field keeps its earlier value.
				FirstActiveChallenge = challenge;
				break;
			}
		}

		int countCompleted = 0;

		// BarSprite's width is the full-bar template for every challenge bar. This local hides the
		// field of the same name.
		Vector2 BarWidthDimensions = BarSprite.dimensions;
		for(int i = 0; i < VisibleChallenges.Count; i++) {
			var ChallengeText = ChallengesGUI[i].GetComponentInChildren<tk2dTextMesh>();
			double goal = ChallengeManager.Instance.CalculateGoal(user, VisibleChallenges[i]);
			// The title is a format string whose {0} receives the computed goal.
			ChallengeText.text = string.Format(VisibleChallenges[i].Title, goal);

			bool isCompleted = ChallengeManager.Instance.IsCompleted(VisibleChallenges[i]);
			CheckMarks[i].SetActive(isCompleted);
			if(Dimmers[i] != null)
				Dimmers[i].SetActive(isCompleted);

			if(isCompleted) {
				countCompleted++;
			}

			user.SetFlag("ChallengeDialogSeen_" + VisibleChallenges[i].Key);
			RewardValueTexts[i].text = Util.GetResourceDisplayString(ChallengeManager.Instance.CalculateReward(user, VisibleChallenges[i])) + "!";
			double challengeProgress = ChallengeManager.Instance.GetProgress(user, VisibleChallenges[i]);

			// The fraction is clamped to the range 0 to 1. For example, progress 50 of goal 200
			// gives 0.25, so the bar takes a quarter of the template width.
			float challengeBarValue = (float)challengeProgress / (float)goal;

			if(challengeBarValue > 1)
				challengeBarValue = 1;
			else if(challengeBarValue <= 0)
				challengeBarValue = 0;

			ProgressBars[i].dimensions = new Vector2(BarWidthDimensions.x * challengeBarValue, BarWidthDimensions.y);
			BarValueTexts[i].text = string.Format("{0:n0} / {1:n0}", Math.Round(challengeProgress), goal);
			BarValueTexts[i].Commit();
		}

		//Update total bar information
		if(DailyTotalBar != null && DailyTotalBarValue != null) {
			Vector2 BarWidthDimensionsLocalVar = DailyTotalBar.dimensions;
			// For example, 2 of 3 required completions gives a bar at about 0.667 of its width and
			// the text "2/3".
			float dailyTotalBarValue = (float)countCompleted / (float)GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;

			if(dailyTotalBarValue > 1)
				dailyTotalBarValue = 1;
			else if(dailyTotalBarValue <= 0)
				dailyTotalBarValue = 0;

			DailyTotalBarValue.text = countCompleted + "/" + GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;
			DailyTotalBar.dimensions = new Vector2(BarWidthDimensionsLocalVar.x * dailyTotalBarValue, BarWidthDimensionsLocalVar.y);
		}
		else {
			throw new Exception("DailyTotalBar or DailyTotalBarValue is not linked in TimedChallengeDialogDaily prefab");
		}

		if(PrizeText != null) {
			PrizeText.text = GameConfig.Instance.ManagedGameConfig.DailyChallengePrize + " Credits!";
		}
		else {
			throw new Exception("PrizeText text mesh is not linked in the TimedChallengeDialogDaily prefab");
		}
		HOTween.To(ClockHand.transform, 2, new TweenParms().Prop("rotation", new Vector3(0, 0, -360), true).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));

		StatsManager.Instance.LogEvent("dailyChallengeDialogView", new Dictionary<string, object>() { { "source", Source } });

		// Started by name so that the string form of StopCoroutine in Close can stop it.
		StartCoroutine("UpdateTimers");

		// Only checks for the prize while the daily set is not already marked done, so the prize
		// is not granted on every open.
		if(!ChallengeManager.Instance.IsDailyChallengesCompleted(user)) {
			CheckComplete(user);
		}
	}

	/// <summary>
	/// Recounts completed challenges and grants the daily prize once the required number is reached
	/// and the configured prize is positive.
	/// </summary>
	void CheckComplete(User user) {
		int countCompleted = 0;
		for(int i = 0; i < VisibleChallenges.Count; i++) {
			var isCompleted = ChallengeManager.Instance.IsCompleted(VisibleChallenges[i]);
			if(isCompleted) {
				countCompleted++;
			}
		}

		if(GameConfig.Instance.ManagedGameConfig.DailyChallengePrize > 0 && countCompleted >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum) {
			//sfx
			if(DailyChallengeWinAudio != null) {
				SlotsAudioManager.Instance.Play(DailyChallengeWinAudio);
			}

			if(CoinEffects != null) {
				CoinEffects.SetActive(true);
			}

			//Reward
			Resource reward = new Resource() { Name = "Credits", Count = GameConfig.Instance.ManagedGameConfig.DailyChallengePrize };

			// Marks the day as completed before adding the credits, so the next StartProcess skips
			// CheckComplete.
			ChallengeManager.Instance.SetDailyChallengesCompleted(user);
			user.UpdateResource(reward);
			// Save(true) persists the granted credits immediately.
			UserManager.Instance.Save(true);

			var ui = FindObjectOfType<UILogic>();
			if(ui != null) {
				ui.CompleteDialogBlock();

				if(ui.CurrentSlotMachineUI != null) {
					// Pushes the new credit balance to the slot UI.
					ui.CurrentSlotMachineUI.UpdateCredits(user.Credits);
				}
			}

			if(reward != null && reward.Name == "Credits" && SlotsAudioManager.Instance != null)
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);

			StatsManager.Instance.LogEvent("dailyChallengePrizeCollect", new Dictionary<string, object>() { { "Completed", countCompleted }, { "Amount", GameConfig.Instance.ManagedGameConfig.DailyChallengePrize } });
		}

	}

	public override void Open() {
		base.Open();
		StartProcess();
	}

	public override void Close() {
		StopCoroutine("UpdateTimers");
		CleanListeners();
		base.Close();
	}

	protected IEnumerator UpdateTimers() {
		while(true) {
			if(TimeLeftText.gameObject.activeInHierarchy) {
				// FirstActiveChallenge may be unset, and it is passed here as it is.
				TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(FirstActiveChallenge);
			}
			yield return new WaitForSeconds(1.0f);
		}
	}

	private void OInfoButton_OnClick(tk2dUIItem btn) {
		// The button's position in InfoBtns is the index into VisibleChallenges.
		var index = InfoBtns.IndexOf(btn);

		if(!UserManager.Instance.User.HasFlag("DailyCompleted")) {
			// Opens the single-challenge dialog with source "info" and closes this one. It then
			// calls InitChallengeDialog again with a null challenge and source "AfterInfo".
			ChallengeManager.Instance.InitChallengeDialog(UI, VisibleChallenges[index], "info");
			Close();
			ChallengeManager.Instance.InitChallengeDialog(UI, null, "AfterInfo", null, false);
		}
	}

	private void CloseButton_OnClick() {
		HOTween.Kill(this);
		Close();
	}

	/// <summary>
	/// Removes the handlers that Awake subscribed.
	/// </summary>
	private void CleanListeners() {
		if(CloseButton != null)
			CloseButton.OnClick -= CloseButton_OnClick;

		for(int i = 0; i < InfoBtns.Count; i++) {
			InfoBtns[i].OnClickUIItem -= OInfoButton_OnClick;
		}
	}

}
