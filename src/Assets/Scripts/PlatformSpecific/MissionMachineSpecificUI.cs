/*
 * Drives the mission-themed slot machine HUD. It mirrors the active mission's progress as a bar, a
 * glow and a percentage, rolls the credit, win and secondary-resource counters with HOTween
 * tweens, and switches the spin button and bet label between modes. Init subscribes to the mission
 * manager's events, which OnDestroy removes, records the full-size bar dimensions and then calls
 * InitMission to pick the icon and seed progress. HOTween animates the Energy, MissionProgress,
 * MissionGlowAlpha and GameVolume properties by name, so their setters redraw or apply the value
 * on every tween step. Outside callers drive the daily-challenge widgets, the one-shot completion
 * and failure effects, and the fade-out coroutine.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MissionMachineSpecificUI : BaseMachineSpecificUI
{
  /// <summary>
  /// Full width and height of the progress sprite, captured in Init as the 100% size. The
  /// MissionProgress setter scales only the width, and a zero width leaves the bar untouched.
  /// </summary>
  protected Vector2 MissionProgressBarDimensions;
  protected Vector2 MissionProgressGlowDimensions;
  /// <summary>
  /// Target value from GetMissionData. While it is zero the displayed percentage stays at 0 instead
  /// of dividing by zero.
  /// </summary>
  protected double MissionGoal;
  /// <summary>
  /// Latches that let each effect be instantiated at most once per instance. HasFiredMissionVFX
  /// reports whether either has fired.
  /// </summary>
  protected bool m_hasFiredMissionCompletionVFX;
  protected bool m_hasFiredMissionFailureVFX;
  protected GameObject m_missionCompletionVFXInstance;
  protected GameObject m_missionFailureVFXInstance;
  [Header("UI (Mission-Specific)...")]
  public MultiStateImageButton SpinImageButton;
  public tk2dUIItem InfoButton;
  public tk2dUIItem LobbyButton;
  public tk2dTextMesh SecondaryResource;
  public Vector3 MissionIconScalingFactor = new Vector3(24f, 24f, 1f);
  public Vector3 MissionIconSymbolScalingFactor = new Vector3(10f, 10f, 1f);
  public tk2dTextMesh BetLabel;
  public tk2dTextMesh BetDisplayGrayText;
  [Header("Daily Challenges...")]
  public GameObject ChallengeContainer;
  public GameObject DailyChallengeContainer;
  public tk2dUIItem DailyChallenge;
  public tk2dTextMesh DailyChallengeCompleted;
  public tk2dTextMesh DailyChallengeTotal;
  public tk2dTextMesh DailyChallengeMinBet;
  public GameObject SpinButtonBlocker;
  [Header("Missions...")]
  public GameObject MissionProgressBar;
  public tk2dTextMesh MissionProgressPercent;
  public tk2dTextMesh MissionDescription;
  public tk2dTextMesh MissionKeepSpinning;
  public tk2dSprite MissionSprite;
  public tk2dSlicedSprite MissionProgressSprite;
  public tk2dSlicedSprite MissionProgressGlow;
  public GameObject MissionCompletionVFXPrefab;
  public GameObject MissionFailureVFXPrefab;
  public GameObject FreeMaxBetCompletionVFXPrefab;
  private SpecialOffer SpecialDeal;
  [Header("Other...")]
  public GameObject ParticleSystemNormal;
  public List<tk2dSprite> FadeOutOverlays;
  /// <summary>
  /// Moment the last progress tween finished. OnMissionProgress compares it with now to judge a
  /// glow fade that is still registered.
  /// </summary>
  protected DateTime lastUpdateCompleted = DateTime.MinValue;
  private double energy;
  protected float missionGlowAlpha;
  protected double missionProgress;
  /// <summary>
  /// Holds the glow fade-out that starts when a progress tween completes. It is cleared again when
  /// that fade finishes, so a non-null value means a fade is in flight.
  /// </summary>
  protected Tweener existingMissionBarGrow;
  protected Tweener existingMissionBarTween;

  /// <summary>
  /// HOTween tweens this property by the name "Energy" in UpdateSecondaryResource, so the setter
  /// reformats the label on every step.
  /// </summary>
  public double Energy
  {
    get
    {
      return energy;
    }
    set
    {
      energy = value;
      UpdateEnergyText(energy);
    }
  }

  /// <summary>
  /// Hides the mission widgets when no mission is active, so an empty bar is never shown. Energy is
  /// seeded through its setter, which writes the label immediately.
  /// </summary>
  private void Awake()
  {
    if (MissionManager.Instance.ActiveMission == null)
    {
      MissionSprite.gameObject.SetActive(false);
      MissionDescription.gameObject.SetActive(false);
      MissionProgressPercent.gameObject.SetActive(false);
      MissionProgressBar.SetActive(false);
    }
    if (SecondaryResource != null)
    {
      var configs = PlatformConstants.GetConfig<ResourceConfig>();
      if (configs != null)
      {
        Energy = UserManager.Instance.User.GetResource(configs.ResourceName).Count;
      }
    }
  }

  /// <summary>
  /// Removes the handlers added in Init so the mission manager stops calling into this destroyed
  /// component.
  /// </summary>
  protected override void OnDestroy()
  {
    base.OnDestroy();
    MissionManager.Instance.OnMissionProgress -= OnMissionProgress;
    MissionManager.Instance.OnMissionLimitUpdated -= OnMissionLimitUpdated;
  }

  public override string GetType()
  {
    return "Classic";
  }

  public void UpdateEnergyText(double energy)
  {
    if (SecondaryResource != null)
    {
      SecondaryResource.text = Util.CreditFormat(energy);
      SecondaryResource.Commit();
    }
  }

  /// <summary>
  /// An increase is animated over half a second through Energy. An equal or lower count is written
  /// straight into the label as unformatted text.
  /// </summary>
  public void UpdateSecondaryResource()
  {
    if (SecondaryResource != null)
    {
      var configs = PlatformConstants.GetConfig<ResourceConfig>();
      if (configs != null)
      {
        var newEnergy = UserManager.Instance.User.GetResource(configs.ResourceName).Count;
        // The current value is parsed back from the label text. For example, a label showing 1,000
        // and a new count of 1500 start a linear tween from energy to 1500.
        if (newEnergy > Util.ParseCreditFormat(SecondaryResource.text))
        {
          var TweenSeq = new Sequence();
          TweenSeq.Append(HOTween.To(this, 0.5f, new TweenParms().Prop("Energy", new PlugDouble(newEnergy)).Ease(EaseType.Linear)));
          TweenSeq.Play();
        }
        else
        {
          SecondaryResource.text = newEnergy.ToString();
        }
      }
    }
  }

  public override void Init()
  {
    base.Init();

    InfoButton.OnUp += UI.ShowHelpDialog;
    LobbyButton.OnUp += UI.GotoLobby;

    // when entering a standard series machine from the slot machine, make sure bet mux is 1
    UserManager.Instance.User.BetMultiplier = 1;

    var logic = (GameLogic)FindObjectOfType(typeof(GameLogic));
    var themeName = "None";
    if (logic != null && logic.CurrentSlotMachine != null && logic.CurrentSlotMachine.Config != null)
    {
      themeName = logic.CurrentSlotMachine.Config.Name;
    }

    var lobby = GameObject.FindObjectOfType<FacebookLobbyLogic>();
    if (lobby != null)
    {
      // The lambda calls UpdateCredits with default arguments, so a granted amount takes the
      // non-instant rollup path.
      lobby.OnCreditGrant += () =>
      {
        UpdateCredits(UserManager.Instance.User.Credits);
      };
    }

    MissionManager.Instance.OnMissionProgress += OnMissionProgress;
    MissionManager.Instance.OnMissionLimitUpdated += OnMissionLimitUpdated;

    // Must be read before InitMission sets MissionProgress, which resizes this sprite. Otherwise a
    // partial width would be taken as the full width.
    if (MissionProgressSprite != null)
    {
      MissionProgressBarDimensions = MissionProgressSprite.dimensions;
    }

    if (MissionProgressGlow != null)
    {
      MissionProgressGlowDimensions = MissionProgressGlow.dimensions;
    }

    InitMission();
  }

  /// <summary>
  /// Chooses the icon and the info-dialog art from the mission type. It then snaps progress to zero
  /// and animates it up to the saved progress.
  /// </summary>
  protected void InitMission()
  {
    var mission = MissionManager.Instance.ActiveMission;
    if (mission == null)
    {
      return;
    }

    var user = UserManager.Instance.User;
    var missionData = MissionManager.Instance.GetMissionData(user, mission);
    MissionGoal = missionData.Goal;
    MissionDescription.text = mission.GetDescription(missionData);
    var infoDialog = UI.DialogManager.CreateAndQueueDialog<MissionInfoDialog>("MissionInfoDialog", false);

    // Finds the art asset name of the target symbol in the machine config. It then searches the
    // sprite collections used under "SlotMachine" for one that contains a sprite of that name.
    if (mission.Type == "CollectSymbols")
    {
      var machineSlotConfig = FindObjectOfType<SimpleMachineRoot>().Logic.Config;
      string symbolArtAsset = string.Empty;

      foreach (var symbol in machineSlotConfig.Symbols)
      {
        if ((((CollectSymbolsMission)mission).Symbol) == (symbol.Name))
        {
          symbolArtAsset = symbol.ArtAsset;
          break;
        }
      }

      // One collection is yielded per sprite, so collections repeat, and the first one that
      // resolves the name wins.
      IEnumerable<tk2dSpriteCollectionData> collections = from sprite in (GameObject.Find("SlotMachine").GetComponentsInChildren<tk2dSprite>()) select sprite.Collection;

      tk2dSpriteCollectionData symbolCollection = null;
      foreach (var collection in collections)
      {
        if (collection.GetSpriteIdByName(symbolArtAsset) != (-1))
        {
          symbolCollection = collection;
          break;
        }
      }

      if (symbolCollection != null)
      {
        MissionSprite.SetSprite(symbolCollection, symbolArtAsset);
        MissionSprite.scale = MissionIconSymbolScalingFactor;
        infoDialog.Init(MissionDescription.text, symbolArtAsset, symbolCollection);
      }
      else // couldn't find symbol asset for a variety of reasons, use generic "any symbol" icon
      {
        // The fallback icon depends on whether only winning symbols count, and the info dialog
        // gets no collection.
        MissionSprite.scale = MissionIconScalingFactor;
        if (((CollectSymbolsMission)mission).OnlyOnWin)
        {
          MissionSprite.SetSprite("WinSymbols");
          infoDialog.Init(MissionDescription.text, "WinSymbols", null);
        }
        else
        {
          MissionSprite.SetSprite(mission.Type);
          infoDialog.Init(MissionDescription.text, mission.Type, null);
        }
      }
    }
    else
    {
      string type = mission.Type;
      // WinCredits missions limited to free spins or the bonus get dedicated icon names. Any other
      // During value keeps the name "WinCredits".
      if (mission.Type == "WinCredits")
      {
        var winCreditsMission = mission as WinCreditsMission;
        switch(winCreditsMission.During)
        {
          case WinCreditsMission.DuringType.FreeSpin:
            type = "FreespinWin";
            break;
          case WinCreditsMission.DuringType.Bonus:
            type = "BonusWin";
            break;
        }
      }
      MissionSprite.SetSprite(type);
      infoDialog.Init(MissionDescription.text, type, null);
    }

    // Resetting to zero makes the following tween grow the bar from empty up to the stored
    // progress.
    this.MissionProgress = 0;
    OnMissionProgress(mission, 0, MissionManager.Instance.GetProgress(user, mission));
    
    if (MissionProgressGlow != null)
    {
      // The glow starts fully transparent before it is shown; OnMissionProgress then fades it in.
      this.MissionGlowAlpha = 0;
      this.MissionProgressGlow.gameObject.SetActive(true);
    }
  }

  protected void OnMissionLimitUpdated(Mission activeMission, Engine.MissionData missionData)
  {
    MissionDescription.text = activeMission.GetDescription(missionData);
  }

  /// <summary>
  /// For example, with a goal of 200 and newProgress of 50: after a 0.5 s delay the glow fades to
  /// alpha 1 over 0.2 s while MissionProgress tweens to 50 over 1 s, leaving the bar at 25%. On
  /// completion the glow fades back to 0 over 0.5 s. FreeMaxBet missions skip the delay.
  /// </summary>
  protected void OnMissionProgress(Mission mission, double prevProgress, double newProgress)
  {
    if (this.existingMissionBarGrow != null)
    {
      // If a fade is still registered two or more seconds after the last completion, the call
      // returns and the new progress is not animated. A fresher fade is killed so the new glow-in
      // does not fight it.
      if ((DateTime.UtcNow - lastUpdateCompleted).TotalSeconds >= 2.0f)
      {
        // then we're in a weird state and did not complete the bar growing animation correctly. just let it be
        return;
      }

      HOTween.Kill(this.existingMissionBarGrow);
      this.existingMissionBarGrow = null;
    }

    float delay = 0.5f;
    if (mission is FreeMaxBetMission)
    {
      delay = 0.0f;
    }

    // The false argument makes the alpha target absolute rather than relative to the current
    // value.
    HOTween.To(this, 0.2f, new TweenParms().Delay(delay).Prop("MissionGlowAlpha", 1f, false));
    this.existingMissionBarTween = HOTween.To(this, 1f, new TweenParms().Delay(delay).Prop("MissionProgress", new PlugDouble(newProgress)).OnComplete(() =>
    {
      existingMissionBarGrow = null;
      lastUpdateCompleted = DateTime.UtcNow;
      this.existingMissionBarGrow = HOTween.To(this, 0.5f, new TweenParms().Prop("MissionGlowAlpha", 0f, false).OnComplete(() =>
      {
        existingMissionBarGrow = null;
      }));
    }));
  }

  /// <summary>
  /// Runs at most once per instance. For a FreeMaxBet mission only its own prefab is used, and if
  /// that prefab is missing nothing spawns but the latch is still set. Returns the stored instance,
  /// which may be null or may be the one from an earlier call.
  /// </summary>
  public GameObject FireMissionCompletionVFX()
  {
    if (!m_hasFiredMissionCompletionVFX && MissionCompletionVFXPrefab != null && this != null && this.gameObject != null && this.transform != null)
    {
      m_hasFiredMissionCompletionVFX = true;

      if (MissionManager.Instance.ActiveMission is FreeMaxBetMission)
      {
        if (FreeMaxBetCompletionVFXPrefab != null)
        {
          this.m_missionCompletionVFXInstance = Util.InstantiateOnParent(FreeMaxBetCompletionVFXPrefab, this.transform);
        }
      }
      else
      {
        this.m_missionCompletionVFXInstance = Util.InstantiateOnParent(MissionCompletionVFXPrefab, this.transform);
      }
    }

    return this.m_missionCompletionVFXInstance;
  }

  public bool HasFiredMissionVFX()
  {
    return m_hasFiredMissionCompletionVFX || m_hasFiredMissionFailureVFX;
  }

  /// <summary>
  /// The fired latch stays set, so a later FireMissionCompletionVFX call will not spawn a new
  /// instance.
  /// </summary>
  public void DestroyMissionCompletionVFX()
  {
    if (m_missionCompletionVFXInstance != null)
    {
      GameObject.Destroy(m_missionCompletionVFXInstance);
    }
  }

  public void FireMissionFailureVFX()
  {
    if (!m_hasFiredMissionFailureVFX && MissionFailureVFXPrefab != null && this != null && this.gameObject != null && this.transform != null)
    {
      m_hasFiredMissionFailureVFX = true;
      this.m_missionFailureVFXInstance = Util.InstantiateOnParent(MissionFailureVFXPrefab, this.transform);
    }
  }

  public void DestroyMissionFailureVFX()
  {
    if (m_missionFailureVFXInstance != null)
    {
      GameObject.Destroy(m_missionFailureVFXInstance);
    }
  }

  public void ShowMissionKeepSpinningText()
  {
    if (MissionKeepSpinning != null && MissionKeepSpinning.gameObject != null && !MissionKeepSpinning.gameObject.activeSelf)
    {
      MissionKeepSpinning.gameObject.SetActive(true);
    }
  }

  public float MissionGlowAlpha
  {
    get
    {
      return missionGlowAlpha;
    }
    set
    {
      missionGlowAlpha = value;
      if (MissionProgressGlow != null)
      {
        MissionProgressGlow.color = new Color(1, 1, 1, value);
      }
    }
  }

  /// <summary>
  /// The fraction is progress divided by goal and is not clamped. For example, progress 50 of goal
  /// 200 gives 0.25, so a 400-wide bar becomes 100 wide and the label reads "25%".
  /// </summary>
  public double MissionProgress
  {
    get
    {
      return missionProgress;
    }
    set
    {
      missionProgress = value;

      float percent = 0.0f;
      if (MissionGoal != 0)
      {
        percent = (float)(missionProgress / MissionGoal);
      }

      if (MissionProgressBarDimensions.x > 0)
      {
        MissionProgressSprite.dimensions = new Vector2(MissionProgressBarDimensions.x * percent, MissionProgressBarDimensions.y);
        if (MissionProgressGlow != null)
        {
          MissionProgressGlow.dimensions = new Vector2(MissionProgressGlowDimensions.x * percent, MissionProgressGlowDimensions.y);
        }
      }

      if (MissionProgressPercent != null)
      {
        float percentInt = percent * 100;
        // Whole percentages show no decimals; anything else shows two. For example, 1 of 3 gives
        // 33.333…, displayed as "33.33%".
        string format = Math.Round(percentInt) == percentInt ? "{0:N0}%" : "{0:N2}%";
        MissionProgressPercent.text = string.Format(format, percentInt);
        MissionProgressPercent.Commit();
      }
    }
  }

  /*
   * Handlers for updating credits, win and bet
   */
  public override void UpdateCredits(double value, bool instant = false, bool UseBetAmount = false)
  {
    // Finishing the running tween first lands Credits on its previous target, so the delta below
    // is measured from that value.
    if (CreditTween != null)
    {
      CreditTween.Complete();
      CreditTween = null;
    }

    double betAmount = UserManager.Instance.User.BetAmount;
    double delta = value - this.Credits;
    double baseNumSpins = delta / betAmount;
    // Caps the roll at about ten bets. For example, with a bet of 100 and a delta of 5000 the
    // ratio is 50, so the speed becomes 500 per second.
    if (baseNumSpins > 10)
    {
      betAmount = delta / 10;
    }

    if (UseBetAmount || instant)
    {
      // A decrease or an instant update snaps the value. An increase uses the multiplier-based
      // rollup time when it is positive, otherwise a speed-based tween at betAmount credits per
      // second.
      if (value < this.Credits || instant)
      {
        this.Credits = value;
      }
      else
      {
        float rollupSeconds = GetRollupSecondsForMultiplier(delta / UserManager.Instance.User.BetAmount, SlotConfig);
        if (rollupSeconds > 0.0f)
        {
          CreditTween = HOTween.To(this, rollupSeconds, new TweenParms().Prop("Credits", new PlugDouble(value)).Ease(EaseType.Linear));
        }
        else
        {
          CreditTween = HOTween.To(this, (float)betAmount, new TweenParms().Prop("Credits", new PlugDouble(value)).SpeedBased());
        }
      }
    }
    else
    {
      // The duration grows with the delta and is capped. For example, a delta of 120000 gives 5 +
      // 2 = 7 seconds, and a delta of 600000 gives 15, which is capped to 10.
      baseNumSpins = 5 + delta / 60000;
      if (baseNumSpins > 10)
      {
        baseNumSpins = 10;
      }
      
      CreditTween = HOTween.To(this, (float)baseNumSpins, new TweenParms().Prop("Credits", new PlugDouble(value)).Ease(EaseType.Linear));
    }
  }

  public override void CompleteUpdateCredits()
  {
    if (this.CreditTween != null)
    {
      this.CreditTween.Complete();
    }
  }

  /// <summary>
  /// With delta set, the value is added to the current Win after the running tween completes. A
  /// decrease or an instant update snaps Win. Otherwise the multiple of the bet chooses a rollup
  /// time for UpdateWinManual, which receives the same value and delta and recomputes the same
  /// final win.
  /// </summary>
  public override void UpdateWin(double value, bool delta = false, bool instant = false)
  {
    if (WinTween != null)
    {
      WinTween.Complete();
    }

    double finalWin = 0;

    if (!delta)
    {
      finalWin = value;
    }
    else
    {
      finalWin = Win + value;
    }

    this.WinAmount = finalWin;

    if (finalWin < Win || instant)
    {
      Win = finalWin;
    }
    else
    { 
      double numSpins = finalWin / UserManager.Instance.User.BetAmount;
      float rollupSeconds = GetRollupSecondsForMultiplier(numSpins, SlotConfig);
      UpdateWinManual(value, delta, instant, rollupSeconds);
    }
  }

  /// <summary>
  /// A positive manualTime gives a linear tween of that length. Otherwise the tween is speed-based,
  /// and its speed derives from the bet.
  /// </summary>
  public override void UpdateWinManual(double value, bool delta = false, bool instant = false, float manualTime = 0)
  {
    if (WinTween != null)
    {
      WinTween.Complete();
    }

    double finalWin = 0;
    if (!delta)
    {
      finalWin = value;
    }
    else
    {
      finalWin = Win + value;
    }
    WinAmount = finalWin;
    
    if (manualTime > 0)
    {
      WinTween = new Sequence();
      WinTween.Append(HOTween.To(this, manualTime, new TweenParms().Prop("Win", new PlugDouble(finalWin)).Ease(EaseType.Linear)));
      WinTween.Play();
    }
    else
    {
      // special case. if the win is more than 1.5x the bet, have the rollup to stop at the 1.5x-ish mark instead of being the original rollup speed.
      var betAmount = UserManager.Instance.User.BetAmount;
      var multiplier = finalWin / betAmount;
      // For example, with a bet of 100 and a final win of 600 the multiplier is 6, so the speed
      // becomes 400 per second and the roll lasts 1.5 s. A win of 120 keeps 100 per second and
      // takes 1.2 s.
      if (multiplier > 1.5)
      {
        betAmount = finalWin / 1.5;
      }

      var uxConfig = PlatformConstants.GetConfig<UXConfig>();
      // VariableWinSpeed restores the plain bet as the speed, so the duration scales with the win
      // size.
      if (uxConfig != null && uxConfig.VariableWinSpeed)
      {
        betAmount = UserManager.Instance.User.BetAmount;
      }

      WinTween = new Sequence();
      WinTween.Append(HOTween.To(this, (float)betAmount, new TweenParms().Prop("Win", new PlugDouble(finalWin)).SpeedBased()));
      WinTween.Play();
    }
  }

  public override void CompleteUpdateWin()
  {
    if (this.WinTween != null)
    {
      this.WinTween.Complete();
    }
  }

  public override void UpdateCreditText(double credits)
  {
    CreditDisplay.text = Util.CreditFormat(credits);
    CreditDisplay.Commit();
  }

  public override void UpdateWinText(double win)
  {
    WinDisplay.text = Util.CreditFormat(win);
    WinDisplay.Commit();
  }

  public override void UpdateBetText(double bet)
  {
    string currencyFormat = Util.CreditFormat(bet);
    BetDisplay.text = currencyFormat;
    BetDisplay.Commit();
  }

  /// <summary>
  /// Every state first hides all spin-button texts. The states map to image indices 0 (default), 1
  /// (autospin) and 2 (free spins). An unknown state only hides the texts.
  /// </summary>
  public override void SetSpinButtonState(string state, string freeSpinText = "")
  {
    AutoSpinTextObject.SetActive(false);
    if (FreeSpinButtonText != null)
    {
      FreeSpinButtonText.gameObject.SetActive(false);
    }
    SpinTextObject.SetActive(false);

    switch (state)
    {
      case SPIN_BUTTON_STATE_DEFAULT:
        StartReenableSleep();
        SpinImageButton.SetState(0);
        BetLabel.text = "BET >>";
        string currencyFormat = Util.CreditFormat(this.Bet);
        BetDisplay.text = currencyFormat;
        if (BetDisplayGrayText != null)
          BetDisplayGrayText.text = "0,000,000";
        // Removing the handler before adding it keeps exactly one lobby handler registered across
        // repeated calls.
        LobbyButton.OnUp -= UI.GotoLobby;
        LobbyButton.OnUp += UI.GotoLobby;
        break;
      case SPIN_BUTTON_STATE_FREESPIN:
        if (FreeSpinButtonText != null)
        {
          FreeSpinButtonText.gameObject.SetActive(true);
          FreeSpinButtonText.text = freeSpinText;
          FreeSpinButtonText.Commit();
        }
        CancelReenableSleep();
        // Keeps the screen awake during free spins and autospins. The free-spin state also leaves
        // the lobby handler removed, so the lobby button does nothing.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SpinImageButton.SetState(2);
        BetLabel.text = "FREE SPINS";
        BetDisplay.text = freeSpinText;
        if (BetDisplayGrayText != null)
          BetDisplayGrayText.text = "0,000";
        LobbyButton.OnUp -= UI.GotoLobby;
        break;
      case SPIN_BUTTON_STATE_AUTOSPIN:
        CancelReenableSleep();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SpinImageButton.SetState(1);
        BetLabel.text = "BET >>";
        string currency = Util.CreditFormat(this.Bet);
        BetDisplay.text = currency;
        if (BetDisplayGrayText != null)
          BetDisplayGrayText.text = "0,000,000";
        LobbyButton.OnUp -= UI.GotoLobby;
        LobbyButton.OnUp += UI.GotoLobby;
        break;
    }
  }

  /// <summary>
  /// Shows the daily container in place of the general one and rebinds the click handler once. It
  /// then hides the daily container when the completed count reaches the required number, for
  /// example 3 of 3.
  /// </summary>
  public void UpdateDailyChallenges()
  {
    if (ChallengeContainer != null && DailyChallengeContainer != null)
    {
      UpdateDailyMinBetText(UserManager.Instance.User.BetAmount);

      int numChallengesCompleted = ChallengeManager.Instance.GetCompletedRepeatableChallenges(UserManager.Instance.User);
      int totalDailyChallenges = GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;

      ChallengeContainer.SetActive(false);
      DailyChallengeContainer.SetActive(true);
      DailyChallenge.OnClick -= DailyChallengeOnClick;
      DailyChallenge.OnClick += DailyChallengeOnClick;
      DailyChallengeCompleted.text = numChallengesCompleted + string.Empty;
      DailyChallengeTotal.text = "/" + totalDailyChallenges;

      if (numChallengesCompleted >= totalDailyChallenges)
      {
        DailyChallengeContainer.SetActive(false);
      }
    }
  }

  public void HideDailyChallenges()
  {
    if (DailyChallengeContainer != null)
    {
      DailyChallengeContainer.SetActive(false);
    }
  }

  /// <summary>
  /// Shows the first active challenge's first minimum bet only while the new bet is below it, and
  /// otherwise clears the text.
  /// </summary>
  public void UpdateDailyMinBetText(double newBet)
  {
    var firstActiveChallenge = ChallengeManager.Instance.GetFirstActiveChallenge(UserManager.Instance.User);
    if (firstActiveChallenge != null && DailyChallengeMinBet != null)
    {
      var minBetControlPoint = firstActiveChallenge.MinBets[0];
      if (newBet < minBetControlPoint)
      {
        DailyChallengeMinBet.text = "Min Bet: " + firstActiveChallenge.MinBets[0];
      }
      else
      {
        DailyChallengeMinBet.text = string.Empty;
      }
    }
  }

  private void DailyChallengeOnClick()
  {
    ChallengeManager.Instance.InitChallengeDialog(UI, null, "ClassicMachineSpecificUI");
  }

  /// <summary>
  /// Wraps the global AudioListener volume so HOTween can tween it by property name.
  /// </summary>
  public float GameVolume
  {
    get { return AudioListener.volume; }
    set { AudioListener.volume = value; }
  }

  public float FadeOutTime { get; set; }
  
  /// <summary>
  /// A coroutine to be started with StartCoroutine. It fades every overlay to black and the volume
  /// to zero over fadeOutTime, then waits an extra 0.1 s. It then queues restoring the starting
  /// volume. When all audio is muted the volume is neither tweened nor restored.
  /// </summary>
  public IEnumerator BeginFadeOut(float fadeOutTime = 0.5f)
  {
      FadeOutTime = fadeOutTime;
      if (FadeOutOverlays != null && FadeOutOverlays.Count > 0)
      {
          foreach (tk2dSprite FadeOutOverlay in FadeOutOverlays)
          {
              FadeOutOverlay.gameObject.SetActive(true);
              HOTween.To(FadeOutOverlay, fadeOutTime, new TweenParms().Prop("color", Color.black).Ease(EaseType.Linear));
          }
      }
      

      bool audioEnabled = !UserManager.Instance.User.MuteAll;
      float startVolume = AudioListener.volume;

      if (audioEnabled)
      {
          HOTween.To(this, fadeOutTime, new TweenParms().Prop("GameVolume", 0).Ease(EaseType.Linear));
      }

      yield return new WaitForSeconds(fadeOutTime + 0.1f);

      if (audioEnabled)
      {
          UnityRunner.Instance.QueueAction(() =>
          {
              AudioListener.volume = startVolume;
          });
      }
  }

  public override void SetBetButtonStates(bool enabled)
  {
    // Toggles the add and subtract buttons together, and only when both are linked.
    if (this.BetAddButton != null && this.BetSubtractButton != null)
    {
      this.BetAddButton.gameObject.SetActive(enabled);
      this.BetSubtractButton.gameObject.SetActive(enabled);
    }
    else
    {
      Debug.LogWarning("setting the bet button states to: " + enabled + " but the buttons are not linked to the machineSpecificUI!") ;
    }
  }

}
