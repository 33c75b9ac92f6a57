/*
 * Shows one timed challenge in a dialog: its title, goal, reward, game, minimum bet, time left and
 * a progress bar, all computed by ChallengeManager for the current user. Init fills the view and,
 * for a completed challenge, starts a timed completion animation built from HOTween tweens and
 * Invoke calls. Open starts a once-per-second timer refresh, and Close stops it, so Close relies
 * on Open having run first. The OK button redeems a completed challenge, saves the user, refreshes
 * the credit display and then closes.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using Engine;
using Holoville.HOTween;
using System.Collections.Generic;

public class TimedChallengeDialog : DialogView {

	public tk2dTextMesh PrizeText;
	public tk2dTextMesh ChallengeText;
	public tk2dTextMesh GameText;
	public tk2dTextMesh MinBetText;
	public tk2dTextMesh TimeLeftLabel;
	public tk2dTextMesh TimeLeftText;
	public tk2dSprite Checkmark;
	public tk2dTextMesh Completed;
	public GameObject ClockHand;
	public ParticleSystem CheckParticles;
	public ParticleSystem FireworksParticles;
	public tk2dTextMesh NextChallengeLabel;
	public tk2dTextMesh NextChallengeText;
	public tk2dTextMesh OKButtonText;
	public tk2dUIItem OkButton;

	/// <summary>
	/// Set by Init and read by every later method.
	/// </summary>
	protected Challenge Challenge;

	//Progress Bar
	public GameObject ProgressBar;
	public tk2dTextMesh BarValueText;
	public tk2dSlicedSprite ColorBarSprite;
	public tk2dSlicedSprite BlackBarSprite;
	/// <summary>
	/// Full bar size, read from BlackBarSprite at Init before the sprite is shrunk.
	/// </summary>
	private Vector2 BarWidthDimensions;

	public event Action OnClose;

	/// <summary>
	/// Handle from Open's StartCoroutine, needed by Close to stop the same coroutine.
	/// </summary>
	private Coroutine timeUpdate;

	void Awake() {
		OkButton.OnClick += OkButton_OnClick;
	}

	void Start() {
	}

	public void Init(Challenge challenge, string source, bool showNextChallenge = true) {
		this.Challenge = challenge;

		double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, Challenge);

		// The title is a format string whose {0} receives the computed goal.
		ChallengeText.text = string.Format(Challenge.Title, goal);
		PrizeText.text = Util.GetResourceDisplayString(ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, Challenge)) + "!";
		GameText.text = Challenge.Target;
		double minBet = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, Challenge);
		// A minimum bet of zero or less shows "N/A" instead of a number.
		MinBetText.text = minBet > 0 ? minBet.ToString("N0") : "N/A";
		TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(Challenge);

		var isCompleted = ChallengeManager.Instance.IsCompleted(Challenge);
		// A completed challenge hides its countdown and its label.
		TimeLeftText.gameObject.SetActive(!isCompleted);
		TimeLeftLabel.gameObject.SetActive(!isCompleted);
		if (isCompleted) {
			DoCompletionAnimation(showNextChallenge);
			OKButtonText.text = "Collect";
		}
		// Spins the clock hand by -360 degrees every 2 seconds, looping forever.
		HOTween.To(ClockHand.transform, 2, new TweenParms().Prop("rotation", new Vector3(0, 0, -360), true).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));

		BarWidthDimensions = BlackBarSprite.dimensions;
		double progress = ChallengeManager.Instance.GetProgress(UserManager.Instance.User, Challenge);
		// BlackBarSprite covers the part not yet earned, so its share is 1 minus the progress
		// fraction. For example, progress 30 of goal 120 gives 0.75, and the black bar keeps 75%
		// of its width.
		float barValue = 1f - (float)(progress / goal);
		BlackBarSprite.dimensions = new Vector2(BarWidthDimensions.x * barValue, BarWidthDimensions.y);
		BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(progress), goal);
		BarValueText.Commit();

		// The bar is hidden once the challenge is complete, because the completion animation takes
		// its place.
		ProgressBar.SetActive(!isCompleted);

		//Bar sound
		if(SlotsAudioManager.Instance != null && isCompleted) {
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/SwapSound") as AudioClip);
		}

		// Marks this challenge's dialog as seen, keyed by the challenge key.
		UserManager.Instance.User.SetFlag("ChallengeDialogSeen_" + this.Challenge.Key);
		StatsManager.Instance.LogEvent("challengeDialogView", new Dictionary<String, object>() { { "source", source }, { "challengeName", this.Challenge.Key } });
	}

	public override void Open() {
		base.Open();
		timeUpdate = StartCoroutine(UpdateTimers());
	}

	public override void Close() {
		StopCoroutine(timeUpdate);
		base.Close();
		StatsManager.Instance.LogEvent("challengeDialogCancel", new Dictionary<String, object>() { { "challengeName", this.Challenge.Key } });
	}

	/// <summary>
	/// Every second, refreshes whichever texts are currently visible.
	/// </summary>
	protected IEnumerator UpdateTimers() {
		while (true) {
			if(TimeLeftText.gameObject.activeInHierarchy) {
				TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(Challenge);
			}

			if(NextChallengeText.gameObject.activeInHierarchy) {
				string nextText = "SOON";
				// "RIGHT NOW!" means some other active challenge is still open. Otherwise the text
				// counts down to NextChallenge, and it stays "SOON" if there is none.
				if(ChallengeManager.Instance.ActiveChallenges.Count > 1 
					&& ChallengeManager.Instance.ActiveChallenges.FirstOrDefault(ch => ch != Challenge && !ChallengeManager.Instance.IsCompleted(ch)) != null) {
						nextText = "RIGHT NOW!";
				}
				else if(ChallengeManager.Instance.NextChallenge != null) {
					nextText = ChallengeManager.Instance.FormatNextStartRemainingTime(ChallengeManager.Instance.NextChallenge);
				}
				NextChallengeText.text = nextText;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}

	private void DoCompletionAnimation(bool showNextChallenge = true) {
		// Completed, Checkmark and the next-challenge texts start fully transparent so the tweens
		// below can fade them in.
		var completedColor = Completed.color;
		completedColor.a = 0.0f;
		Completed.color = completedColor;

		var endColor = Completed.color;
		endColor.a = 1.0f;

		var checkColor = Checkmark.color;
		checkColor.a = 0.0f;
		Checkmark.color = checkColor;

		var labelColor = NextChallengeLabel.color;
		labelColor.a = 0.0f;
		NextChallengeLabel.color = labelColor;
		NextChallengeText.color = labelColor;
		// This reads the label colour after its alpha was set to 0, so only the alpha differs from
		// the start colour.
		var labelColorEnd = NextChallengeLabel.color;
		labelColorEnd.a = 1.0f;

		// Completed starts at ten times its size and shrinks to 1 over the first 0.5 s. It grows
		// to 1.2 at 0.55 s and settles back to 1 by 0.85 s, while its fade-in starts after a 1 s
		// delay.
		Completed.gameObject.transform.localScale = new Vector3(10, 10, 10);
		Completed.gameObject.SetActive(true);

		Checkmark.gameObject.SetActive(true);

		NextChallengeLabel.gameObject.SetActive(showNextChallenge);
		NextChallengeText.gameObject.SetActive(showNextChallenge);
		// Shows "COMING SOON" when no next challenge exists.
		NextChallengeText.text = ChallengeManager.Instance.NextChallenge != null ?
			ChallengeManager.Instance.FormatNextStartRemainingTime(Challenge) :
			"COMING SOON";

		Sequence seq = new Sequence();
		seq.Insert(0, HOTween.To(Completed.transform, 0.5f, new TweenParms()
			.Prop("localScale", new Vector3(1, 1, 1))));
		seq.Insert(0, HOTween.To(Completed, 0.5f, new TweenParms().Prop("color", endColor)
			.Delay(1.0f).Ease(EaseType.Linear)));
		seq.Insert(0.55f, HOTween.To(Completed.transform, 0.15f,
			new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseOutSine)));
		seq.Insert(0.7f, HOTween.To(Completed.transform, 0.15f,
			new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)).Ease(EaseType.EaseInSine)));
		seq.Play();

		// endColor comes from Completed's colour, so the checkmark fades in with Completed's RGB.
		HOTween.To(Checkmark, 0.4f, new TweenParms().Prop("color", endColor).Ease(EaseType.Linear)
			.Delay(1.0f));

		// label and next time text will animate in but also start their animation after a delay
		// to make sure the label is only visible when the switch to the time is underway.
		HOTween.To(NextChallengeLabel, .75f, new TweenParms().Prop("color", labelColorEnd).Delay(1f).Ease(EaseType.Linear).Delay(3.25f));
		HOTween.To(NextChallengeText, .75f, new TweenParms().Prop("color", labelColorEnd).Delay(1f).Ease(EaseType.Linear).Delay(3.25f));

		// These are scheduled by method name, so renaming DoSparks, StopSparks or DoFireworks
		// breaks them silently. Sparks run from 0.75 s to 1.4 s, and fireworks start at 2 s.
		Invoke("DoSparks", 0.75f);

		Invoke("StopSparks", 1.4f);

		Invoke("DoFireworks", 2.0f);
	}

	private void DoSparks() {
		CheckParticles.gameObject.SetActive(true);
		CheckParticles.Play();

		Sequence seq = new Sequence();
		// Moves the spark emitter along two fixed local points over 0.65 s.
		seq.Insert(0, HOTween.To(CheckParticles.transform, 0.25f, "localPosition", new Vector3(-121.0f, -95.0f, 0.0f)));
		seq.Insert(0.25f, HOTween.To(CheckParticles.transform, 0.40f, "localPosition", new Vector3(-91.0f, -60.0f, 0.0f)));
		seq.Play();
	}

	private void StopSparks() {
		CheckParticles.Stop();
	}

	private void DoFireworks() {
		FireworksParticles.gameObject.SetActive(true);
	}

	private void OkButton_OnClick() {
		HOTween.Kill(this);

		// Listeners are told about the close before any redeem or save happens.
		if(OnClose != null)
			OnClose();

		if(ChallengeManager.Instance.IsCompleted(Challenge)) {
			// Redeem grants the reward, and Save(true) persists it immediately.
			var reward = ChallengeManager.Instance.Redeem(UserManager.Instance.User, Challenge);
			UserManager.Instance.Save(true);
			var ui = FindObjectOfType<UILogic>();
			if(ui != null) {
				ui.CompleteDialogBlock();
				if(ui.CurrentSlotMachineUI != null) {
					// Pushes the new credit balance to the slot UI, which does not update itself.
					ui.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
				}
			}

			if(reward != null && reward.Name == "Credits" && SlotsAudioManager.Instance != null)
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
		}

		Close();
	}

}
