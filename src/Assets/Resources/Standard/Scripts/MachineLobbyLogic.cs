/*
 * Drives the shared in-machine HUD of a slot game: the credit, bet and win readouts, the spin and
 * bet buttons, the timed-challenge progress bar, the sale button, the piggy-bank doobers and the
 * progressive jackpot labels and toasters. Init wires the buttons to the scene's UILogic and
 * subscribes to ChallengeManager events, and OnDestroy removes those subscriptions again. Values
 * reach the screen through property setters (Credits, Win, Bet, ChallengeProgress,
 * JackpotTweenValue) that redraw their text, and HOTween animates those same properties by name to
 * roll numbers up. Subclasses override the virtual hooks and must set SlotConfig before calling
 * InitProgressives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using Holoville.HOTween;
using Parse;

public abstract class BaseMachineSpecificUI : MonoBehaviour
{
    /// <summary>
    /// Accepted values for SetSpinButtonState. Each one picks a button colour and a text object,
    /// and also decides whether the screen may go to sleep.
    /// </summary>
    public const string SPIN_BUTTON_STATE_DEFAULT = "default";
    public const string SPIN_BUTTON_STATE_FREESPIN = "freespin";
    public const string SPIN_BUTTON_STATE_AUTOSPIN = "autospin";

    public tk2dUIItem DoubleOrNothingButton;
	public tk2dUIItem WatchToEarnButton;

    [Header("Text Fields...")]
    public tk2dTextMesh CreditDisplay;
    public tk2dTextMesh BetDisplay;
    public tk2dTextMesh WinDisplay;

    [Header("Highroller UI...")]
    public tk2dSprite MachineHUD;
    public tk2dUIItem AchievementButton;
    public tk2dTextMesh FireText;
    public tk2dTextMesh WaterText;
    public tk2dTextMesh LightningText;
    public GameObject AchievementUI;

    [Header("Level-Related...")]
    public GameObject MachineLevelUIHolder;
    public DooberEmitter MachineCreditEmitter;
    public LevelUI LevelUI;
    public LevelUI MachineLevelPlayerXPUI;
    public MachineLevelUI MachineLevelUI;
    /// <summary>
    /// Created from BetTooltipPrefab in Init, or left null when there is no prefab. It is parented
    /// beside this object rather than under it, so OnDestroy must destroy it explicitly.
    /// </summary>
    public BetTooltip BetTooltipInstance { get; private set; }

    [Header("Doobers...")]
    public DooberEmitter SpinDooberEmitter;
    public DooberEmitter BetDooberEmitter;

    public SlotConfig SlotConfig { get; set; }

    [Header("Jackpot UI...")]
    public tk2dTextMesh MiniJackpot;
    public tk2dTextMesh MajorJackpot;
    public tk2dTextMesh GrandJackpot;
    public GameObject ProgressiveUI;
    public GameObject GreenProgressiveToaster;
    public GameObject RedProgressiveToaster;
    public tk2dTextMesh RedProgressiveToasterBetText;
    public bool IsProgessiveEnabled;
    public Color MiniJackpotColor;
    public Color MajorJackpotColor;
    public Color GrandJackpotColor;
    /// <summary>
    /// Set only by InitProgressives. Until then it is 0, so every bet counts as qualifying in
    /// ModifyProgressiveUI.
    /// </summary>
    private double ProgressiveMinQualifyingBet;
    public ProgressiveJackpotMachineGUI MachineProgressiveJackpotGUI;

    [Header("Spin Button...")]
    public tk2dSlicedSprite SpinButtonArt;
    public tk2dTextMesh FreeSpinButtonText;
    public GameObject SpinTextObject;
    public GameObject AutoSpinTextObject;

    [Header("Various UI...")]
    public tk2dUIItem SaleHUDButton;
    public tk2dTextMesh SaleHUDButtonText;
    public tk2dUIItem BetAddButton;
    public tk2dUIItem BetSubtractButton;
    public tk2dUIItem AddCreditesButton;
    public tk2dUIItem MenuButton;
    public tk2dUIItem MenuButtonSM;
    public tk2dUIItem SpinButton;
    public tk2dTextMesh MessageText;
    public AudioClip[] BetButtonSounds;
    public AudioClip[] BetButtonSoundsDown;
    public BetTooltip BetTooltipPrefab;

    public GameObject[] IdleLights;
    public GameObject[] SpinLights;

    [Header("Challenge UI...")]
    public tk2dUIItem ChallengeUI;
    public GameObject ChallengeProgressBar;
    public tk2dTextMesh ChallengeProgressPercent;
    public tk2dTextMesh ChallengeIneligibleText;
    public tk2dSlicedSprite ChallengeProgressSprite;
    public tk2dSlicedSprite ChallengeProgressGlow;

    /// <summary>
    /// Full-width size of the progress sprite, captured once in Init. The setter of
    /// ChallengeProgress scales only the x value of this size, so the captured width stands for
    /// 100%.
    /// </summary>
    protected Vector2 ChallengeProgressBarDimensions;
    protected double ChallengeGoal;
    protected UILogic UI;
    protected bool ShowMachineLevelUI = false;
    /// <summary>
    /// CreditTween and WinTween hold the running animation of each readout. That lets a new update
    /// complete or kill the old one before starting its own, so two tweens never fight over the
    /// same property.
    /// </summary>
    protected Holoville.HOTween.Tweener CreditTween;
    protected Holoville.HOTween.Sequence WinTween;

    /// <summary>
    /// Stamped when a progress-bar grow finishes. OnChallengeProgress compares against it to decide
    /// whether a newer progress event may cut into the glow fade-out.
    /// </summary>
    protected DateTime lastChallengeGlowCompleteTime = DateTime.MinValue;

    float challengeGlowAlpha;
    /// <summary>
    /// HOTween animates this property through the string "ChallengeGlowAlpha", so renaming it
    /// silently stops the glow tweens. The setter tints the glow white with the given alpha.
    /// </summary>
    public float ChallengeGlowAlpha {
        get {
            return challengeGlowAlpha;
        }
        set {
            challengeGlowAlpha = value;
            if (ChallengeProgressGlow != null) {
                ChallengeProgressGlow.color = new Color(1f, 1f, 1f, value);
            }
        }
    }

    double challengeProgress;
    /// <summary>
    /// Also tweened by name ("ChallengeProgress"). The setter derives a fraction from ChallengeGoal
    /// and sizes both bar sprites with it. For example, progress 250 against a goal of 1000 gives
    /// 0.25, a width of a quarter of the captured bar and a label of "25%". A goal of 0 leaves the
    /// fraction at 0, and a captured width of 0 skips resizing.
    /// </summary>
    public double ChallengeProgress {
        get {
            return challengeProgress;
        }
        set {
            challengeProgress = value;
            var pct = 0f;
            if (ChallengeGoal != 0) {
                pct = (float)(challengeProgress / ChallengeGoal);
            }
            if (ChallengeProgressBarDimensions.x > 0) {
                ChallengeProgressSprite.dimensions = new Vector2(ChallengeProgressBarDimensions.x * pct, ChallengeProgressBarDimensions.y);
                if (ChallengeProgressGlow != null) {
                    ChallengeProgressGlow.dimensions = new Vector2(ChallengeProgressBarDimensions.x * pct, ChallengeProgressBarDimensions.y);
                }
            }

            if (ChallengeProgressPercent != null) {
                ChallengeProgressPercent.text = string.Format("{0:N0}%", Math.Floor(pct * 100));
                ChallengeProgressPercent.Commit();
            }
        }
    }
    protected Holoville.HOTween.Tweener existingChallengeBarGrow;
    protected Holoville.HOTween.Tweener existingChallengeBarTween;

    private double credits;
    /// <summary>
    /// Tweened by name ("Credits") in UpdateCreditsManual. Each intermediate value goes through
    /// UpdateCreditText, which is what makes the number roll up on screen.
    /// </summary>
    public double Credits { 
        get { 
            return credits; 
        } 
        set { 
            credits = value;
            UpdateCreditText(credits);
        } 
    }

    private double win;
    public double Win {
        get
        {
            return win;
        }
        set {
            win = value;
            UpdateWinText(win);
        }
    }
    /// <summary>
    /// Mirrors Win after each UpdateWin call. The property setter alone does not touch it.
    /// </summary>
    public double WinAmount = 0;

    private double bet;
    /// <summary>
    /// Setting the bet also passes it to ChallengeManager and refreshes the challenge panel,
    /// because challenge eligibility and the minimum-bet text depend on the current bet.
    /// </summary>
    public double Bet {
        get
        {
            return bet;
        }
        set {
            bet = value;
            UpdateBetText(value);
            ChallengeManager.Instance.SetBet(bet);
            UpdateChallengeUI();
        }
    }


    /// <summary>
    /// Unity calls Start once, before the first frame. Subclasses change the setup by overriding
    /// Init rather than Start.
    /// </summary>
    void Start()
    {
        Init();
    }

    // Can be called from child Init() once they have SlotConfig set
    public void InitProgressives(string machineName)
    {
        // Progressive Jackpots
        IsProgessiveEnabled = GameLogic.IsMachineProgressive(machineName);
        // The flag must be set before the later UI calls, because ShowProgressiveUI and the colour
        // and toaster methods all read IsProgessiveEnabled.
        if (IsProgessiveEnabled)
        {
            ProgressiveMinQualifyingBet = GameConfig.Instance.GetProgressiveConfigForMachine(machineName).MinBet;
            UpdateProgressiveUI(machineName);
            if (MachineProgressiveJackpotGUI != null)
            {
                MachineProgressiveJackpotGUI.Init(this.SlotConfig);
            }
            ShowProgressiveUI();
        }
        else
        {
            HideProgressiveUI();
        }
    }

	public virtual string GetType()
	{
		return string.Empty;
	}

    /// <summary>
    /// Requires a UILogic in the scene and non-null BetAddButton, BetSubtractButton and MenuButton;
    /// the remaining references are optional and checked. Handlers are added with += and never
    /// removed here, so calling Init twice would wire every button twice.
    /// </summary>
    public virtual void Init()
    {
        UI = FindObjectOfType<UILogic>();

        BetAddButton.OnDown += UI.UIAddBet;
        BetSubtractButton.OnDown += UI.UISubBet;
        if (AddCreditesButton != null)
        {
            AddCreditesButton.OnUp += UI.UIShowPurchaseDialog;
        }
        MenuButton.OnUp += UI.UIMenu;
        if (MenuButtonSM != null) {
            MenuButtonSM.OnUp += UI.UIMenu;

            // With experiment "PiggyBank" set to 1, the small menu button replaces the regular
            // one. Otherwise the regular one is shown. This swap only happens when MenuButtonSM is
            // assigned.
            if (UserManager.Instance.GetExperiment("PiggyBank") == 1) {
                MenuButton.gameObject.SetActive(false);
                MenuButtonSM.gameObject.SetActive(true);
            } else {
                MenuButton.gameObject.SetActive(true);
                MenuButtonSM.gameObject.SetActive(false);
            }
        }
        if (SpinButton != null) {
            SpinButton.OnDown += UI.UISpin_Down;
            // OnSpinDown is subscribed after the UILogic handler, so a subclass override runs
            // after the shared spin-down logic for the same press.
            SpinButton.OnDown += this.OnSpinDown;
            SpinButton.OnUp += UI.UISpin_Up;
        }

        if (DoubleOrNothingButton != null) {
            DoubleOrNothingButton.gameObject.SetActive(false);
        }

        if (SaleHUDButton != null)
        {
            SaleHUDButton.OnClick += UI.UIShowPurchaseDialog;
        }

        if (ChallengeUI != null)
        {
            ChallengeUI.OnClick += ChallengeUI_OnClick;
        }

        if (BetTooltipPrefab != null) {
            BetTooltipInstance = Instantiate(BetTooltipPrefab) as BetTooltip;
            BetTooltipInstance.gameObject.SetActive(false);
            BetTooltipInstance.transform.parent = transform.parent;
        }

        // Captures the jackpot labels' authored colours now, before any call can paint them red.
        CheckJackpotColors();

        InitSaleButton();

        // These three subscriptions are undone in OnDestroy. Without that, the ChallengeManager
        // singleton would keep calling into this component after it is destroyed.
        ChallengeManager.Instance.OnChallengeProgress += OnChallengeProgress;
        ChallengeManager.Instance.OnChallengeCompleted += OnChallengeCompleted;
        ChallengeManager.Instance.OnChallengeRedeemed += OnChallengeRedeemed;

        if (ChallengeProgressSprite != null)
        {
            // Must run before the UpdateChallengeUI call below. Otherwise the ChallengeProgress
            // setter sees a zero width and leaves the bar unsized.
            ChallengeProgressBarDimensions = ChallengeProgressSprite.dimensions;
        }

        if (ChallengeUI != null)
        {
            // Hiding the panel first makes UpdateChallengeUI see a change when a challenge is
            // active. That routes the panel through ShowChallengeUI, which plays the slide-in.
            ChallengeUI.gameObject.SetActive(false);
        }
        UpdateChallengeUI();
    }

    protected virtual void OnSpinDown()
    {
        //Do nothing
    }

    /// <summary>
    /// Under experiment "ChallengesV2UI", showing the panel moves it 1000 units to the right and
    /// then eases it back to its original local position. The ease lasts 1 second and starts after
    /// a 0.5-second delay. Hiding does not animate.
    /// </summary>
    private void ShowChallengeUI(bool showUI)
    {
        ChallengeUI.gameObject.SetActive(showUI);
        if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1 && showUI) {
            var position = ChallengeUI.gameObject.transform.localPosition;
            ChallengeUI.gameObject.transform.localPosition = new Vector3(position.x + 1000f, position.y, position.z);
            var params1 = new Holoville.HOTween.TweenParms();
            params1.Prop("localPosition", (object)position).Ease(Holoville.HOTween.EaseType.EaseOutBack).Delay(0.5f);
            Holoville.HOTween.HOTween.To(ChallengeUI.gameObject.transform, 1f, params1);
        }
    }

    /// <summary>
    /// Decides whether the challenge panel belongs on this machine and fills it. It returns early
    /// when Init has not run (UI null) or no panel is assigned. The name "SentinelPlaceholder" is
    /// used when no current machine config is found.
    /// </summary>
    public void UpdateChallengeUI()
    {
        if (UI == null || ChallengeUI == null)
        {
            return;
        }

        var gameLogic = (GameLogic) FindObjectOfType(typeof (GameLogic));
        var machineName = "SentinelPlaceholder";
        if (gameLogic != null && gameLogic.CurrentSlotMachine != null && gameLogic.CurrentSlotMachine.Config != null)
        {
            machineName = gameLogic.CurrentSlotMachine.Config.Name;
        }
        Engine.User user = UserManager.Instance.User;
        ChallengeManager challengeMgr = ChallengeManager.Instance;
        var curChallenge = challengeMgr.ActiveChallenge;

        // A challenge applies here when its TargetMachines list is empty, contains "All", or
        // contains this machine's name. For example, a list of only another machine's name hides
        // the panel.
        var inTargetMachines = curChallenge != null && (curChallenge.TargetMachines.Length == 0
                || Radical.IndexOf(curChallenge.TargetMachines, "All") != -1
                || Radical.IndexOf(curChallenge.TargetMachines, machineName) != -1);
        var active = curChallenge != null && !challengeMgr.IsCompleted(curChallenge) && inTargetMachines;

        // Toggles only on a change, so repeated refreshes while visible do not replay the slide-in
        // animation.
        if (ChallengeUI.gameObject.activeSelf != active)
        {
            ShowChallengeUI(active);
        }

        if (active)
        {
            ChallengeGoal = challengeMgr.CalculateGoal(user, curChallenge);
            if (challengeMgr.IsProgressEligible(user, curChallenge))
            {
                if (ChallengeProgressGlow != null) {
                    ChallengeGlowAlpha = 0f;
                    ChallengeProgressGlow.gameObject.SetActive(true);
                }
                ChallengeProgressBar.SetActive(true);
                ChallengeProgressPercent.gameObject.SetActive(true);
                // Snaps the bar straight to the real progress, then kills any pending grow or fade
                // tweens. Without the kill, a late tween would overwrite the value just set.
                ChallengeProgress = challengeMgr.GetProgress(user, curChallenge);
                KillChallengeBarTweens();
                ChallengeIneligibleText.gameObject.SetActive(false);
            }
            else
            {
                ChallengeProgressBar.SetActive(false);
                ChallengeProgressPercent.gameObject.SetActive(false);
                ChallengeIneligibleText.gameObject.SetActive(true);
                // When progress is not eligible, the bar and percentage are swapped for text that
                // states the minimum bet computed by ChallengeManager.
                ChallengeIneligibleText.text = string.Format("A MINIMUM BET OF {0:N0} IS REQUIRED FOR THE TIMED CHALLENGE", 
                    challengeMgr.CalculateMinBet(user, curChallenge));
            }

            // The challenge dialog is offered on every refresh until the user holds the flag
            // "ChallengeDialogSeen_" plus the challenge key.
            if (!user.HasFlag("ChallengeDialogSeen_" + curChallenge.Key))
            {
                ChallengeManager.Instance.InitChallengeDialog(UI, curChallenge, machineName);
            }
        }
    }

    /// <summary>
    /// Animates the bar to newProgress. After a 1-second delay the glow fades in over 0.2 seconds
    /// and the bar grows over 1 second; when the grow ends, the glow fades out over 0.5 seconds.
    /// The prevProgress argument is not used; the grow starts from the bar's current value.
    /// </summary>
    private void OnChallengeProgress(Challenge ch, double prevProgress, double newProgress)
    {
        // existingChallengeBarGrow is set while the fade-out is referenced. If at least 2 seconds
        // have passed since the last grow finished, this event is dropped. Within 2 seconds, the
        // fade-out is killed and the new animation starts.
        if (existingChallengeBarGrow != null) {
            if ((DateTime.UtcNow - lastChallengeGlowCompleteTime).TotalSeconds >= 2.0) {
                return;
            } else {
                Holoville.HOTween.HOTween.Kill(existingChallengeBarGrow);
                existingChallengeBarGrow = null;
            }
        }

        var glowParams1 = new Holoville.HOTween.TweenParms();
        glowParams1
            .Delay(1f)
            .Prop("ChallengeGlowAlpha", 1f);
        Holoville.HOTween.HOTween.To(this, .2f, glowParams1);

        var tweenParams = new Holoville.HOTween.TweenParms();
        tweenParams
            .Delay(1f)
            .Prop("ChallengeProgress", new Holoville.HOTween.Plugins.Core.PlugDouble(newProgress))
            .OnComplete(() => {
                existingChallengeBarGrow = null;
                lastChallengeGlowCompleteTime = DateTime.UtcNow;

                var glowParams2 = new Holoville.HOTween.TweenParms();
                glowParams2
                    .Prop("ChallengeGlowAlpha", 0f)
                    .OnComplete(() => {
                        existingChallengeBarGrow = null;
                    });
                existingChallengeBarGrow = Holoville.HOTween.HOTween.To(this, .5f, glowParams2);
            });
        // Keeps this tween so that KillChallengeBarTweens can stop it when UpdateChallengeUI snaps
        // the bar.
        existingChallengeBarTween = Holoville.HOTween.HOTween.To(this, 1f, tweenParams);
    }
    private void OnChallengeCompleted(Challenge ch)
    {
        // Completion reuses the progress animation with the full goal as the target, so the bar
        // visibly fills to 100%.
        OnChallengeProgress(ch, 0, ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, ch));
    }

    private void KillChallengeBarTweens()
    {
        if (existingChallengeBarGrow != null) {
            existingChallengeBarGrow.Kill();
            existingChallengeBarGrow = null;
        }
        if (existingChallengeBarTween != null) {
            existingChallengeBarTween.Kill();
            existingChallengeBarTween = null;
        }
    }

    private void OnChallengeRedeemed(Challenge ch)
    {
        UpdateChallengeUI();
    }

    /// <summary>
    /// Opens the challenge dialog for the active challenge, queued through the dialog manager.
    /// Experiment "ChallengesV2UI" picks the V2 dialog; the other dialog's Init receives an extra
    /// true flag.
    /// </summary>
    private void ChallengeUI_OnClick()
    {
        if (ChallengeManager.Instance.ActiveChallenge != null)
        {
            var gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
            var machineName = "SentinelPlaceholder";
            if (gameLogic != null && gameLogic.CurrentSlotMachine != null && gameLogic.CurrentSlotMachine.Config != null) {
                machineName = gameLogic.CurrentSlotMachine.Config.Name;
            }

            if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1) {
                TimedChallengeDialogV2 timedChallengeDialog= UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2", false);
                timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, machineName);
            } else {
                TimedChallengeDialog timedChallengeDialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false);
                timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, machineName, true);
            }
        }
    }

    /// <summary>
    /// Any state first hides all three text objects; the case then re-enables the one it needs. An
    /// unrecognised state leaves every text hidden and changes neither the art nor the sleep
    /// setting.
    /// </summary>
    public virtual void SetSpinButtonState(string state, string freeSpinText = "")
    {
        // definitely turn off any additional items, they'll be turned back on
        if (AutoSpinTextObject != null) {
            AutoSpinTextObject.SetActive(false);
        }
        if (FreeSpinButtonText != null && FreeSpinButtonText.gameObject != null) {
            FreeSpinButtonText.gameObject.SetActive(false);
        }
        if (SpinTextObject != null) {
            SpinTextObject.SetActive(false);
        }

        switch (state) {
            case BaseMachineSpecificUI.SPIN_BUTTON_STATE_DEFAULT:
                if (SpinButtonArt != null) {
                    SpinButtonArt.SetSprite("ui_button_no_chrome_green");
                }
                if (SpinTextObject != null) {
                    SpinTextObject.SetActive(true);
                }
                // Back at rest, a 60-second coroutine restores the system sleep timeout, so the
                // screen stays awake for a minute after spinning stops.
                StartReenableSleep();
                break;

            case BaseMachineSpecificUI.SPIN_BUTTON_STATE_FREESPIN:
                if (SpinButtonArt != null) {
                    SpinButtonArt.SetSprite("ui_button_no_chrome_blue");
                }
                if (FreeSpinButtonText != null && FreeSpinButtonText.gameObject != null) {
                    FreeSpinButtonText.gameObject.SetActive(true);
                    FreeSpinButtonText.text = freeSpinText;
                    FreeSpinButtonText.Commit();
                }
                CancelReenableSleep();
                // During free spins and autospin, the screen never sleeps, and any pending restore
                // of the system setting is cancelled first.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;

            case BaseMachineSpecificUI.SPIN_BUTTON_STATE_AUTOSPIN:
                if (SpinButtonArt != null) {
                    SpinButtonArt.SetSprite("ui_button_no_chrome_yellow");
                }
                if (AutoSpinTextObject != null) {
                    AutoSpinTextObject.SetActive(true);
                }
                CancelReenableSleep();
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                break;
        }
	}

    /// <summary>
    /// Swaps the level bar for the achievement panel and changes the reel background. It does
    /// nothing when no AchievementUI is assigned.
    /// </summary>
    public virtual void SetHighRollerUIState(bool enabled)
    {
        if (AchievementUI)
        {
            if (enabled)
            {
                this.AchievementUI.gameObject.SetActive(true);
                LevelUI.gameObject.SetActive(false);
                this.MachineHUD.SetSprite("ui_highroller_reel_bg");
            }
            else
            {
                this.AchievementUI.gameObject.SetActive(false);
                LevelUI.gameObject.SetActive(true);
                this.MachineHUD.SetSprite("ui_reel_bg");
            }
        }
    }

    /// <summary>
    /// The button is hidden first and then shown only when a sale is active and one of the packages
    /// returned for "MainPage" carries the Sale modifier. The discount label formats the fraction
    /// as a whole percentage.
    /// </summary>
    public void InitSaleButton()
    {
        if (SaleHUDButton == null || SaleHUDButton.gameObject == null)
        {
            return;
        }

        SaleHUDButton.gameObject.SetActive(false);
        var sale = SaleManager.Instance.ActiveSale;

        if (sale != null && SaleHUDButtonText != null)
        {
            SaleHUDButtonText.text = string.Format("{0:p0}", sale.PercentageDiscount);
        }

        List<PurchasePackage> packageList = PlatformConstants.PurchaseManager.GetPackagesForPage("MainPage", 6);
        bool isOnSale = (SaleManager.Instance.ActiveSale != null && packageList.Exists((PurchasePackage package) => package.Modifier == PurchasePackage.PackageModifier.Sale));
        SaleHUDButton.gameObject.SetActive(isOnSale);

        // Unity cannot start coroutines on an inactive GameObject, so the expiry watcher is
        // started only when this object is active in the hierarchy.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(SaleHUDButtonCheckCoroutine());
        }
    }

    /// <summary>
    /// Polls once a second and hides the button when the sale ends. It never shows it again; only
    /// InitSaleButton does that. It stops when the button reference is gone.
    /// </summary>
    private IEnumerator SaleHUDButtonCheckCoroutine()
    {
        while (true)
        {
            if (SaleHUDButton == null || SaleHUDButton.gameObject == null)
            {
                yield break;
            }

            if (SaleManager.Instance.ActiveSale == null)
            {
                SaleHUDButton.gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Requires an ImageButton component on both bet buttons. Disabling greys out a button's sprite
    /// to half brightness, or deactivates the button when it has no sprite. Enabling always
    /// restores white and reactivates both buttons.
    /// </summary>
    public virtual void SetBetButtonStates(bool enabled)
    {
        tk2dSprite addSpriteComponent = this.BetAddButton.GetComponentInChildren<tk2dSprite>();
        tk2dSprite subSpriteComponent = this.BetSubtractButton.GetComponentInChildren<tk2dSprite>();
        ImageButton addImageButton = BetAddButton.GetComponent<ImageButton>();
        ImageButton subImageButton = BetSubtractButton.GetComponent<ImageButton>();
        addImageButton.ButtonObject.enabled = enabled;
        subImageButton.ButtonObject.enabled = enabled;

        if (enabled)
        {
            if (addSpriteComponent != null)
            {
                addSpriteComponent.color = Color.white;
            }
            if (subSpriteComponent != null)
            {
                subSpriteComponent.color = Color.white;
            }
            BetAddButton.gameObject.SetActive(true);
            BetSubtractButton.gameObject.SetActive(true);
        }
        else
        {
            if (addSpriteComponent != null)
            {
                addSpriteComponent.color = new Color(.5f, .5f, .5f, 1f);
            }
            else
            {
                BetAddButton.gameObject.SetActive(false);
            }
            if (subSpriteComponent != null)
            {
                subSpriteComponent.color = new Color(.5f, .5f, .5f, 1f);
            }
            else
            {
                BetSubtractButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Blue marks a direction the bet can move and grey marks one it cannot. Buttons without a
    /// sliced sprite are instead shown or hidden.
    /// </summary>
    public virtual void UpdateBetButton(bool canIncrease, bool canDecrease)
    {
        tk2dSlicedSprite addSpriteComponent = this.BetAddButton.GetComponentInChildren<tk2dSlicedSprite>();
        tk2dSlicedSprite subSpriteComponent = this.BetSubtractButton.GetComponentInChildren<tk2dSlicedSprite>();

        if (addSpriteComponent != null)
        {
            addSpriteComponent.SetSprite(canIncrease ? "ui_button_no_chrome_blue" : "ui_button_no_chrome_gray");
        }
        else
        {
            BetAddButton.gameObject.SetActive(canIncrease);
        }
        if (subSpriteComponent != null)
        {
            subSpriteComponent.SetSprite(canDecrease ? "ui_button_no_chrome_blue" : "ui_button_no_chrome_gray");
        }
        else
        {
            BetSubtractButton.gameObject.SetActive(canDecrease);
        }
    }

    public void UpdateAchievementResources(Engine.User User)
    {
        // Requires FireText, WaterText and LightningText to be assigned; each shows the user's
        // resource count for its element.
        FireText.text = User.GetResource("Fire").Count.ToString();
        WaterText.text = User.GetResource("Water").Count.ToString();
        LightningText.text = User.GetResource("Lightning").Count.ToString();
    }

    /// <summary>
    /// Once EnableMachineLevelUI has run, player XP goes to the machine-level panel's XP bar
    /// instead of the regular LevelUI. instant sets the value directly; otherwise the bar animates
    /// after the given delay.
    /// </summary>
    public void UpdateExp(double value, bool instant = false, float delay = 1f)
    {
        LevelUI uiToUse = LevelUI;
        if (ShowMachineLevelUI)
            uiToUse = MachineLevelPlayerXPUI;

        if (instant)
        {
            uiToUse.Exp = value;
        }
        else
        {
            uiToUse.StartAnimation(value, delay);
        }
    }

    public void UpdateMachineExp(double value, bool instant = false)
    {
        // Skips the update when the machine-level panel is missing or not active in the hierarchy.
        if (MachineLevelUI == null || !MachineLevelUI.gameObject.activeInHierarchy)
        {
            return;
        }

        if (instant)
        {
            MachineLevelUI.Exp = value;
        }
        else
        {
            MachineLevelUI.StartAnimation(value, 1f);
        }
    }

    /// <summary>
    /// Completes the previous credit tween first, so its final value lands before the new roll
    /// starts. With speed-based timing, HOTween reads manualTime as units per second instead of
    /// seconds. A manualTime of 0 or less starts no tween at all.
    /// </summary>
    public virtual void UpdateCreditsManual(double value, double manualTime = 0, bool isSpeedBased = false)
    {
        if (CreditTween != null)
        {
            CreditTween.Complete();
            CreditTween = null;
        }

        if (manualTime > 0)
        {
            CreditTween = HOTween.To(this, (float)manualTime, isSpeedBased ? new TweenParms().Prop("Credits", new Holoville.HOTween.Plugins.Core.PlugDouble(value)).SpeedBased() : new TweenParms().Prop("Credits", new Holoville.HOTween.Plugins.Core.PlugDouble(value)).Ease(Holoville.HOTween.EaseType.Linear));
        }
    }

    /// <summary>
    /// Rolls Credits toward value. With UseBetAmount or instant, the roll speed is the user's bet
    /// per second, raised so the roll lasts at most 10 seconds. Decreases and instant updates are
    /// set at once, killing any running tween.
    /// </summary>
    public virtual void UpdateCredits(double value, bool instant = false, bool UseBetAmount = false)
    {

        double CreditDelta = value - Credits;
        if (UseBetAmount || instant) {

            double myBetAmount = UserManager.Instance.User.BetAmount;

            double multiplierCheck = CreditDelta / myBetAmount;

            // For example, with a bet of 1000 and a gain of 50000, the ratio of 50 exceeds 10, so
            // the speed becomes 5000 per second and the roll takes 10 seconds. A gain of 5000
            // keeps a speed of 1000 per second, which takes 5 seconds.
            if (multiplierCheck > 10.0) {

                myBetAmount = (CreditDelta / 10.0);
            }

            if (value < Credits || instant) {
                if (CreditTween != null) {
                    CreditTween.Kill();
                    CreditTween = null;
                }
                Credits = value;
            } else {
                UpdateCreditsManual(value, myBetAmount, true /* isSpeedBased */);
            }

        } else {
            // Otherwise the duration grows with the gain and is capped at 10 seconds. For example,
            // a gain of 120000 gives 7 seconds and a gain of 600000 gives 10. A drop of 300000 or
            // more gives 0 or less, so no tween starts and the value is set directly below.
            double duration = 5.0 + CreditDelta / 60000;
            if (duration > 10.0) {
                duration = 10.0;
            }

            UpdateCreditsManual(value, duration);
            if (duration <= 0) {
                Credits = value;
            }
        }
    }

    public virtual void CompleteUpdateCredits()
    {
        if (CreditTween != null)
        {
            CreditTween.Kill();
        }
    }

    /// <summary>
    /// Completing the previous pulse first returns the label to scale 1 before a new pulse begins.
    /// With delta, value is added to the current Win instead of replacing it.
    /// </summary>
    public virtual void UpdateWin(double value, bool delta = false, bool instant = false)
    {
        if (WinTween != null)
        {
            WinTween.Complete();
        }
        if (!delta)
        {
            Win = value;
        }
        else
        {
            Win += value;
        }

        WinAmount = Win;
        // A non-zero win plays a pulse: the label scales to 1.2 over 0.15 seconds, then back to
        // 1.0 over 0.15 seconds.
        if (Win != 0)
        {
            WinTween = new Holoville.HOTween.Sequence();

            WinTween.Append(HOTween.To(WinDisplay.transform, 0.15f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(Holoville.HOTween.EaseType.Linear)));
            WinTween.Append(HOTween.To(WinDisplay.transform, 0.15f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)).Ease(Holoville.HOTween.EaseType.Linear)));
            WinTween.Play();
        }
    }

    public virtual void UpdateWinManual(double value, bool delta = false, bool instant = false, float manualTime = 0)
    {
        throw new NotImplementedException("UpdateWinManual not implemented on base class");
    }

    public virtual void ResetWinAmount()
    {
        Win = 0;
        UpdateWinText(Win);
    }

    public virtual void CompleteUpdateWin()
    {
        if (WinTween != null)
        {
            WinTween.Kill();
        }
    }

    /// <summary>
    /// Leaves a non-zero win on screen for 1 second and then sets Win to 0, which also clears the
    /// label through the setter.
    /// </summary>
    public virtual void FlashWin()
    {
        if (WinTween != null) {
            WinTween.Complete();
            WinTween.Kill();
        }

        if (Win != 0) {

			WinTween = new Holoville.HOTween.Sequence();
			WinTween.AppendInterval(1.0f);
			WinTween.AppendCallback(()=>{
					Win = 0;
				});
			WinTween.Play();
		}
	}

    /// <summary>
    /// Amounts of 10,000,000 or more shrink the label's scale to 5 when it is larger. Smaller
    /// amounts raise it to 6 when it is smaller. For example, 9,999,999 shows at scale 6, and
    /// 10,000,000 drops it to 5.
    /// </summary>
    public virtual void UpdateCreditText(double credits)
    {
        CreditDisplay.text = Util.CreditFormat(credits, false, false);
		
		if (credits >= 10000000.0) {
			if (CreditDisplay.scale.x > 5.0f) {
				CreditDisplay.scale = new Vector3(5.0f, 5.0f, 5.0f);
			}
		} else if (credits < 10000000.0) {
			if (CreditDisplay.scale.x < 6.0f) {
				CreditDisplay.scale = new Vector3(6.0f, 6.0f, 6.0f);
			}
		}
		
        CreditDisplay.Commit();
    }

    public virtual void UpdateWinText(double win)
    {
        WinDisplay.text = Util.CreditFormat(win, false, false, Util.DecimalFormat.OptionalDecimals);

		if (win >= 10000000.0) {
			if (WinDisplay.scale.x > 5.0f) {
				WinDisplay.scale = new Vector3(5.0f, 5.0f, 5.0f);
			}
		} else if (win < 10000000.0) {
			if (WinDisplay.scale.x < 6.0f) {
				WinDisplay.scale = new Vector3(6.0f, 6.0f, 6.0f);
			}
		}

        WinDisplay.Commit();
    }

    /// <summary>
    /// Same two-size rule as the credit and win labels, but keyed on the formatted text: more than
    /// 5 characters uses scale 5, and 5 or fewer uses scale 6.
    /// </summary>
    public virtual void UpdateBetText(double bet)
    {
        string betText = Util.CreditFormat(bet, true, true, Util.DecimalFormat.OptionalDecimals);

		if (betText.Length > 5) {
			if (BetDisplay.scale.x > 5.0f) {
				BetDisplay.scale = new Vector3(5.0f, 5.0f, 5.0f);
			}
		} else if (betText.Length <= 5) {
			if (BetDisplay.scale.x < 6.0f) {
				BetDisplay.scale = new Vector3(6.0f, 6.0f, 6.0f);
			}
		}

		BetDisplay.text = betText;
        BetDisplay.Commit();
    }

    public void FinalizeWin()
    {
        UpdateWinText(win);
    }

    /// <summary>
    /// Jumps any running credit roll or win pulse to its end, so the new spin starts from final
    /// figures. It also hides the bet tooltip.
    /// </summary>
    public virtual void ClearForSpin()
    {
        if (CreditTween != null && !CreditTween.isComplete)
        {
            CreditTween.Complete();
        }
        if (WinTween != null && !WinTween.isComplete)
        {
            WinTween.Complete();
        }

        HideBetReminder();
    }

    /// <summary>
    /// Sets the flag that makes UpdateExp target MachineLevelPlayerXPUI. It needs MachineLevelUI
    /// and MachineHUD assigned whenever the holder is present.
    /// </summary>
    public virtual void EnableMachineLevelUI(int rarity)
    {
        if (MachineLevelUIHolder == null)
        {
            return;
        }

        this.MachineLevelUI.Rarity = rarity;
        ShowMachineLevelUI = true;
        MachineLevelUIHolder.SetActive(true);
        this.LevelUI.gameObject.SetActive(false);
        this.MachineHUD.SetSprite("ui_highroller_reel_bg");
    }

    public void HideBetReminder()
    {
        if (BetTooltipInstance != null)
        {
            BetTooltipInstance.Hide();
        }
    }

    /// <summary>
    /// Does nothing unless the managed config enables ShowDiamondTooltip. When the level
    /// requirement is asked for and a future bet increase exists, it shows that level. Otherwise it
    /// shows the XP that the given bet would earn on this machine. The machine name "None" is used
    /// when no current machine config is found.
    /// </summary>
    public void ShowBetReminder(bool showLevelRequirement = false, double bet = 0)
    {
        if (!GameConfig.Instance.ManagedGameConfig.ShowDiamondTooltip) {
            return;
        }

        if (BetTooltipInstance != null)
        {
            var gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
            string machineName = "None";
            if (gameLogic != null && gameLogic.CurrentSlotMachine != null && gameLogic.CurrentSlotMachine.Config != null)
            {
                machineName = gameLogic.CurrentSlotMachine.Config.Name;
            }

            if (showLevelRequirement)
            {
                int nextBetLevel = GameConfig.Instance.GetLevelForNextBetIncrease(UserManager.Instance.User.Level.LevelNum);
                if (nextBetLevel > 0)
                {
                    BetTooltipInstance.ShowLevel(nextBetLevel, SymbolViewPool.Instance.ExpValue);
                }
                else
                {
                    double exp = UserManager.Instance.User.GetExpRewardForSpin(bet, UserManager.Instance.GetExpMultiplier(machineName));
                    BetTooltipInstance.ShowDiamonds(exp);
                }
            }
            else
            {
                double exp = UserManager.Instance.User.GetExpRewardForSpin(bet, UserManager.Instance.GetExpMultiplier(machineName));
                BetTooltipInstance.ShowDiamonds(exp);
            }
        }
    }

    public void SetSpinButtonArt(string name)
    {
        SpinButtonArt.SetSprite(name);
    }

    /// <summary>
    /// Resets the button to its autospin or default look. The extra hide repeats what
    /// SetSpinButtonState already does for the free-spin text.
    /// </summary>
    public void HideFreeSpinCount(bool autospinning = false)
    {
        if (autospinning) {
            SetSpinButtonState(BaseMachineSpecificUI.SPIN_BUTTON_STATE_AUTOSPIN);
        } else {
            SetSpinButtonState(BaseMachineSpecificUI.SPIN_BUTTON_STATE_DEFAULT);
        }

        if (FreeSpinButtonText != null)
        {
            FreeSpinButtonText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ReenableSleep is started by its string name, which is what lets StopCoroutine with the same
    /// string stop it. Both helpers skip the call when this object is inactive.
    /// </summary>
    public void CancelReenableSleep()
    {
        if (gameObject.activeSelf) {
            StopCoroutine("ReenableSleep");
        }
    }

    public void StartReenableSleep() {
        if (gameObject.activeSelf) {
            StopCoroutine("ReenableSleep");
            StartCoroutine("ReenableSleep");
        }
    }

    /// <summary>
    /// After 60 seconds, it hands the sleep timeout back to the device setting that the spin states
    /// overrode.
    /// </summary>
    private IEnumerator ReenableSleep()
    {
        yield return new WaitForSeconds(60);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        yield return null;
    }

    public void SpinExp(int count)
    {
        StartCoroutine(DelayedDooberSpray(count));
    }

    /// <summary>
    /// Waits two end-of-frame points before emitting the spin doobers, so the spray starts after
    /// the frame in which SpinExp was called.
    /// </summary>
    private IEnumerator DelayedDooberSpray(int count)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

		SpinDooberEmitter.Emit(count, 0.2f, Rect.MinMaxRect(-50, 100, 50, 40));//random to make it look good
        yield return null;
    }

    /// <summary>
    /// Runs only under experiment "PiggyBank" and only when a PiggyBankLobbyLogic sits on this
    /// GameObject. A full bank gets no spray, only a refresh of its coin stack and image.
    /// </summary>
    public void SpinBetDoober(int count)
    {
        if (UserManager.Instance.GetExperiment("PiggyBank") == 1) {
            PiggyBankLobbyLogic bankLogic = gameObject.GetComponent<PiggyBankLobbyLogic>();
            if (bankLogic != null) {
                if (!bankLogic.IsPiggyBankFull()) {
                    if (gameObject.activeSelf) {
                        StartCoroutine(DelayedSpinBetDooberSpray(count));
                    }
                } else {
                    bankLogic.UpdateCoinStack();
                    bankLogic.UpdateCurrentPiggyBankImage();
                }
            }
        }
    }

    private IEnumerator DelayedSpinBetDooberSpray(int count)
    {
        yield return new WaitForEndOfFrame();

        // After the coins are emitted, the stack is refreshed and the piggy icon pulses: after a
        // 1-second delay it scales to 1.1 over 0.5 seconds and then back to 1 over 0.5 seconds.
        // Completing the previous pulse first keeps overlapping sprays from stacking their scale
        // changes.
        BetDooberEmitter.Emit(count, 0.2f, Rect.MinMaxRect(0, 0, 0, 0));

        PiggyBankLobbyLogic bankLogic = gameObject.GetComponent<PiggyBankLobbyLogic>();
        if (bankLogic != null) {
            bankLogic.UpdateCoinStack();
            if (BankPulseTween != null) {
                BankPulseTween.Complete();
            }
            BankPulseTween = HOTween.To(bankLogic.PiggyIcon.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.1f, 1.1f, 1.1f)).OnComplete(() => {
                HOTween.To(bankLogic.PiggyIcon.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)));
            }).Delay(1f));
        }

        yield return null;
    }

    Holoville.HOTween.Tweener BankPulseTween = null;

    public virtual void ShowMessage(string text)
    {
        if (MessageText == null) {
            return;
        }

        MessageText.text = text;
    }

    /// <summary>
    /// Shows the panels only when progressives are enabled for this machine; otherwise it actually
    /// hides them.
    /// </summary>
    public virtual void ShowProgressiveUI()
    {
        if (ProgressiveUI != null)
        {
            ProgressiveUI.SetActive(IsProgessiveEnabled);
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.SetActive(IsProgessiveEnabled);
        }
    }
    public virtual void HideProgressiveUI()
    {
        if (ProgressiveUI != null)
        {
            ProgressiveUI.SetActive(false);
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.SetActive(false);
        }
    }

    /// <summary>
    /// Raises a toaster only when the bet crosses the qualifying threshold. For example, with a
    /// minimum of 500, going from 400 to 600 shows the green toaster, while going from 600 to 800
    /// only refreshes the colours.
    /// </summary>
    public void ModifyProgressiveUI(double prevBet, double currBet)
    {
        if (!IsProgessiveEnabled)
        {
            return;
        }
        bool prevBetQualified = (prevBet >= ProgressiveMinQualifyingBet);
        bool currBetQualified = (currBet >= ProgressiveMinQualifyingBet);
        bool qualifyingBetStateNotChanged = (prevBetQualified == currBetQualified);
        ModifyProgressiveUI(!qualifyingBetStateNotChanged);
    }
    public void ModifyProgressiveUI(bool showToaster)
    {
        if (!IsProgessiveEnabled)
        {
            return;
        }

        // The qualification here is read from the user's stored BetAmount, not from any bet passed
        // in. Callers need that value updated before this call.
        var user = UserManager.Instance.User;
        bool betQualifies = (user.BetAmount >= ProgressiveMinQualifyingBet);
        if (betQualifies)
        {
            SetProgressiveUIColored();
            if (showToaster)
            {
                ShowGreenProgressiveToaster();
                HideRedProgressiveToaster();
            }
        }
        else
        {
            SetProgressiveUIRed();
            if (showToaster)
            {
                HideGreenProgressiveToaster();
                ShowRedProgressiveToaster(ProgressiveMinQualifyingBet);
            }
        }
    }
    /// <summary>
    /// Freezes live jackpot refreshes so they do not overwrite the win display.
    /// ResetProgressiveJackpotWin lifts the freeze. Without the GUI, onComplete runs at once.
    /// </summary>
    public void ShowProgressiveJackpotWin(Action onComplete)
    {
        PauseJackpotUpdates();
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.ShowProgressiveJackpotWin(onComplete);
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }

    Holoville.HOTween.Tweener JackpotTween;

    /// <summary>
    /// Counts the grand jackpot down from the last fetched value to 0, linearly, over the given
    /// time, by tweening JackpotTweenValue. If UpdateProgressiveUI has never run, the count starts
    /// from double.MaxValue.
    /// </summary>
    public void DrainJackpot(float time, Action onComplete) {
        if (JackpotTween != null) {
            JackpotTween.Kill();
            JackpotTween = null;
        }

        jackpotTweenValue = m_lastJackpot;

        JackpotTween = HOTween.To(this, time, new TweenParms().Prop("JackpotTweenValue", new Holoville.HOTween.Plugins.Core.PlugDouble(0.0)).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(() => {
            if (onComplete != null) {
                onComplete();
            }
        }));
    }

    double jackpotTweenValue = 0.0;
    /// <summary>
    /// Tweened by name ("JackpotTweenValue"). Every step rewrites the grand label and the jackpot
    /// GUI.
    /// </summary>
    public double JackpotTweenValue {
        get {
            return jackpotTweenValue;
        }
        set {
            jackpotTweenValue = value;
            if (GrandJackpot != null) {
                GrandJackpot.text = string.Format("{0:n0}", jackpotTweenValue);
            }
            if (MachineProgressiveJackpotGUI != null) {
                MachineProgressiveJackpotGUI.UpdateJackpot(jackpotTweenValue);
            }
        }
    }


    /// <summary>
    /// Unpauses only after the GUI has finished hiding its win display, so live values do not
    /// appear under the closing animation.
    /// </summary>
    public void ResetProgressiveJackpotWin(Action onComplete)
    {
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.HideProgressiveJackpotWin(() =>
            {
                UnPauseJackpotUpdates();
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
        else
        {
            UnPauseJackpotUpdates();
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    private bool m_progressiveJackpotsPaused = false;

    public void PauseJackpotUpdates()
    {
        m_progressiveJackpotsPaused = true;
    }

    public void UnPauseJackpotUpdates()
    {
        m_progressiveJackpotsPaused = false;
    }

    private double m_lastJackpot = double.MaxValue;

    /// <summary>
    /// Returns without fetching anything while paused. Otherwise it stores the grand value for
    /// DrainJackpot and writes the mini, major and grand amounts with thousands separators.
    /// </summary>
    public void UpdateProgressiveUI(string machineName)
    {
        if (m_progressiveJackpotsPaused)
        {
            return;
        }
        m_lastJackpot = UserManager.Instance.User.GetJackpot(machineName, "GrandJackpot");

        var user = UserManager.Instance.User;

        if (MiniJackpot != null)
        {
            MiniJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "MiniJackpot"));
        }
        if (MajorJackpot != null)
        {
            MajorJackpot.text = string.Format("{0:n0}", user.GetJackpot(machineName, "MajorJackpot"));
        }
        if (GrandJackpot != null)
        {
            GrandJackpot.text = string.Format("{0:n0}", m_lastJackpot);
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.UpdateJackpot(m_lastJackpot);
        }
    }

    /// <summary>
    /// Marks a non-qualifying bet. Authored colours are captured first, so SetProgressiveUIColored
    /// can restore them afterwards.
    /// </summary>
    public void SetProgressiveUIRed()
    {
        if (!IsProgessiveEnabled)
        {
            return;
        }

        CheckJackpotColors();
        if (MiniJackpot != null)
        {
            MiniJackpot.color = UnityEngine.Color.red;
        }
        if (MajorJackpot != null)
        {
            MajorJackpot.color = UnityEngine.Color.red;
        }
        if (GrandJackpot != null)
        {
            GrandJackpot.color = UnityEngine.Color.red;
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            // The GUI is tinted plain red or green rather than with a stored colour.
            MachineProgressiveJackpotGUI.JackpotAmount.color = UnityEngine.Color.red; //Don't use custom color, since GUI is only for grand
        }
    }
    public void SetProgressiveUIColored()
    {
        if (!IsProgessiveEnabled)
        {
            return;
        }

        CheckJackpotColors();
        if (MiniJackpot != null)
        {
            MiniJackpot.color = MiniJackpotColor;
        }
        if (MajorJackpot != null)
        {
            MajorJackpot.color = MajorJackpotColor;
        }
        if (GrandJackpot != null)
        {
            GrandJackpot.color = GrandJackpotColor;
        }
        if (MachineProgressiveJackpotGUI != null)
        {
            MachineProgressiveJackpotGUI.JackpotAmount.color = UnityEngine.Color.green;
        }
    }
    /// <summary>
    /// A colour equal to Color.clear counts as not yet captured and is copied from the label's
    /// current colour. Once captured, it is never replaced. That is why this must run before the
    /// labels are first turned red.
    /// </summary>
    public void CheckJackpotColors()
    {
        if (MiniJackpot != null && MiniJackpotColor == UnityEngine.Color.clear)
        {
            MiniJackpotColor = MiniJackpot.color;
        }
        if (MajorJackpot != null && MajorJackpotColor == UnityEngine.Color.clear)
        {
            MajorJackpotColor = MajorJackpot.color;
        }
        if (GrandJackpot != null && GrandJackpotColor == UnityEngine.Color.clear)
        {
            GrandJackpotColor = GrandJackpot.color;
        }
    }

    /// <summary>
    /// Requires RedProgressiveToasterBetText whenever the toaster exists. The toaster pops from
    /// scale 0.1 to 1 over 0.25 seconds.
    /// </summary>
    public void ShowRedProgressiveToaster(double minBet)
    {
        if (RedProgressiveToaster == null)
        {
            return;
        }

        RedProgressiveToaster.SetActive(true);
        RedProgressiveToasterBetText.text = "Min Bet: " + string.Format("{0:n0}", minBet);
        RedProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        HOTween.To(RedProgressiveToaster.transform, 0.25f,
            new TweenParms()
            .Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f))
            .Ease(Holoville.HOTween.EaseType.EaseOutQuad)
            );
    }
    public void HideProgressiveToasters(bool animate = true)
    {
        HideGreenProgressiveToaster(animate);
        HideRedProgressiveToaster(animate);
    }
    /// <summary>
    /// When animated, the toaster shrinks to 0.1 over 0.25 seconds and is deactivated in the
    /// completion callback. Otherwise it is shrunk and deactivated at once, so the next show starts
    /// from the same scale.
    /// </summary>
    public void HideRedProgressiveToaster(bool animate = true)
    {
        if (RedProgressiveToaster != null)
        {
            if (animate)
            {
                HOTween.To(RedProgressiveToaster.transform, 0.25f,
                    new TweenParms()
                    .Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f))
                    .Ease(Holoville.HOTween.EaseType.EaseInQuad)
                    .OnComplete(HideRedProgressiveToasterComplete)
                    );
            }
            else
            {
                RedProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                RedProgressiveToaster.SetActive(false);
            }
        }
    }
    private void HideRedProgressiveToasterComplete()
    {
        if (RedProgressiveToaster != null)
        {
            RedProgressiveToaster.SetActive(false);
        }
    }

    /// <summary>
    /// Same pop-in as the red toaster, without a bet label.
    /// </summary>
    public void ShowGreenProgressiveToaster()
    {
        if (GreenProgressiveToaster == null)
        {
            return;
        }

        GreenProgressiveToaster.SetActive(true);
        GreenProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        HOTween.To(GreenProgressiveToaster.transform, 0.25f,
            new TweenParms()
            .Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f))
            .Ease(Holoville.HOTween.EaseType.EaseOutQuad)
            );
    }
    /// <summary>
    /// Mirrors HideRedProgressiveToaster for the green toaster.
    /// </summary>
    public void HideGreenProgressiveToaster(bool animate = true)
    {
        if (GreenProgressiveToaster != null)
        {
            if (animate)
            {
                HOTween.To(GreenProgressiveToaster.transform, 0.25f, 
                    new TweenParms()
                    .Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f))
                    .Ease(Holoville.HOTween.EaseType.EaseInQuad)
                    .OnComplete(HideGreenProgressiveToasterComplete)
                    );
            }
            else
            {
                GreenProgressiveToaster.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                GreenProgressiveToaster.SetActive(false);
            }
        }
    }
    private void HideGreenProgressiveToasterComplete()
    {
        if (GreenProgressiveToaster != null)
        {
            GreenProgressiveToaster.SetActive(false);
        }
    }

    /// <summary>
    /// Idle and spin lights are always set opposite to each other. Both arrays must be assigned,
    /// because they are iterated without a null check.
    /// </summary>
    public void ShowIdleLights(bool value) {

        foreach (var light in IdleLights) {
            light.SetActive(value);
        }

        foreach (var light in SpinLights) {
            light.SetActive(!value);
        }
    }

    /// <summary>
    /// The tooltip lives under this object's parent, not under this object, so it would outlive
    /// this component unless destroyed here.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (BetTooltipInstance != null)
        {
            Destroy(BetTooltipInstance.gameObject);
            BetTooltipInstance = null;
        }

        ChallengeManager.Instance.OnChallengeProgress -= OnChallengeProgress;
        ChallengeManager.Instance.OnChallengeCompleted -= OnChallengeCompleted;
        ChallengeManager.Instance.OnChallengeRedeemed -= OnChallengeRedeemed;
    }

    /// <summary>
    /// The machine's exponent wins when it is positive, then the global one; when neither is
    /// positive, 0 is returned. The result is multiplier raised to that exponent. For example, a
    /// multiplier of 4 with an exponent of 0.5 gives 2 seconds.
    /// </summary>
    public static float GetRollupSecondsForMultiplier(double multiplier, SlotConfig config)
    {
        double exponent = 0;
        if (config != null && config.CreditRollupExponent > 0)
        {
            exponent = config.CreditRollupExponent;
        }

        if (exponent == 0 && GameConfig.Instance.ManagedGameConfig.CreditRollupExponent > 0)
        {
            exponent = GameConfig.Instance.ManagedGameConfig.CreditRollupExponent;
        }

        if (exponent == 0)
        {
            return 0;
        }

        return Mathf.Pow((float)multiplier, (float)exponent);
    }

    /// <summary>
    /// Opens the VIP dialog through UILogic at a fixed position, passing on the source and intro
    /// flag.
    /// </summary>
    public virtual VIPMemberDialog UIShowVIPMemberDialog(string source, bool showIntro = false)
    {
        return UI.ShowVIPMemberDialog(showIntro, new Vector3(-340, 220, 0), source);
    }

    /// <summary>
    /// Empty in the base class; subclasses override it to refresh their own VIP elements.
    /// </summary>
    public virtual void UpdateVIPUI(bool levelChanged = false)
    {
    }
}
