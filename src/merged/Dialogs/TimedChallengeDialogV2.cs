/*
 * Shows one timed challenge. Init fills the texts, colours, progress bar and badge count from
 * ChallengeManager and the current user, marks the dialog as seen and logs a view. For a completed
 * challenge it hides the timer and bar and runs a timed set of tweens and Invoke calls for the
 * checkmark, sparks and fireworks. Open starts a coroutine that refreshes the time texts once a
 * second, and Close stops it and logs a cancel event. The OK button redeems a completed challenge
 * before closing, and See More queues a badge dialog whose close queues a fresh copy of this
 * dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Engine;

public class TimedChallengeDialogV2 : DialogView
{    
    public tk2dSprite Icon;
    public tk2dTextMesh ChallengeTitleText;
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
    public tk2dUIItem SeeMoreButton;
	public tk2dTextMesh BadgeEarned;
    public tk2dSprite SeeMoreButtonIcon;
    /// <summary>
    /// Handle of the coroutine started in Open; Close passes it to StopCoroutine.
    /// </summary>
    private Coroutine timeUpdate;
    
    protected Challenge Challenge;
    
    #region Progress Bar
    public GameObject ProgressBar;
    public tk2dTextMesh BarValueText;
    public tk2dSlicedSprite ColorBarSprite;
    public tk2dSlicedSprite BlackBarSprite;
    /// <summary>
    /// Full size of the black bar, captured in Init before the bar is shrunk to show progress.
    /// </summary>
    private Vector2 BarWidthDimensions;
    #endregion
    
    /// <summary>
    /// Raised by the OK handler, and so also by See More, before any redemption and before Close.
    /// </summary>
    public event System.Action OnClose;
    
    private void Awake()
    {
        // Handlers are attached in Awake, so clicks work whether or not Init has run.
        this.OkButton.OnClick += new System.Action(this.OkButton_OnClick);
		this.SeeMoreButton.OnClick += new System.Action(this.SeeMoreButton_OnClick);
    }
    
    private void Start()
    {

    }
    
    /// <summary>
    /// Init should run before Open, because the timer coroutine reads the challenge stored here;
    /// source is only used as the "source" field of the view event.
    /// </summary>
    public void Init(Challenge challenge, string source)
    {    
        this.Challenge = challenge;

        if (this.Challenge.Badge != null)
        {
            ChallengeManager.Instance.DisplayChallengeImage(this.Challenge.Badge, this.Icon);
        }

		// The goal fills the {0} slot of the challenge title and is the denominator of the
		// progress bar below.
		double goalSize = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, this.Challenge);
	
		this.ChallengeTitleText.text = "'" + this.Challenge.ChallengeName + "' Challenge";
        this.ChallengeText.text = string.Format(this.Challenge.Title, goalSize);
		
        this.PrizeText.text = "+" + Util.GetResourceDisplayString(ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, this.Challenge)) + "!";
        this.GameText.text = this.Challenge.Target;
        // A target list with no "All" entry tints the game name yellow (255, 230, 58); any list
        // containing "All" leaves it white.
        if(this.Challenge.TargetMachines.IndexOf("All") == -1)
        {
            this.GameText.color = new Color(1f, 230f/255f, 58f/255f);
        
        }
        else
        {
            this.GameText.color = new Color(1f, 1f, 1f);
        }
        
        double minBetValue = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, this.Challenge);
		// A minimum bet of zero or less shows "N/A"; otherwise N0 adds group separators and drops
		// decimals, e.g. 25000 gives "25,000".
		this.MinBetText.text = minBetValue > 0 ? minBetValue.ToString("N0") : "N/A";

        this.TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(this.Challenge);
        
        // A completed challenge hides the countdown; the progress bar is hidden the same way
        // further down.
        bool isCompleted = ChallengeManager.Instance.IsCompleted(this.Challenge);
        this.TimeLeftText.gameObject.SetActive(!isCompleted);
        this.TimeLeftLabel.gameObject.SetActive(!isCompleted);
        
        if (isCompleted)
        {
            if (Challenge.Badge != null)
            {
                // The badge starts at zero scale and grows back to full size after 0.3 s, with
                // EaseOutBack giving a slight overshoot.
                Icon.transform.localScale = new Vector3(0, 0, 0);
                HOTween.To(Icon.transform, 0.7f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack).Delay(0.3f));
            }
            
            DoCompletionAnimation();
    	
            OKButtonText.text = "Collect";
        }

        // spin clock hands
        HOTween.To(ClockHand.transform, 2f, new TweenParms().Prop("rotation", new Vector3(0, 0, -360), true).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));
		
		// Pulses the See More icon between its current scale and 1.5 in an endless yoyo loop.
		HOTween.To(SeeMoreButtonIcon.transform, 0.65f, new TweenParms().Prop("localScale", new Vector3(1.5f, 1.5f, 1.5f)).Ease(EaseType.Linear).Loops(-1, LoopType.Yoyo));
		
		// Progress Bar
        BarWidthDimensions = BlackBarSprite.dimensions;

        double progress = ChallengeManager.Instance.GetProgress(UserManager.Instance.User, this.Challenge);
        // Fraction of the goal not yet reached; e.g. progress 30 of goal 120 gives 0.75, so the
        // black bar keeps 75% of its captured width.
        float barWidth = 1f - (float)(progress / goalSize);
        this.BlackBarSprite.dimensions = new Vector2(this.BarWidthDimensions.x * barWidth, this.BarWidthDimensions.y);
		
        // Progress is rounded and both values get group separators, e.g. 1234.6 of 5000 shows
        // "1,235 / 5,000".
        this.BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(progress), goalSize);
        this.BarValueText.Commit();

        ProgressBar.SetActive(!isCompleted);
		
		Dictionary<string, ChallengeData> badges = ChallengeManager.Instance.GetBadges(UserManager.Instance.User.Challenges);
		this.BadgeEarned.text = badges.Count + " Badges Earned";
		
		if(SlotsAudioManager.Instance != null && isCompleted == true)
		{
		    SlotsAudioManager.Instance.Play(Resources.Load("Audio/SwapSound") as AudioClip, 1f, 0f, -1);
		}
		
        // The flag key includes the challenge key, so each challenge is marked as seen separately.
        UserManager.Instance.User.SetFlag("ChallengeDialogSeen_" + this.Challenge.Key);

        StatsManager.Instance.LogEvent("challengeDialogView", new Dictionary<string, object>() {
            { "source", source },
            { "challengeName", this.Challenge.Key }
        });
    }
    
    public override void Open()
    {
        base.Open();

        this.timeUpdate = StartCoroutine(UpdateTimers());
    }

    public override void Close()
    {
        // Stopping the coroutine before base.Close keeps the text updates from running after the
        // dialog closes.
        this.StopCoroutine(this.timeUpdate);
        
        base.Close();

        StatsManager.Instance.LogEvent("challengeDialogCancel", new Dictionary<string, object>() {
            { "challengeName", this.Challenge.Key }
        });
    }
    
    /// <summary>
    /// Runs until stopped in Close, updating only texts whose objects are active; in this class
    /// NextChallengeText is activated only by DoCompletionAnimation.
    /// </summary>
    protected IEnumerator UpdateTimers()
    {
        while (true)
        {
            if (this.TimeLeftText.gameObject.activeInHierarchy)
            {
                this.TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(this.Challenge);
            }

            if (this.NextChallengeText.gameObject.activeInHierarchy)
            {
                string nextText = "SOON";
                
                // "RIGHT NOW!" is shown while another active challenge is not yet completed;
                // otherwise the text counts down to NextChallenge, or stays "SOON" if there is
                // none.
                if(ChallengeManager.Instance.ActiveChallenges.Count > 1 && ChallengeManager.Instance.ActiveChallenges.FirstOrDefault(ch => ch != this.Challenge && !ChallengeManager.Instance.IsCompleted(ch)) != null)
                {
                    nextText = "RIGHT NOW!";
                }
                else
                {
                    if (ChallengeManager.Instance.NextChallenge != null)
                    {
                        nextText = ChallengeManager.Instance.FormatNextStartRemainingTime(ChallengeManager.Instance.NextChallenge);
                    }
                }
                
                this.NextChallengeText.text = nextText;
            }
            
            yield return new WaitForSeconds(1f);
        }
    }
	
	/// <summary>
	/// Timeline from the call: Completed starts transparent at 10× scale and shrinks to 1 over 0.5
	/// s, pops to 1.2 at 0.55 s and settles at 0.85 s, and fades in after a 1 s delay; sparks run
	/// from 0.75 s to 1.4 s, fireworks start at 2 s, and the next-challenge texts fade in later.
	/// </summary>
	private void DoCompletionAnimation()
	{
		Color color = this.Completed.color;
		color.a = 0;
		this.Completed.color = color;
		// Completed's colour at full alpha, also used as the checkmark's fade target.
		Color newColor = this.Completed.color;
		newColor.a = 1;
		
		Color colorCheck = this.Checkmark.color;
		colorCheck.a = 0;
		this.Checkmark.color = colorCheck;
		
		Color colorNext = this.NextChallengeLabel.color;
		colorNext.a = 0;
		this.NextChallengeLabel.color = colorNext;
		// The label and value share the label's colour at zero alpha, so both fade in together.
		this.NextChallengeText.color = colorNext;
		
		Color newColorNext = this.NextChallengeLabel.color;
		newColorNext.a = 1;
		
		this.Completed.gameObject.transform.localScale = new Vector3(10, 10, 10);
		this.Completed.gameObject.SetActive(true);
		this.Checkmark.gameObject.SetActive(true);
		this.NextChallengeLabel.gameObject.SetActive(true);
		this.NextChallengeText.gameObject.SetActive(true);
		
		// Starting text; once this object is active, UpdateTimers replaces it every second.
		this.NextChallengeText.text = ChallengeManager.Instance.NextChallenge != null ? ChallengeManager.Instance.FormatNextStartRemainingTime(this.Challenge) : "COMING SOON";
		
		Sequence completedSequence = new Sequence();
		completedSequence.Insert(0, HOTween.To(this.Completed.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
		completedSequence.Insert(0, HOTween.To(this.Completed, 0.5f, new TweenParms().Prop("color", newColor).Delay(1).Ease(EaseType.Linear)));
		completedSequence.Insert(0.55f, HOTween.To(this.Completed.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseOutSine)));
		completedSequence.Insert(0.7f, HOTween.To(this.Completed.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseInSine)));
		completedSequence.Play();
		
		HOTween.To(this.Checkmark, 0.4f, new TweenParms().Prop("color", newColor).Ease(EaseType.Linear).Delay(1));
		HOTween.To(this.NextChallengeLabel, 0.75f, new TweenParms().Prop("color", newColorNext).Delay(1).Ease(EaseType.Linear).Delay(3.25f));
		HOTween.To(this.NextChallengeText, 0.75f, new TweenParms().Prop("color", newColorNext).Delay(1).Ease(EaseType.Linear).Delay(3.25f));

		// Invoke looks the methods up by name, so these strings must match the private methods
		// below.
		Invoke("DoSparks", 0.75f);
		Invoke("StopSparks", 1.4f);
		Invoke("DoFireworks", 2f);
	}
	
	/// <summary>
	/// Turns on the check emitter and moves it along two legs, to (-12, -121) and then to (5, -95),
	/// over 0.65 s.
	/// </summary>
	private void DoSparks()
	{
		this.CheckParticles.gameObject.SetActive(true);
		this.CheckParticles.Play();

		Sequence emitSequence = new Sequence();
		emitSequence.Insert(0, HOTween.To(this.CheckParticles.transform, 0.25f, "localPosition", new Vector3(-12, -121, 0)));
		emitSequence.Insert(0.25f, HOTween.To(this.CheckParticles.transform, 0.4f, "localPosition", new Vector3(5, -95, 0)));
		emitSequence.Play();
	}
	
	/// <summary>
	/// Invoked 1.4 s after the completion animation starts, 0.65 s after DoSparks.
	/// </summary>
	private void StopSparks()
	{
	    this.CheckParticles.Stop();
	}
	
	private void DoFireworks()
	{
		this.FireworksParticles.gameObject.SetActive(true);
	}
    
    private void OkButton_OnClick()
    {
        // Kills the tweens whose target is this component.
        HOTween.Kill(this);

        if (this.OnClose != null)
        {
            this.OnClose();
        }

        // If completed currently
        if (ChallengeManager.Instance.IsCompleted(this.Challenge))
        {
            Resource reward = ChallengeManager.Instance.Redeem(UserManager.Instance.User, this.Challenge);
            UserManager.Instance.Save();

            UILogic uiLogicInstance = FindObjectOfType<UILogic>();
            if (uiLogicInstance != null)
            {
                uiLogicInstance.CompleteDialogBlock();

                // Update Credits
                if (uiLogicInstance.CurrentSlotMachineUI != null)
                {
                    uiLogicInstance.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
                }
            }

            // The roll-up sound and coin explosion play only when the reward's name is "Credits".
            if (reward != null && reward.Name == "Credits" && SlotsAudioManager.Instance != null)
            {
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1);
                uiLogicInstance.ShowCoinExplosion();
            }
        }
      
        // Close runs on every path, so the cancel event is logged even after a collect.
        Close();
    }
    
	
	/// <summary>
	/// Queues the badge dialog and hooks ReopenDialog to its close, then runs the OK path, so a
	/// completed challenge is also redeemed and this dialog closes.
	/// </summary>
	private void SeeMoreButton_OnClick() 
	{
        UILogic Logic = (UILogic)FindObjectOfType(typeof(UILogic));

    	BadgeUIDialog badgeDialog = Logic.DialogManager.CreateAndQueueDialog<BadgeUIDialog>("BadgeUIDialog", true);
    	badgeDialog.Init("challengeDialog");
        badgeDialog.OnClose += ReopenDialog;

        OkButton_OnClick();
	}
    
    /// <summary>
    /// Queues a new instance for the same challenge, logging "badgeUI" as the source.
    /// </summary>
    private void ReopenDialog()
    {
        UILogic Logic = (UILogic)FindObjectOfType(typeof(UILogic));

    	TimedChallengeDialogV2 challengeDialog = Logic.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2", true);
    	challengeDialog.Init(Challenge, "badgeUI");
    }
}
