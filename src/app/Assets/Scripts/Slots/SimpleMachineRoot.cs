/*
 * Runs one slot-machine scene. Start loads the main machine config, preferring a "_config_new"
 * asset over "_config". It applies bet overrides, picks a variant index, loads each secondary
 * machine's config, builds SlotLogic from them and binds views to logic machines by list index.
 * InitUI then hooks UI events to the handlers here: a spin press goes through OnSpin, which asks
 * Logic for a spin and hands the result to the current view, and that view's OnIdle event brings
 * control back to OnMachineIdle for saving and autospin. LastSpinResult, AutoSpinning and
 * BetSoundIndex are shared across these handlers, and DestroyUI unhooks what InitUI hooked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Engine.Config;
using UnityEngine;
using UnityEngine.SceneManagement;

// This is the general "machine" root class. It manages the logic and the
// root machine view, using composition to approximate inheritence
// by selectively chooseing which methods to call based on the machine config
public class SimpleMachineRoot : MonoBehaviour
{
    /// <summary>
    /// View for the primary machine. GetMachineViewForMachine checks it before any secondary view,
    /// and OnSpin compares the spinning view to it to decide whether the spin cost is shown in the
    /// credits display.
    /// </summary>
    [SerializeField] public SimpleMachineView MainMachineView;

    /// <summary>
    /// Filled in the inspector, then replaced in Start by only the entries whose config loaded.
    /// Index i here therefore lines up with Logic.SecondaryMachines[i], which is built from this
    /// same list in the same order.
    /// </summary>
    [SerializeField] public List<SecondaryMachine> SecondaryMachines;

    /// <summary>
    /// Looked up by case-insensitive object name in FindTransition; all of them are hidden in Awake
    /// and again in Start.
    /// </summary>
    [SerializeField] public SimpleTransition[] Transitions;

    [Serializable]
    public class SecondaryMachine
    {
        /// <summary>
        /// Appended to MachineName to build asset names, first with "_" and the variant, then bare
        /// as a fallback. For example, MachineName "Gold", suffix "_bonus" and variant 2 try
        /// "Gold_bonus_2" and then "Gold_bonus".
        /// </summary>
        public string ConfigSuffix;
        /// <summary>
        /// Start calls Init on it with the logic machine at the same index and then deactivates it.
        /// A loaded config whose View is null is logged as an error and skipped.
        /// </summary>
        public SimpleMachineFeature View;
        /// <summary>
        /// Set in Start rather than serialized; an entry whose config stays null is dropped from
        /// SecondaryMachines.
        /// </summary>
        public MachineConfig Config { get; set; }
    }

    [Serializable]
    public class WinAnimation
    {
        public GameObject Prefab;
        public float Duration;
    }

    [SerializeField] public WinAnimation BigWinAnimation;
    [SerializeField] public WinAnimation MegaWinAnimation;
    [SerializeField] public WinAnimation UltraWinAnimation;
    [SerializeField] public WinAnimation BonusWinAnimation;
    [SerializeField] public WinAnimation MiniJackpotWinAnimation;
    [SerializeField] public WinAnimation MajorJackpotWinAnimation;
    [SerializeField] public WinAnimation GrandJackpotWinAnimation;
    /// <summary>
    /// Instantiated by StartPreSpinAnimation and destroyed after 3.5 seconds, only for a timed
    /// FreeMaxBetMission.
    /// </summary>
    [SerializeField] public GameObject StartSessionVFX;
    /// <summary>
    /// Created in Start for MachineName. OnSpin calls Stop on it when a press only skips an
    /// animation instead of spinning.
    /// </summary>
    public SimpleSound Sound { get; protected set; }
    public AudioSource AudioSource;

    /// <summary>
    /// When non-empty and the machine is not in free spin, OnSpin uses this as the spin button
    /// state in place of "autospin" or "default".
    /// </summary>
    public string ButtonStateOverride { get; set; }

    /// <summary>
    /// Assigned only in InitUI's branch that uses the older TournamentWindow, not when the prefab
    /// tournament window is created.
    /// </summary>
    public bool CanShowTournamentUI { get; private set; }

    /// <summary>
    /// Built in Start from the main and secondary configs. The handlers here dereference it, so
    /// they need Start to have run to that point.
    /// </summary>
    public SlotLogic Logic { get; set; }

    /// <summary>
    /// Found in the scene by Start. DestroyUI unhooks its events and then sets it to null.
    /// </summary>
    public UILogic UI { get; protected set; }

    protected User User { get; set; }

    /// <summary>
    /// Result of the latest Logic.Spin and null before the first spin. Other methods read it to
    /// tell whether the previous machine is still animating, to show spin counts on the button and
    /// to choose the autospin delay.
    /// </summary>
    protected FeatureActionResult LastSpinResult { get; set; }

    /// <summary>
    /// Created in InitUI from UI.YoloTournamentWindowPrefab and destroyed in DestroyUI.
    /// </summary>
    protected YoloTournamentWindow tournamentWindow { get; set; }

    /// <summary>
    /// Set by SetupProgressiveJackpots; while true, FixedUpdate refreshes the progressive UI on
    /// every physics step.
    /// </summary>
    public bool IsProgressive { get; private set; }

    /// <summary>
    /// True from spin button down until up. Together with LastSpinClick it lets HeldSpinTimeElapsed
    /// tell a hold from a tap.
    /// </summary>
    private bool SpinDown { get; set; }

    /// <summary>
    /// 1-based position of the current bet in the level's bet list. It picks the numbered bet sound
    /// file and is clamped to 1..maxBets in OnBetChanged.
    /// </summary>
    private int BetSoundIndex { get; set; }

    /// <summary>
    /// Set when a held spin turns into autospin. While true, each OnMachineIdle schedules another
    /// spin; StopAutospin clears it, and so does a spin that changes machine back to the primary.
    /// </summary>
    private bool AutoSpinning { get; set; }

    /// <summary>
    /// Time.time of the latest spin press, compared in HeldSpinTimeElapsed.
    /// </summary>
    private float LastSpinClick { get; set; }

    /// <summary>
    /// Name of the last bet handler that ran. Each handler sets it before calling Logic.AdjustBet,
    /// so OnBetChanged can choose an ascending or descending sound.
    /// </summary>
    private string RecentBetButtonPressed { get; set; }

    /// <summary>
    /// Scaled and shifted together with MainMachineView in AdjustUIForTournaments.
    /// </summary>
    [SerializeField] public List<GameObject> ObjectsToScale;

    /// <summary>
    /// AdjustUIForTournaments reads the two Tournaments values as the ends of an aspect-ratio
    /// interpolation.
    /// </summary>
    [SerializeField] public ScaleOptions Scales;

    [Serializable]
    public class ScaleOptions
    {
        public float FourByThreeNoTournaments = 1f;
        public float FourByThreeTournaments = .8f;
        public float SixteenByNineNoTournaments = 1f;
        public float SixteenByNineTournaments = .8f;
    }

    public string MachineName { get; private set; }
    /// <summary>
    /// Source faded out by the next crossfade. It starts null, so the first crossfade only fades
    /// the new source in.
    /// </summary>
    private AudioSource CurrentMusic { get; set; }
    private AudioSource NextMusic { get; set; }
    /// <summary>
    /// Guards CrossfadeTo: a request made while a fade is running is dropped, not queued.
    /// </summary>
    private bool IsCrossfading { get; set; }

    /// <summary>
    /// Created fresh in each Start and cleared by ReturningToPrimary.
    /// </summary>
    public CrossFeatureStateContainer CFStateContainer { get; set; }

    /// <summary>
    /// True while the pre-spin VFX coroutine is waiting. OnSpin ignores presses during that time.
    /// </summary>
    private bool StartVFXActive { get; set; }
    /// <summary>
    /// Set once the pre-spin VFX has run, so it plays at most once per Start.
    /// </summary>
    private bool StartVFXCompleted { get; set; }

    /// <summary>
    /// The view whose OnIdle is currently subscribed. OnSpin unsubscribes it before subscribing the
    /// next view, so one view never holds two subscriptions.
    /// </summary>
    private SimpleMachineFeature CurrentFeatureView { get; set; }

    /// <summary>
    /// Hides every transition before the first frame. The null check covers an unassigned array.
    /// </summary>
    private void Awake()
    {
        // Hide all windows by default
        if (Transitions != null)
        {
            foreach (var transition in Transitions)
            {
                transition.gameObject.SetActive(false);
            }
        }
    }

    // Use this for initialization
    public virtual void Start()
    {
        // Assigned from either config format below; every later step in Start changes this one
        // object.
        SlotConfig mainConfig;

        // Paired with "Machine_StartComplete", which is sent only if Start reaches its end.
        StatsManager.Instance.QuickEvent("Machine_Started");

        // Reset so the pre-spin VFX can play again for this machine.
        StartVFXActive = false;
        StartVFXCompleted = false;

        // This can be loaded from a scene; don't load it twice
        UI = FindObjectOfType<UILogic>();
        // Returning here leaves Logic, Sound and all UI wiring unset, since everything below
        // depends on UI.
        if (UI == null)
        {
            Debug.LogError("Failed to find UILogic in SimpleMachineRoot");
            return;
        }

        // LoadTarget supplies MachineName, which every asset name in Start is built from.
        var loadTarget = FindObjectOfType<LoadTarget>();
        if (loadTarget == null)
        {
            Debug.LogError("Failed to find LoadTarget in SimpleMachineRoot");
            return;
        }

        MissionUtil.ResetCurrentEnergyCost();

        CFStateContainer = new CrossFeatureStateContainer();

        MachineName = loadTarget.MachineName;

        User = UserManager.Instance.User;

        Sound = new SimpleSound(MachineName);

        // Hide everything
        foreach (var transition in Transitions)
        {
            if (transition.gameObject.activeInHierarchy)
            {
                transition.gameObject.SetActive(false);
            }
        }

        // Both assets are looked up. "_config_new" wins when present and is parsed as
        // SingleLineSlotConfig with duplicate loss results allowed; otherwise "_config" is parsed
        // as a plain SlotConfig.
        TextAsset files = TryLoadConfig(MachineName + "_config");
        TextAsset configNew = TryLoadConfig(MachineName + "_config_new");

        if (configNew != null)
        {
            using (var stream = new MemoryStream(configNew.bytes))
            {
                var config = new SingleLineSlotConfig(stream);
                config.AllowDuplicateResultsForLosses = true;

                mainConfig = config;
            }
        }
        else
        {
            using (Stream stream = new MemoryStream(files.bytes))
            {
                var config = new SlotConfig(stream);

                mainConfig = config;
            }
        }

        // The game-config override is matched on the config's Name, not MachineName. The active
        // mission's bets are applied after it, so they take precedence when both exist.
        if (GameConfig.Instance.MachineBets != null)
        {
            var overrideBets = GameConfig.Instance.MachineBets.FirstOrDefault
                (m => m.Name == mainConfig.Name);
            if (overrideBets != null && overrideBets.Bets != null)
            {
                mainConfig.OverrideBets(overrideBets.Bets);
            }
        }

        if (MissionManager.Instance.ActiveMission != null)
        {
            mainConfig.OverrideBets(MissionManager.Instance.ActiveMission.Bets);
        }

        // Experiment key shared with the secondary configs below. For example, a config Name
        // "Gold" gives "MachineGold".
        string machineExperiment = "Machine" + mainConfig.Name;
        // Three branches choose the variant. When DDEcon is not Off, variant 1 is forced; this
        // branch does not touch MechanicWeightVariants or SuperSymbolVariants. When the config has
        // more than one variant, experiments choose it. Otherwise variant 0 is used.
        if (UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off)
        {
            // NEW VARIANTS
            mainConfig.SymbolVariants.SetVariant(1);
            mainConfig.LayoutVariants.SetVariant(1);
            mainConfig.AnticipationVariant.SetVariant(1);

            // OLD VARIANTS (Still ship with this until this feature becomes default).
            if (mainConfig.HypeVariant != null)
            {
                mainConfig.HypeVariant.SetVariant(1);
            }

            var singleLineSlotConfig = mainConfig as SingleLineSlotConfig;
            if (singleLineSlotConfig != null)
            {
                singleLineSlotConfig.PayoutConfigs.SetVariant(1);
                singleLineSlotConfig.LossConfigVariants.SetVariant(1);
            }
            mainConfig.PayoutVariants.SetVariant(1);
        }
        else if (mainConfig.MachineVariants > 1)
        {
            // The machine-specific experiment is checked second, so it wins. For example,
            // GlobalRTPBalance 2 with MachineGold 1 gives 1; neither experiment gives 0.
            var instance = UserManager.Instance;
            var machineVariant = 0;
            if (instance.HasExperiment("GlobalRTPBalance"))
            {
                machineVariant = instance.GetExperiment("GlobalRTPBalance");
            }

            if (instance.HasExperiment(machineExperiment))
            {
                machineVariant = instance.GetExperiment(machineExperiment);
            }

            mainConfig.SymbolVariants.SetVariant(machineVariant);
            mainConfig.LayoutVariants.SetVariant(machineVariant);
            mainConfig.AnticipationVariant.SetVariant(machineVariant);
            mainConfig.MechanicWeightVariants.SetVariant(machineVariant);
            mainConfig.SuperSymbolVariants.SetVariant(machineVariant);

            if (mainConfig.HypeVariant != null)
            {
                mainConfig.HypeVariant.SetVariant(machineVariant);
            }

            // Payout and loss variant sets exist only on SingleLineSlotConfig, so they are set
            // through a cast that is null for plain configs.
            var machineWithPayout = mainConfig as SingleLineSlotConfig;
            if (machineWithPayout != null)
            {
                machineWithPayout.PayoutConfigs.SetVariant(machineVariant);
                machineWithPayout.LossConfigVariants.SetVariant(machineVariant);
            }

            mainConfig.PayoutVariants.SetVariant(machineVariant);
        }
        else
        {
            // Always use the 0 variant
            mainConfig.SymbolVariants.SetVariant(0);
            mainConfig.LayoutVariants.SetVariant(0);
            mainConfig.AnticipationVariant.SetVariant(0);
            mainConfig.MechanicWeightVariants.SetVariant(0);
            mainConfig.SuperSymbolVariants.SetVariant(0);

            if (mainConfig.HypeVariant != null)
            {
                mainConfig.HypeVariant.SetVariant(0);
            }

            var machineWithPayout = mainConfig as SingleLineSlotConfig;
            if (machineWithPayout != null)
            {
                machineWithPayout.PayoutConfigs.SetVariant(0);
                machineWithPayout.LossConfigVariants.SetVariant(0);
            }

            mainConfig.PayoutVariants.SetVariant(0);
        }

        var validatedConfigs = new List<SecondaryMachine>();

        // Each secondary variant comes from the same two experiments but ignores MachineVariants
        // and the DDEcon status. Under DDEcon it can therefore differ from the main machine's
        // forced variant 1.
        foreach (var machine in SecondaryMachines)
        {
            var bonusConfigVariant = 0;
            if (UserManager.Instance.HasExperiment("GlobalRTPBalance"))
            {
                bonusConfigVariant = UserManager.Instance.GetExperiment("GlobalRTPBalance");
            }

            if (UserManager.Instance.HasExperiment(machineExperiment))
            {
                bonusConfigVariant = UserManager.Instance.GetExperiment(machineExperiment);
            }

            TextAsset config =
                TryLoadConfig(MachineName + machine.ConfigSuffix + "_" + bonusConfigVariant);
            // A missing variant asset falls back to the unsuffixed name. The warning is logged
            // only when a non-zero variant was asked for.
            if (config == null)
            {
                if (bonusConfigVariant > 0)
                {
                    Debug.LogWarning("Tried to load bonus config: " + MachineName + machine.ConfigSuffix + "_" +
                                     bonusConfigVariant +
                                     " but no such variant config existed! Falling back...");
                }

                config = TryLoadConfig(MachineName + machine.ConfigSuffix);
            }

            if (config != null)
            {
                using (var stream = new MemoryStream(config.bytes))
                {
                    // The stream is rewound after PeekType so the full parser starts from the
                    // first byte.
                    var type = MachineConfig.PeekType(stream);
                    stream.Position = 0;

                    // An empty type means a plain SlotConfig; other types go to the factory. An
                    // unknown type leaves Config null, and that entry is then dropped.
                    if (string.IsNullOrEmpty(type))
                    {
                        machine.Config = new SlotConfig(stream);
                    }
                    else
                    {
                        MachineConfig bonusConfig = MachineConfig.CreateBonusConfigBasedOnType(type, stream);
                        if (bonusConfig != null)
                        {
                            machine.Config = bonusConfig;
                        }
                        else
                        {
                            Debug.LogError("Unknown machine config type: " + type);
                        }
                    }

                    // Make sure we were able to load the config file
                    if (machine.Config != null)
                    {
                        validatedConfigs.Add(machine);
                    }
                }
            }
        }

        // From here on, SecondaryMachines holds only the loaded entries, in their original order.
        SecondaryMachines = validatedConfigs;

        // Secondary configs are passed in list order. The view loop below depends on
        // Logic.SecondaryMachines keeping that order.
        Logic = new SlotLogic(
            this,
            mainConfig,
            SecondaryMachines.Select(m => m.Config).ToList());

        MainMachineView.Init(Logic.PrimaryMachine, this);

        if (MainMachineView.Music != null)
        {
            // Fades in over 2 seconds. On this first call CurrentMusic is null, so nothing fades
            // out.
            CrossfadeTo(SlotsAudioManager.Instance.Loop(MainMachineView.Music, 0, 0, 5), 2.0f);
        }

        // A view without a logic machine, or a logic machine without a view, is logged and
        // skipped. Views that pair up are initialized and then hidden.
        for (var i = 0; i < SecondaryMachines.Count; ++i)
        {
            var machineConfig = SecondaryMachines[i];
            var machine = Logic.SecondaryMachines[i];

            if (machineConfig.View != null && machine == null)
            {
                Debug.LogError(string.Format("Machine View exists but there is no config file named {0}",
                                             MachineName + machineConfig.ConfigSuffix));
                continue;
            }

            if (machineConfig.View == null && machine != null)
            {
                Debug.LogError(string.Format("Machine config named {0} exists but no view was set",
                                             MachineName + machineConfig.ConfigSuffix));
                continue;
            }

            if (machineConfig.View != null)
            {
                machineConfig.View.Init(machine, this);

                // Hide all views since they're child objects
                machineConfig.View.gameObject.SetActive(false);
            }
        }

        // Both calls read Logic.PrimaryMachine, so they must follow Logic's construction.
        AdjustUIForTournaments();
        InitUI();

        StatsManager.Instance.QuickEvent("Machine_StartComplete");

        UpdateMachineDailyChallengeGUI();

        RTTournamentManager rTInstance = RTTournamentManager.Instance;
        // The real-time tournament connection is made last, once the machine UI exists.
        if (rTInstance != null && rTInstance.CanConnect(UserManager.Instance))
        {
            rTInstance.Connect();
        }
    }

    /// <summary>
    /// A TryAutoSpin coroutine already waiting checks AutoSpinning again after its delay, so
    /// clearing it here stops the next spin.
    /// </summary>
    public void StopAutospin()
    {
        UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);

        AutoSpinning = false;
    }

    private void UpdateMachineDailyChallengeGUI()
    {
        // Runs only when the DailyChallenges experiment is 1 and the machine UI is a
        // ClassicMachineSpecificUI.
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            var machineUI = UI.CurrentSlotMachineUI as ClassicMachineSpecificUI;
            if (machineUI != null)
            {
                machineUI.UpdateDailyChallenges();
            }
        }
    }

    // Finds the jackpot config for the specified machine and updates UI accordingly
    private void SetupProgressiveJackpots()
    {
        IsProgressive = GameLogic.IsMachineProgressive(MachineName);

        UI.CurrentSlotMachineUI.InitProgressives(MachineName);
    }

    /// <summary>
    /// Unhooks what InitUI hooked, so UI events stop calling into this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        DestroyUI();
    }

    public string GetMachineName()
    {
        // Returns the config's Name rather than the MachineName taken from LoadTarget.
        return Logic.PrimaryMachine.Config.Name;
    }

    public SimpleTransition FindTransition(string transitionName, bool warnIfMissing = true)
    {
        // Both sides are lowercased, so case is ignored. With duplicate names the first match
        // wins; a missing name returns null.
        transitionName = transitionName.ToLower();
        var transition = Transitions.FirstOrDefault(t => t.name.ToLower() == transitionName);
        if (transition == null && warnIfMissing)
        {
            Debug.LogError("Failed to find transition: " + transitionName);
        }

        return transition;
    }

    private void AdjustUIForTournaments()
    {
        // Continues only when at least one tournament UI can show.
        if (!UILogic.CanShowTournamentUI(Logic.PrimaryMachine.Config.Name) &&
            !RTTournamentManager.Instance.CanShow(UserManager.Instance))
        {
            return;
        }

        // Mathf.Lerp clamps its factor to 0..1. For example, an aspect of 1.5 gives
        // (1.5-1.333)/(1.778-1.333) = 0.375, so Tournaments values 0.8 and 0.9 give a scale of
        // 0.8375. Screens wider than 16:9 use the SixteenByNine value.
        const float fourByThreeLowerBound = 4.0f / 3.0f;
        const float sixteenByNineUpperBound = 16.0f / 9.0f;
        var gapSize = sixteenByNineUpperBound - fourByThreeLowerBound;
        var screenAspect = (float)Screen.width / (float)Screen.height;
        var scaleValue = Mathf.Lerp(Scales.FourByThreeTournaments, Scales.SixteenByNineTournaments, (screenAspect - fourByThreeLowerBound) / gapSize);
        var scaleVector = new Vector3(scaleValue, scaleValue, scaleValue);

        Vector3 offset;
        // An aspect of 1.4 separates 4:3 (1.333) from wider screens. The offset is added to the
        // current localPosition, not assigned, so it stacks on the position set in the scene.
        if ((float)Screen.width / (float)Screen.height < 1.4f)
        {
            offset = new Vector3(5.1f, 0.0f);
        }
        else
        {
            offset = new Vector3(4.35f, 0.0f);
        }

        MainMachineView.gameObject.transform.localPosition += offset;
        MainMachineView.gameObject.transform.localScale = scaleVector;

        foreach (var objectToScale in ObjectsToScale)
        {
            objectToScale.transform.localScale = scaleVector;
            objectToScale.transform.localPosition += offset;
        }
    }

    /// <summary>
    /// Builds the machine UI before the progressive, credit and bet displays are set. Events are
    /// hooked before ActivateUI and the initial AdjustBet call.
    /// </summary>
    private void InitUI()
    {
        UI.InitMachineUI(this.Logic.PrimaryMachine.Config);

        SetupProgressiveJackpots();

        UI.Camera.gameObject.SetActive(true);
        UI.Camera.clearFlags = CameraClearFlags.Depth;

        UI.CurrentSlotMachineUI.UpdateBetButton(false, false);
        UI.CurrentSlotMachineUI.SetHighRollerUIState(false);

        UI.UIAdjustmentsAllowed = true;

        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true);

        UI.CurrentSlotMachineUI.UpdateWin(0, false, true);

        UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true, 1.0f);

        UI.CurrentSlotMachineUI.Bet = User.BetAmount;

        // The bet buttons are disabled when the level offers exactly one bet.
        var betsForLevel = this.Logic.PrimaryMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10);
        UI.CurrentSlotMachineUI.SetBetButtonStates(betsForLevel.Count != 1);

        // With a prefab tournament window, it is created under the old window's parent and the old
        // window is hidden. Otherwise the old window is used directly.
        if (UI.YoloTournamentWindowPrefab != null && RTTournamentManager.Instance.CanShow(UserManager.Instance))
        {
            tournamentWindow = Instantiate(UI.YoloTournamentWindowPrefab);
            tournamentWindow.gameObject.SetActive(true);
            if (UI.TournamentWindow != null)
            {
                tournamentWindow.gameObject.transform.parent = UI.TournamentWindow.transform.parent;
                tournamentWindow.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                tournamentWindow.gameObject.transform.localScale = Vector3.one;

                UI.TournamentWindow.gameObject.SetActive(false);
            }
        }
        else if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null)
        {
            // The recording experiment starts the tournament even when it may not be shown. The
            // final SetActive then hides the window again unless CanShowTournamentUI is true.
            bool isRecordingTournament =
                UserManager.Instance.GetExperiment("TournamentRecordingEnabled") == 1;
            CanShowTournamentUI =
                UILogic.CanShowTournamentUI(Logic.PrimaryMachine.Config.Name);
            if (CanShowTournamentUI || isRecordingTournament)
            {
                UI.TournamentWindow.gameObject.SetActive(true);
                UI.TournamentWindow.StartTournament(Logic.PrimaryMachine.Config.Name);
            }

            UI.TournamentWindow.gameObject.SetActive(CanShowTournamentUI);
        }

        tk2dUIManager.Instance.UICamera = UI.Camera;

        // Hook into bet change from the Logic class for all derived objects
        Logic.OnBetChange += OnBetChanged;

        // Each += here has a matching -= in DestroyUI; a new handler needs both.
        UI.OnUISpin_Down += UISpin_Down;
        UI.OnUISpin_Up += UISpin_Up;

        UI.OnUIAddBet += UIAddBet;
        UI.OnUISubBet += UISubBet;
        UI.OnUIMaxBet += UIMaxBet;

        UI.OnGotoLobby += UI_OnGotoLobby;

        UI.OnUIMenuClicked += UI_OnUIMenuClicked;

        UI.OnDisplayingHelp += InfoButton_OnClick;

        UI.OnJumpToMachine += UI_OnJumpToMachine;

        UI.ActivateUI();

        // Init slot logic with last selected bet
        Logic.AdjustBet(0);

        // When ShowProgressiveJackpotDialog returns null, the progressive UI is changed at once
        // with ModifyProgressiveUI(true). Otherwise HideProgressiveToasters(false) is called.
        JackpotConfig machineJackpotConfig =
            GameConfig.Instance.GetProgressiveConfigForMachine(MachineName);
        if (machineJackpotConfig != null)
        {
            SimpleProgressiveBetDialog dialog = UI.ShowProgressiveJackpotDialog(this.Logic.PrimaryMachine.Config);
            if (dialog == null)
            {
                UI.CurrentSlotMachineUI.ModifyProgressiveUI(true);
            }
            else
            {
                UI.CurrentSlotMachineUI.HideProgressiveToasters(false);
            }
        }

        // Runs last, after AdjustBet has settled the user's bet.
        InitBetSoundIndexBasedOnUserBetAmount();
    }

    /// <summary>
    /// Each step checks for null because Start may have returned before tournamentWindow, Logic or
    /// the UI hooks were set.
    /// </summary>
    private void DestroyUI()
    {
        if (tournamentWindow != null)
        {
            Destroy(tournamentWindow.gameObject);
            tournamentWindow = null;
        }

        if (Logic != null)
        {
            Logic.OnBetChange -= OnBetChanged;
        }

        if (UI == null)
        {
            return;
        }

        UI.OnUISpin_Down -= UISpin_Down;
        UI.OnUISpin_Up -= UISpin_Up;

        UI.OnUIAddBet -= UIAddBet;
        UI.OnUISubBet -= UISubBet;
        UI.OnUIMaxBet -= UIMaxBet;

        UI.OnGotoLobby -= UI_OnGotoLobby;

        UI.OnUIMenuClicked -= UI_OnUIMenuClicked;

        UI.OnDisplayingHelp -= InfoButton_OnClick;

        UI.OnJumpToMachine -= UI_OnJumpToMachine;

        UI.DestroyMachineUI();

        // Cleared so that a second call returns at the UI null check.
        UI = null;
    }

    /// <summary>
    /// Hides this root and the UI camera before GameLogic loads the target machine.
    /// </summary>
    private void UI_OnJumpToMachine(string machineName, string loadType, bool isHighRoller)
    {
        StatsManager.Instance.LogEvent("Machine_DirectJump", new Dictionary<string, object>
                {
                    {"MachineName", machineName}
                });

        gameObject.SetActive(false);
        UI.Camera.gameObject.SetActive(false);

        GameLogic.JumpToMachine(machineName, loadType, isHighRoller);
    }

    /// <summary>
    /// An asset bundle from the latest SlotLoader takes priority over Resources. A missing asset,
    /// or one that is not a TextAsset, yields null.
    /// </summary>
    private static TextAsset TryLoadConfig(string configName)
    {
        if (SlotLoader.LatestLoader != null)
        {
            return SlotLoader.LatestLoader.Bundle.LoadAsset(configName) as TextAsset;
        }

        return Resources.Load(configName) as TextAsset;
    }

    private void FixedUpdate()
    {
        if (IsProgressive)
        {
            UI.CurrentSlotMachineUI.UpdateProgressiveUI(MachineName);
        }
    }

    /// <summary>
    /// Blocks bet changes while the previous or current machine is animating, and while a secondary
    /// machine is active.
    /// </summary>
    protected bool CanChangeBet()
    {
        if (LastMachineIsAnimating())
        {
            return false;
        }

        var currentView = GetMachineViewForMachine(Logic.CurrentMachine);
        if (!currentView.CanSpin())
        {
            return false;
        }

        // Don't allow switching the bet when in a free spin
        if (Logic.CurrentMachine != Logic.PrimaryMachine)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// If StartSessionVFX is null, nothing yields, so StartVFXActive is already false again when
    /// StartCoroutine returns and the spin goes ahead.
    /// </summary>
    IEnumerator StartPreSpinAnimation()
    {
        StartVFXActive = true;
        var missionData = MissionManager.Instance.GetMissionData(User, MissionManager.Instance.ActiveMission);
        if (StartSessionVFX != null)
        {
            GameObject vfx = Instantiate(StartSessionVFX);
            yield return new WaitForSeconds(3.5f);
            Destroy(vfx);
        }

        StartVFXActive = false;
        StartVFXCompleted = true;
    }

    /// <summary>
    /// Turns one spin press into a skip, a blocked spin or a real spin. It updates the button,
    /// notifies the bet managers, calls Logic.Spin and passes the result to the current view with
    /// DoSpin.
    /// </summary>
    protected virtual void OnSpin()
    {
        var mission = MissionManager.Instance.ActiveMission;
        // On a timed FreeMaxBetMission, the first press starts the VFX coroutine, which runs up to
        // its first yield. StartVFXActive is then true, so that press and any press during the VFX
        // return here.
        if (mission != null && mission is FreeMaxBetMission && mission.TimeLimit > TimeSpan.Zero)
        {
            if (!StartVFXCompleted && !StartVFXActive)
            {
                StartCoroutine(StartPreSpinAnimation());
            }

            if (StartVFXActive)
            {
                return;
            }
        }

        if (!Logic.IsInFreeSpin())
        {
            // The free-spin count is shown only when the previous machine of the last spin is a
            // free-spin machine. This reads LastSpinResult, so it relies on an earlier spin having
            // set it.
            if (!string.IsNullOrEmpty(ButtonStateOverride))
            {
                var spinsAwardedStr = string.Empty;

                // if you get a win band to free game type machine while in the main game, disply the
                // number of free spins you get on the spin button
                if (LastSpinResult.PreviousMachine.Config.MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN)
                {
                    var spinsAwarded = (int) UserManager.Instance.User.GetResource(LastSpinResult.PreviousMachine.GetBetResourceName()).Count;
                    spinsAwardedStr = spinsAwarded.ToString();
                }

                UI.CurrentSlotMachineUI.SetSpinButtonState(ButtonStateOverride, spinsAwardedStr);
            }
            else if (AutoSpinning)
            {
                UI.CurrentSlotMachineUI.SetSpinButtonState("autospin", string.Empty);
            }
            else
            {
                UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);
            }
        }

        var currentMachineView = GetMachineViewForMachine(Logic.CurrentMachine);

        // Stop the last machine animation and return
        if (LastMachineIsAnimating())
        {
            Sound.Stop();
            GetMachineViewForMachine(LastSpinResult.PreviousMachine).TrySkip();
            return;
        }

        if (!currentMachineView.CanSpin())
        {
            Sound.Stop();
            currentMachineView.TrySkip();
            return;
        }

        var currentMission = MissionManager.Instance.ActiveMission;
        // Logic.FreeSpin is set true outside free spin and false inside it.
        if (currentMission != null && currentMission is FreeMaxBetMission)
        {
            Logic.FreeSpin = !Logic.IsInFreeSpin();
        }

        // The out-of-credits check blocks only on the primary machine; secondary machines spin
        // regardless.
        if (!Logic.CanSpin() && Logic.CurrentMachine == Logic.PrimaryMachine)
        {
            UI.DisplayOutOfCreditsDialog();
            StatsManager.Instance.LogEvent("outOfCredits", new Dictionary<string, object>
                                                               {
                                                                   {"level", User.Level.LevelNum.ToString()},
                                                                   {"machine", Logic.PrimaryMachine.Config.Name},
                                                                   {"isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1 ? true : false},
                                                               });
            return;
        }

        if (CurrentFeatureView != null)
        {
            CurrentFeatureView.OnIdle -= OnMachineIdle;
        }

        CurrentFeatureView = currentMachineView;

        // Show the current bonus count on the button
        if (Logic.IsInFreeSpin())
        {
            // Read before Logic.Spin. For example, a bet resource count of 5 shows "4" on the
            // button.
            var spinsRemaining = (int) UserManager.Instance.User.GetResource(LastSpinResult.CurrentView.Machine.GetBetResourceName()).Count - 1;
            UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", spinsRemaining.ToString());
        }

        // The managers are told about the bet before Logic.Spin, using the current BetAmount.
        ChallengeManager.Instance.OnBet(User.BetAmount, UI);
        MissionManager.Instance.OnBet(User.BetAmount, MachineName, Logic.IsInFreeSpin(), Logic.CurrentMachine != Logic.PrimaryMachine && !Logic.IsInFreeSpin());
        PiggyBankManager.Instance.OnBet(User.BetAmount);

        UI.CurrentSlotMachineUI.SpinBetDoober(5);

        // Kept so the display can show the post-cost balance. For example, 1000 credits and a
        // SpinCost.Count of -50 show 950. Only the main view does this, and a missing SpinCost
        // throws.
        double creditsBeforeSpin = User.Credits;

        LastSpinResult = Logic.Spin();
        currentMachineView.OnIdle += OnMachineIdle;

        LogSpinStat();

        //start deducting the win amount only after the 'spinning - start' animation has kicked in
        //have to check that the initial win amount has been added to main account balance
        // we need to deduct it immediately if it's not added, so as to adjust the amount
        //as they are set later
        if (currentMachineView == MainMachineView)
        {
            if (LastSpinResult.Spin.Result.SpinCost != null)
            {
                if (LastSpinResult.Spin.Result.SpinCost.Name == "Credits")
                {
                    var newCredits = creditsBeforeSpin + LastSpinResult.Spin.Result.SpinCost.Count;
                    UI.CurrentSlotMachineUI.UpdateCredits(newCredits, true);
                }
            }
            else
            {
                throw new Exception("Spin Cost is not specified in Engine");
            }
        }

        //check to see if we changed the machine through our last spin
        if (LastSpinResult.ChangedMachine != null)
        {
            // Keep autospinning if we moved to the bonus
            AutoSpinning = Logic.CurrentMachine != Logic.PrimaryMachine;

            // CurrentView points at the new machine's view, but DoSpin below still runs on the
            // view that started the spin.
            LastSpinResult.CurrentView = GetMachineViewForMachine(LastSpinResult.ChangedMachine);
        }
        else
        {
            LastSpinResult.CurrentView = currentMachineView;
        }

        // The view later raises OnIdle, which reaches OnMachineIdle through the subscription made
        // above.
        currentMachineView.DoSpin(LastSpinResult);

        UI.CurrentSlotMachineUI.HideProgressiveToasters(true);

        UpdateMachineDailyChallengeGUI();
    }

    /// <summary>
    /// Passes a Count of 1 to UpdateResource under a per-machine name. The name is chosen by
    /// AutoSpinning at the time of the spin.
    /// </summary>
    private void LogSpinStat()
    {
        // Record spin stat
        if (AutoSpinning)
        {
            User.UpdateResource(new Resource
            {
                Name = MachineName + "_AutoSpinCountSession",
                Count = 1,
            });
        }
        else
        {
            User.UpdateResource(new Resource
            {
                Name = MachineName + "_ManualSpinCountSession",
                Count = 1,
            });
        }
    }

    /// <summary>
    /// Returns false before any spin or when no view matches the previous machine. Otherwise it
    /// returns true while that view reports it cannot spin.
    /// </summary>
    protected bool LastMachineIsAnimating()
    {
        if (LastSpinResult == null || LastSpinResult.PreviousMachine == null)
        {
            return false;
        }

        var view = GetMachineViewForMachine(LastSpinResult.PreviousMachine);

        if (view == null)
        {
            return false;
        }

        return !view.CanSpin();
    }

    /// <summary>
    /// Checks the primary view first, then the first secondary entry whose View.Machine matches.
    /// Returns null when nothing matches.
    /// </summary>
    public SimpleMachineFeature GetMachineViewForMachine(ISlotMachine machine)
    {
        if (MainMachineView.Machine == machine)
        {
            return MainMachineView;
        }

        var secondaryMachine = SecondaryMachines.FirstOrDefault(m => m.View.Machine == machine);
        return secondaryMachine == null ? null : secondaryMachine.View;
    }

    /// <summary>
    /// Updates the bet display and progressive UI, then picks a sound from RecentBetButtonPressed
    /// and BetSoundIndex. For example, with maxBets 5 and index 2, an add gives index 3 and
    /// "Sound_BetAscending03".
    /// </summary>
    protected virtual void OnBetChanged(double previousBet, double newBet, bool canDecrease, bool canIncrease)
    {
        UI.CurrentSlotMachineUI.Bet = newBet;
        UI.CurrentSlotMachineUI.UpdateBetButton(canIncrease, canDecrease);
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            var machineUI = UI.CurrentSlotMachineUI as ClassicMachineSpecificUI;
            if (machineUI != null)
            {
                machineUI.UpdateDailyMinBetText(newBet);
            }
        }

        UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, newBet);

        AudioClip sound = null;

        var maxBets = Logic.PrimaryMachine.GetBetsForLevel(
                                                                UserManager.Instance.User.Level.LevelNum +
                                                                10).Count;

        if (UI.TournamentWindow != null)
        {
            UI.TournamentWindow.StartTournament("null");
        }

        // Determine the sound to use based on whether we've hit the min or max bet level, and the sign of the bet change
        switch (RecentBetButtonPressed)
        {
            case "UIMaxBet":
                BetSoundIndex = maxBets;
                sound = Resources.Load<AudioClip>("Audio/Sound_BetAscendingMax");
                break;
            case "UIAddBet":
            {
                BetSoundIndex += 1;
                sound = Resources.Load<AudioClip>(string.Format("Audio/Sound_BetAscending{0:D2}", BetSoundIndex));
                break;
            }
            case "UISubBet":
            {
                BetSoundIndex -= 1;
                sound = Resources.Load<AudioClip>(string.Format("Audio/Sound_BetDescending{0:D2}", BetSoundIndex));
                break;
            }
        }

        // The clamps override the switch's choice. A subtract from 1 clamps back to 1 and plays
        // "Sound_BetDescending01"; an add from 5 clamps to 5 and plays the Max sound.
        if (BetSoundIndex <= 1)
        {
            BetSoundIndex = 1;
            sound = Resources.Load<AudioClip>(string.Format("Audio/Sound_BetDescending{0:D2}", BetSoundIndex));
        }

        if (BetSoundIndex >= maxBets)
        {
            BetSoundIndex = maxBets;
            sound = Resources.Load<AudioClip>("Audio/Sound_BetAscendingMax");
        }

        // An unchanged bet means a limit was already reached. An add then plays the Max sound, and
        // a subtract plays the descending sound for the clamped index.
        if (previousBet == newBet)
        {
            switch (RecentBetButtonPressed)
            {
                case "UIAddBet":
                    sound = Resources.Load<AudioClip>("Audio/Sound_BetAscendingMax");
                    break;
                case "UISubBet":
                    sound = Resources.Load<AudioClip>(string.Format("Audio/Sound_BetDescending{0:D2}", BetSoundIndex));
                    break;
            }
        }

        // Play the sound
        if (sound != null)
        {
            SlotsAudioManager.Instance.Play(sound);
        }
    }

    /// <summary>
    /// Matches the exact bet amount; with no match, BetSoundIndex keeps its previous value. For
    /// example, bets 100, 200 and 500 with a user bet of 200 give 2.
    /// </summary>
    private void InitBetSoundIndexBasedOnUserBetAmount()
    {
        var bets = Logic.PrimaryMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum +
                                                                 10);

        for (int i = 0; i < bets.Count; i++)
        {
            if (UserManager.Instance.User.BetAmount == bets[i].BetAmount)
            {
                BetSoundIndex = i + 1;
                break;
            }
        }
    }

    /// <summary>
    /// A fresh press spins at once, because SpinDown is false after a release. Autospin is then
    /// stopped on the primary machine, and the press time is recorded for HoldSpin.
    /// </summary>
    protected virtual void UISpin_Down()
    {
        if (!HeldSpinTimeElapsed())
        {
            OnSpin();
        }

        if (Logic.CurrentMachine == Logic.PrimaryMachine)
        {
            StopAutospin();
        }

        SpinDown = true;
        LastSpinClick = Time.time;
        StartCoroutine(HoldSpin());
    }

    private void UISpin_Up()
    {
        SpinDown = false;
    }

    /// <summary>
    /// Each press starts its own HoldSpin, and all of them compare against the latest
    /// LastSpinClick. For example, a press at 10.0, a release, then a press at 10.6 held down: the
    /// first check at 11.0 sees 0.4 and does nothing; the second at 11.6 sees 1.0 and starts
    /// autospin.
    /// </summary>
    private IEnumerator HoldSpin()
    {
        yield return new WaitForSeconds(1f);

        if (HeldSpinTimeElapsed())
        {
            AutoSpinning = true;
            OnSpin();
        }

        yield return null;
    }

    private bool HeldSpinTimeElapsed()
    {
        return SpinDown && Time.time - LastSpinClick >= .9;
    }

    private void UI_OnUIMenuClicked()
    {
        this.UI.OpenMenu("slotmachine");
    }

    private void InfoButton_OnClick()
    {
        ShowInfoDialog(IndividualMachineInfoDialog.INFO_BUTTON);
    }

    private void ShowInfoDialog(string source)
    {
        // Queued rather than shown; choosing Play marks help as viewed for this machine and turns
        // off modal mode.
        var d = UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>("IndividualMachineInfoDialog");
        d.Init(Logic.PrimaryMachine.Config, source);
        d.OnPlayClicked += IndividualMachineInfoDialog_OnPlayClicked;
        UI.DialogManager.Queue(d);
    }

    private void IndividualMachineInfoDialog_OnPlayClicked()
    {
        StatsManager.Instance.QuickEvent("Machine_HelpClosed");

        UserManager.Instance.User.SetViewedHelpForMachine(MachineName);

        UI.ActivateUI();
        UI.Modal = ModalMode.Off;
    }

    public void UI_OnGotoLobby(object sender, EventArgs e)
    {
        // The press is ignored while on a secondary machine, while either machine is animating, or
        // during free spin.
        if (Logic.CurrentMachine != Logic.PrimaryMachine ||
        LastMachineIsAnimating() ||
        !GetMachineViewForMachine(Logic.CurrentMachine).CanSpin() ||
        Logic.IsInFreeSpin())
        {
            return;
        }

        // With FadeoutTransitionToLobby set, the fade runs as a coroutine on UnityRunner.Instance
        // instead of on this component.
        var uxConfig = PlatformConstants.GetConfig<UXConfig>();
        if (uxConfig != null && uxConfig.FadeoutTransitionToLobby)
        {
            UnityRunner.Instance.StartCoroutine(FadeToLobby());
        }
        else
        {
            GoToLobby();
        }
    }

    public IEnumerator FadeToLobby()
    {
        // Only mission and hourly machine UIs fade out first; any other UI goes straight to
        // GoToLobby.
        if (UI.CurrentSlotMachineUI is MissionMachineSpecificUI)
        {
            var machineUI = UI.CurrentSlotMachineUI as MissionMachineSpecificUI;
            if (machineUI != null)
            {
                UnityRunner.Instance.StartCoroutine(machineUI.BeginFadeOut());
                yield return new WaitForSeconds(machineUI.FadeOutTime);
            }
        }
        else if (UI.CurrentSlotMachineUI is HourlyMachineSpecificUI)
        {
            var machineUI = UI.CurrentSlotMachineUI as HourlyMachineSpecificUI;
            if (machineUI != null)
            {
                UnityRunner.Instance.StartCoroutine(machineUI.BeginFadeOut());
                yield return new WaitForSeconds(machineUI.FadeOutTime);
            }
        }

        GoToLobby();
    }

    /// <summary>
    /// Clears this machine's buffs, queues the survey check, then loads the "LobbyLoader" scene.
    /// </summary>
    private void GoToLobby()
    {
        if (this.User != null && this.User.BuffManager != null)
        {
            if (this.Logic.PrimaryMachine != null && this.Logic.PrimaryMachine.Config != null)
            {
                this.User.BuffManager.ClearBuffs(this.Logic.PrimaryMachine.Config.Name, this.Logic.PrimaryMachine.Config.BetResource);
            }
        }

        if (Logic.PrimaryMachine != null && Logic.PrimaryMachine.Config != null)
        {
            ShowNPSSurvey();
        }

        SceneManager.LoadScene("LobbyLoader");
    }

    /// <summary>
    /// Goes through UI_OnGotoLobby, so the same blocking conditions apply after the delay.
    /// </summary>
    protected IEnumerator GotoLobbyInSeconds(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        this.UI_OnGotoLobby(this, new EventArgs());
    }

    /// <summary>
    /// Any MissionAppConfig skips the survey. Otherwise it needs more than 100 spins, no rating,
    /// and more than 259200 seconds since the last dismissal. The stored time must use the same
    /// seconds-since-DateTime.MinValue measure as currentTime.
    /// </summary>
    private void ShowNPSSurvey()
    {
        // An ongoing mission takes higher priority
        var missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
        if (missionConfig != null)
        {
            return;
        }

        var user = UserManager.Instance.User;
        var config = Logic.PrimaryMachine.Config;

        var spinCountResource = user.GetResource(config.Name + "_SpinCount");
        double spinCount = spinCountResource.Count;

        var ratedResource = user.GetResource(config.Name + "_NPSRated");
        var ratingCount = (int)ratedResource.Count;

        var dismissedResource = user.GetResource("NPSDismissedTime");
        double lastDismissedTime = dismissedResource.Count;

        var currentTime = DateTime.UtcNow.Subtract(DateTime.MinValue).TotalSeconds;
        var deltaTime = currentTime - lastDismissedTime;

        if (spinCount > 100 && ratingCount == 0 && deltaTime > 259200)
        {
            NPSDialog d = UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog");
            d.Init(config.Name, spinCount);
            UI.DialogManager.Queue(d);
        }
    }

    /// <summary>
    /// Sets RecentBetButtonPressed before AdjustBet so a bet-change event raised during the call
    /// picks the Max sound. The progressive UI is then updated from the bets before and after.
    /// </summary>
    private void UIMaxBet()
    {
        var isBetChangingAllowed = CanChangeBet();
        if (isBetChangingAllowed)
        {
            RecentBetButtonPressed = "UIMaxBet";
            var previousBet = UserManager.Instance.User.BetAmount;
            Logic.AdjustBet(1, 0, true);
            var newBet = UserManager.Instance.User.BetAmount;
            UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, newBet);
        }
    }

    private void UISubBet()
    {
        var isBetChangingAllowed = CanChangeBet();
        if (isBetChangingAllowed)
        {
            RecentBetButtonPressed = "UISubBet";
            var previousBet = UserManager.Instance.User.BetAmount;
            Logic.AdjustBet(-1, 0, false);
            var newBet = UserManager.Instance.User.BetAmount;
            UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, newBet);
        }

    }

    private void UIAddBet()
    {
        var isBetChangingAllowed = CanChangeBet();
        if (isBetChangingAllowed)
        {
            RecentBetButtonPressed = "UIAddBet";
            var previousBet = UserManager.Instance.User.BetAmount;
            Logic.AdjustBet(1, 0, false);
            var newBet = UserManager.Instance.User.BetAmount;
            UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, newBet);
        }

    }

    /// <summary>
    /// Saves the user on every idle. It then continues autospin, or makes one spin when the main
    /// view set AutoSpinHint, and clears that hint so it fires once.
    /// </summary>
    private void OnMachineIdle()
    {
        UserManager.Instance.Save();

        if (AutoSpinning)
        {
            StartCoroutine(TryAutoSpin());
        }
        else if (MainMachineView.AutoSpinHint)
        {
            MainMachineView.AutoSpinHint = false;
            StartCoroutine(TryOneAutoSpin());
        }
    }

    /// <summary>
    /// Waits one frame before spinning.
    /// </summary>
    IEnumerator TryOneAutoSpin()
    {
        yield return null;
        OnSpin();
    }

    /// <summary>
    /// Waits 0.5 seconds after a spin with no winnings and 1 second otherwise. AutoSpinning is
    /// checked again afterward, since it may have been cleared meanwhile.
    /// </summary>
    IEnumerator TryAutoSpin()
    {
        float waitTime = 1f;

        if (LastSpinResult != null && LastSpinResult.Spin != null && LastSpinResult.Spin.Result.Winnings.Count == 0)
        {
            waitTime = 0.5f;
        }

        yield return new WaitForSeconds(waitTime);
        if (AutoSpinning)
        {
            OnSpin();
        }
    }

    /// <summary>
    /// Records the incoming source and fades from CurrentMusic, which may be null.
    /// </summary>
    public void CrossfadeTo(AudioSource nextSource, float durationSeconds)
    {
        if (IsCrossfading)
        {
            return;
        }

        NextMusic = nextSource;
        StartCoroutine(DoCrossfade(CurrentMusic, nextSource, durationSeconds));
    }

    /// <summary>
    /// Volumes change linearly and elapsed grows by Time.fixedDeltaTime per frame. For example, a 2
    /// second fade with a fixedDeltaTime of 0.02 takes 100 frames. The old source is then stopped
    /// and the new one becomes CurrentMusic.
    /// </summary>
    IEnumerator DoCrossfade(AudioSource primary, AudioSource secondary, float durationSeconds)
    {
        IsCrossfading = true;
        float elapsed = 0f;
        while (elapsed < durationSeconds)
        {
            if (primary != null)
            {
                primary.volume = Mathf.Lerp(1f, 0f, elapsed / durationSeconds);
            }
            if (secondary != null)
            {
                secondary.volume = Mathf.Lerp(0f, 1f, elapsed / durationSeconds);
            }
            yield return null;
            elapsed += Time.fixedDeltaTime;
        }

        CurrentMusic = secondary;
        NextMusic = null;

        // May not actually exist if we swap machines mid-fade
        if (primary != null)
        {
            primary.Stop();
        }

        IsCrossfading = false;
    }

    /// <summary>
    /// Acts only on a ClassicMachineSpecificUI; other machine UIs are left unchanged.
    /// </summary>
    public void EnableDisableUIButtons(bool isEnable)
    {
        var machineUI = UI.CurrentSlotMachineUI;
        if (machineUI != null && machineUI is ClassicMachineSpecificUI)
        {
            ((ClassicMachineSpecificUI) machineUI).SpinButton.enabled = isEnable;
            ((ClassicMachineSpecificUI) machineUI).BetAddButton.enabled = isEnable;
            ((ClassicMachineSpecificUI) machineUI).BetSubtractButton.enabled = isEnable;
            ((ClassicMachineSpecificUI) machineUI).LobbyButton.enabled = isEnable;
        }

    }

    public SlotConfig GetSlotConfig()
    {
        return Logic.Config;
    }

    /// <summary>
    /// Clears the CrossFeatureStateContainer created in Start.
    /// </summary>
    public void ReturningToPrimary()
    {
        CFStateContainer.Reset();
    }
}
