/*
 * Acts as the central UI hub of a slot machine scene. It loads and parents a machine-specific UI
 * prefab from Resources, turns button presses into events that game logic subscribes to, and
 * creates and queues dialogs through a DialogManager it builds in Start. Win and text notices are
 * clones of a template text mesh, driven by HOTween sequences that scale, hold, move and destroy
 * each clone, and the value is finally passed to the machine UI's win display. A modal backdrop is
 * placed in depth per ModalMode and faded through the ModalAlpha property, and toasters are queued
 * through a ToasterManager that Update pumps each frame. Start must run before the dialog, toaster
 * and modal members are used, and many machine-facing calls need InitMachineUI to have set
 * CurrentSlotMachineUI.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.SlotMachineLogic;
using Engine;
using Holoville.HOTween;

public class UILogic : MonoBehaviour {
    /// <summary>
    /// Objects switched on together by ActivateUI and off by DeactivateUI, alongside the machine
    /// UI's progressive display.
    /// </summary>
    public GameObject[] SlotUI;
    public GameObject ModalBG;
    /// <summary>
    /// Alpha read from the backdrop sprite in Start; ShowModalBG fades ModalAlpha up to this value
    /// rather than to full opacity.
    /// </summary>
    private float ModalBGAlpha;

    #region Prefab References

    public tk2dTextMesh NotifDisplay;
    public tk2dTextMesh LargeNotifDisplay;
    /// <summary>
    /// Template cloned by ShowBoardWin and ShowBoardText; its parent's position anchors the offsets
    /// the clones are placed at.
    /// </summary>
    public tk2dTextMesh BoardWinDisplay;
    public tk2dFontData BigWinFont;
    public tk2dFontData NormalWinFont;
    public GameObject TransitionDialog;
    public GenericTextDialog GenericTextDialog;
    public GameObject FreeSpinSummaryDialog;
    public BigWin BigWin;
    public GameObject BetReminderDialog;
    public tk2dTextMesh BetReminderAmount;
    public RateAppFlow RateAppFlow;
    public GameObject CoinDropEmitter;
    public GameObject CoinExplosion;
    public AchievementDialog AchievementsDialog;
    public TournamentWindow TournamentWindow; // this prefab is used exclusively for the pro tournaments
    public YoloTournamentWindow YoloTournamentWindowPrefab; // this prefab is = pro tournament window + tier section
    public FlyupText FlyupTextPrefab;

    #endregion

    public Camera FlipCamera;
    public Camera Camera;

    public Shader FlashingShader;
    public Shader NormalShader;

    public ToasterView ToasterPrefab;
    public ToasterView SlicedToasterPrefab;
    public VIPToasterView VIPToasterPrefab;
    public ChallengeToasterView ChallengeToasterPrefab;
    public ChallengeToasterViewV2 ChallengeToasterPrefabV2;
    /// <summary>
    /// The challenge toaster most recently queued, kept so the next challenge update can dismiss it
    /// before queuing a replacement.
    /// </summary>
    private ToasterConfig ChallengeToasterConfig;
    /// <summary>
    /// Stays null when no ToasterPrefab is assigned, and each Show…Toaster method returns early in
    /// that case.
    /// </summary>
    public ToasterManager Toaster { get; private set; }
    public DialogManager DialogManager;

    public GameObject DialogLayer;

    public GameObject ModalPrefab;

    /// <summary>
    /// Set by InitMachineUI and cleared by DestroyMachineUI; the credit, win and level calls below
    /// go through it, so they need a machine UI to exist.
    /// </summary>
    public BaseMachineSpecificUI CurrentSlotMachineUI = null;
    public GameObject SlotMachineUIParent;

    public event Action OnShakeScreen;
    public event Action OnDisplayingHelp;
    public event Action<float> OnMusicPlayed;

    /// <summary>
    /// Only the clone from the latest ShowBoardWin call is tracked here, so DestroyBoardWin reaches
    /// that one alone.
    /// </summary>
    private UnityEngine.Object BoardWinDisplayObject = null;
    private Sequence BoardWinDisplaySequence = null;

    public event Action OnDialogBlockComplete;

    public event Action<string> OnRewardRedeemed;

    private Sequence BigWinTween;

    public event Action OnUIMenuClicked;
    public event Action OnUISpin_Down;
    public event Action OnUISpin_Up;
    public event Action OnUISpin;
    public event Action OnUIAddBet;
    public event Action OnUISubBet;
    public event Action OnUIMaxBet;
    public event Action OnUITransitionConfirm;
    public event EventHandler OnGotoLobby;
    public event Action OnSoundSettingsChanged;
    public event Action OnTournamentSettingsChanged;
    public event Action OnLevelUpDialogClosed;
    public event Action<String, string, bool> OnJumpToMachine;

    /// <summary>
    /// Starts as Blocked, which keeps the backdrop hidden until a mode that shows it is set.
    /// </summary>
    private ModalMode modal = ModalMode.Blocked;
    /// <summary>
    /// Non-null while a backdrop fade runs; ShowModalBG and HideModalBG kill it before starting
    /// another, and each fade's completion callback sets it back to null.
    /// </summary>
    private Tweener ModalTween;

    /// <summary>
    /// Gates both the Escape-to-lobby shortcut in Update and the menu event raised by UIMenu.
    /// </summary>
    public bool UIAdjustmentsAllowed { get; set; }
    
    #region Monobehaviour functions

    private void Start() {

        FlipCamera.transparencySortMode = TransparencySortMode.Orthographic;
        FlipCamera.gameObject.SetActive(false);

        // BigWin's shake and music notifications are re-raised as this class's own events, so
        // listeners need only subscribe here.
        BigWin.OnShakeScreen += BigWinShake;
        BigWin.OnMusicPlayed += BigWin_OnMusicPlayed;

        RateAppFlow.OnClose += RateAppFlow_OnClose;
        RateAppFlow.OnCreditUpdate += RateAppFlow_OnCreditUpdate;

        // assume when starting up a machine that you're in a blocked modal state
        Modal = ModalMode.Blocked;

        // take the prefabed alpha value for the modal BG and save it.
        ModalBGAlpha = ModalBG.GetComponent<tk2dSprite>().color.a;

        // ToasterManager is built with new rather than attached as a component, which is why
        // Update has to call its Update every frame.
        if(ToasterPrefab != null) {
            Toaster = new ToasterManager(ToasterPrefab);
        }
        // DialogManager gets this instance and replaces any reference assigned to the public field
        // beforehand.
        DialogManager = new DialogManager(this);

        // Challenge progress updates from the challenge manager arrive here and are shown through
        // ShowChallengeToaster.
        ChallengeManager.Instance.OnChallengeInterval += ShowChallengeToaster;

        RocketCardManager.Instance.Init(UserManager.Instance.User, this);
    }

    /// <summary>
    /// Builds a machine UI only when none exists, so switching machines needs DestroyMachineUI
    /// first. The prefab name is the config's MachineUIType, else the managed game config's, plus
    /// the MachineSpecificUI suffix, falling back to DefaultMachineSpecificUI; for example a type
    /// of Classic loads MachineUI/ClassicMachineSpecificUI.
    /// </summary>
    public void InitMachineUI(SlotConfig config = null) {
        if(CurrentSlotMachineUI == null){
            string machineSpecificUIName = "DefaultMachineSpecificUI";
            if(config != null && config.MachineUIType != null) {
                machineSpecificUIName = config.MachineUIType + "MachineSpecificUI";
            } else if(GameConfig.Instance.ManagedGameConfig.MachineUIType != null) {
                machineSpecificUIName = GameConfig.Instance.ManagedGameConfig.MachineUIType + "MachineSpecificUI";
            }

            GameObject prefab = Resources.Load("MachineUI/" + machineSpecificUIName) as GameObject;
            // The loaded asset is replaced by its instance, so prefab holds the scene copy from
            // here on; it is created at the origin and then parented under SlotMachineUIParent.
            prefab = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

            BaseMachineSpecificUI SpecificUI = prefab.GetComponent<BaseMachineSpecificUI>();
            // Config may be null here when the type came from the managed game config or the
            // default name.
            SpecificUI.SlotConfig = config;
            CurrentSlotMachineUI = SpecificUI;

            Radical.SetParent(CurrentSlotMachineUI.gameObject, SlotMachineUIParent);
        }
    }

    public void DestroyMachineUI() {
        if(CurrentSlotMachineUI != null){
            Destroy(CurrentSlotMachineUI.gameObject);
            CurrentSlotMachineUI = null;
        }
    }

    // Callback from code elsewhere
    public void RedeemedCreditsDialog_OnClose() {
        // Refreshes the credit readout from the user's stored balance with both flags false, then
        // plays the roll-up sound.
        CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f);
    }

    public bool HasDialogBlock() {
        // A dialog counts as blocking through its blockingDialog flag; with no current dialogs
        // this returns false.
        List<DialogView> dialogs = DialogManager.GetCurrentDialogs().Where(d => d.blockingDialog).ToList();
        return dialogs.Count > 0;
    }

    public void CompleteDialogBlock() {
        // Tells listeners a blocking dialog sequence has finished; RateAppFlow_OnClose raises the
        // same event.
        if(OnDialogBlockComplete != null) {
            OnDialogBlockComplete();
        }
    }

    private void Instance_OnRewardLink(string rewardID) {
        StartCoroutine(RedeemReward(rewardID));
    }

    /// <summary>
    /// Downloads REMOTE_GAME_BASE/Rewards/&lt;rewardID&gt;.bytes, parses the bytes as a UserMod and
    /// applies it to the current user. Only a download without an error and a mod that reports
    /// success lead to the logged event, the credit refresh and OnRewardRedeemed with the mod's
    /// message; any other outcome ends the coroutine without further effect.
    /// </summary>
    public IEnumerator RedeemReward(string rewardID) {
        WWW usermodwww = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Rewards/" + rewardID + ".bytes");
        yield return usermodwww;
        if(string.IsNullOrEmpty(usermodwww.error)) {
            Stream s = new MemoryStream(usermodwww.bytes);
            UserMod userMod = new UserMod(s);
            if(userMod.TryExecuteMod(UserManager.Instance.User)) {
                StatsManager.Instance.LogEvent("Reward_Executed", new Dictionary<string, object> { { "Version", userMod.Version } }, false, 0, true, 0);
                // A redemption can finish with no machine UI loaded, in which case the credit
                // refresh is skipped.
                if(CurrentSlotMachineUI != null) {
                    CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
                }
                if(OnRewardRedeemed != null) {
                    OnRewardRedeemed(userMod.Message);
                }
            }
        }
        yield return null;
    }

    private void RateAppFlow_OnCreditUpdate() {
        CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
    }
    
    private void Update() {
        // Escape closes every dialog, saves the user and raises OnGotoLobby, but only while UI
        // adjustments are allowed; unlike GotoLobby it neither checks for open dialogs nor resets
        // bonuses.
        if(UIAdjustmentsAllowed && Input.GetKeyDown(KeyCode.Escape)){
            DialogManager.CloseAllDialogs();
            UserManager.Instance.Save(true);
            if(OnGotoLobby != null) {
                OnGotoLobby(this, EventArgs.Empty);
            }

        }

        if(Toaster != null) {
            Toaster.Update();
        }
    }

    private void OnDestroy() {

    }

    #endregion

    #region Control

    /// <summary>
    /// Relays the float from BigWin's music notification unchanged.
    /// </summary>
    private void BigWin_OnMusicPlayed(float obj) {
        if(OnMusicPlayed != null) {
            OnMusicPlayed(obj);
        }
    }

    public void BigWinShake() {
        if(OnShakeScreen != null) {
            OnShakeScreen();
        }
    }
    
    public void ActivateUI() {
        foreach(GameObject go in SlotUI) {
            go.SetActive(true);
        }
        // The machine UI's progressive display is toggled along with the slot UI objects, so both
        // methods need CurrentSlotMachineUI set.
        CurrentSlotMachineUI.ShowProgressiveUI();
    }

    public void DeactivateUI() {
        foreach(GameObject go in SlotUI) {
            go.SetActive(false);
        }
        CurrentSlotMachineUI.HideProgressiveUI();
    }

    public void UIMenu() {
        // Menu clicks are dropped while UIAdjustmentsAllowed is false or nobody listens.
        if(UIAdjustmentsAllowed && OnUIMenuClicked != null) {
            OnUIMenuClicked();
        }
    }

    /// <summary>
    /// Press and release are raised as events separate from UISpin, so a listener can react to each
    /// on its own.
    /// </summary>
    public void UISpin_Down() {
        if(OnUISpin_Down != null) {
            OnUISpin_Down();
        }
    }

    public void UISpin_Up() {
        // e.g. FastSpinButton
        if(OnUISpin_Up != null) {
            OnUISpin_Up();
        }
    }

    public void UISpin() {
        // e.g. NormalSpinButton
        if(OnUISpin != null) {
            OnUISpin();
        }
    }


    public void UIAddBet() {
        if(OnUIAddBet != null) {
            OnUIAddBet();
        }
    }
    public void UISubBet() {
        if(OnUISubBet != null) {
            OnUISubBet();
        }
    }
    public void UIMaxBet() {
        if(OnUIMaxBet != null) {
            OnUIMaxBet();
        }
    }
    public void UITransitionConfirm() {
        if(OnUITransitionConfirm != null) {
            OnUITransitionConfirm();
        }
    }

    /// <summary>
    /// Button entry point that opens the purchase flow with the source tag addCreditsButton.
    /// </summary>
    public void UIShowPurchaseDialog() {
        ShowPurchaseDialog("addCreditsButton");
    }

    #endregion

    #region Menu

    /// <summary>
    /// Creates, initialises and queues the menu, then wires its click, sound and tournament events
    /// back into this class; the dialog is returned so the caller can attach its own handlers.
    /// </summary>
    public MenuDialog OpenMenu(string source = "lobby") {
        var menuDialog = DialogManager.CreateDialog<MenuDialog>("MenuDialog");
        menuDialog.Init(source);
        DialogManager.Queue(menuDialog);
        menuDialog.OnClick += MenuDialog_OnClick;
        menuDialog.OnSoundSettingsChanged += NotifySoundSettingsChanged;
        menuDialog.OnTournamentSettingsChanged += NotifyTournamentSettings;
        return menuDialog;
    }

    /// <summary>
    /// Close only clears the modal mode, and Map goes through GotoLobby, so with a GameLogic
    /// present the lobby is not reached while dialogs are open. Support queues a confirmation that
    /// shows the user id and sends the support email on OK.
    /// </summary>
    private void MenuDialog_OnClick(object sender, MenuEventArgs e) {
        switch(e.ClickAction) {
            case ClickAction.Close:
                Modal = ModalMode.Off;
                break;
            case ClickAction.Map:
                GotoLobby();
                break;
            case ClickAction.Purchase:
                ShowPurchaseDialog("menu");
                break;
            case ClickAction.Help:
                ShowHelpDialog();
                break;
            case ClickAction.Support:
                GenericDialog dialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
                dialog.Init("", "Press OK to send a support email.\nSupport id: " + UserManager.Instance.User.UserID, delegate() {
                    StatsManager.Instance.QuickEvent("UI_Menu_Support", true);
                    UserManager.Instance.InvokeSupportEmail("Menu");
                }, true);
                DialogManager.Queue(dialog);
                break;
        }
    }

    /// <summary>
    /// With a GameLogic in the scene the lobby is left only when its secondary UI is enabled and no
    /// dialog is open; with none it is left at once. In both paths bonuses are reset and the user
    /// saved only when OnGotoLobby has a listener, so without one just the stat is logged.
    /// </summary>
    public void GotoLobby() {
        GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));
        if(gl != null){
            if(gl.SecondaryUIEnabled && DialogManager.GetCurrentDialogs().Count == 0) {
                StatsManager.Instance.QuickEvent("UI_Menu_ReturnToMap");
                if(OnGotoLobby != null) {
                    UserManager.Instance.ResetBonuses();
                    UserManager.Instance.Save(true);
                    OnGotoLobby(this, EventArgs.Empty);
                }
            }
        }else{
            StatsManager.Instance.QuickEvent("UI_Menu_ReturnToMap");
            if(OnGotoLobby != null) {
                UserManager.Instance.ResetBonuses();
                UserManager.Instance.Save(true);
                OnGotoLobby(this, EventArgs.Empty);
            }
        }
    }

    public void ShowHelpDialog() {
        StatsManager.Instance.QuickEvent("UI_Menu_Help");

        // The help dialog itself is shown by GameLogic; without one only the stat and
        // OnDisplayingHelp happen.
        GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));
        if(gl != null) {
            gl.ShowHelpDialog(IndividualMachineInfoDialog.INFO_BUTTON);
        }

        if(OnDisplayingHelp != null) {
            OnDisplayingHelp();
        }
    }

    public void NotifySoundSettingsChanged() {
        if(OnSoundSettingsChanged != null) {
            OnSoundSettingsChanged();
        }

        // Game volume is reapplied after listeners run, whether or not any are subscribed.
        UserManager.Instance.UpdateGameVolume();
    }

    private void NotifyTournamentSettings() {
        if(OnTournamentSettingsChanged != null) {
            OnTournamentSettingsChanged();
        }
    }

    #endregion

    #region Board win display

    /// <param name="bigwinmode">special case for BigWin modal UI</param>
    public void ShowBoardWin(double value, float time, bool delta, bool scrolling, bool bigwinmode){
        // Clones the board win template, pops it in, holds it and then moves it onto the machine
        // UI's win display, where UpdateWin receives the value and the delta flag. A GameLogic
        // must be in the scene for the classic layout checks.
        GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));

        tk2dTextMesh boardWinInstance = Instantiate(BoardWinDisplay) as tk2dTextMesh;

        boardWinInstance.transform.position = BoardWinDisplay.transform.position;
        boardWinInstance.gameObject.SetActive(false);

        // The lead-in delay is half a second, dropped to zero for classic layouts and for
        // scrolling wins.
        float delay = 0.5f;
        if(gl.CurrentPrimarySlotConfig.ClassicSlotsLayout) {
            delay = 0;
        }
        if(scrolling) {
            delay = 0;
        }
        // Hold fills the time left after the delay, the 0.2 s scale-in and one more second, of
        // which the 0.5 s fly-out uses half. For time 3 and delay 0.5 the hold is 1.3, so the
        // sequence runs 0.5 + 0.2 + 1.3 + 0.5 = 2.5 s, half a second under time.
        float hold = time - (delay + 0.2f + 1);
        double initialValue = value;
        // A scrolling win counts up from 0 to value over the hold, so the text starts as the
        // formatted 0.
        if(scrolling){
            NumberTweenScript numberTween =  boardWinInstance.gameObject.AddComponent<NumberTweenScript>();
            numberTween.Tween(0f, value, hold, null, delay);
            initialValue = 0;
        }
        boardWinInstance.text = Util.CreditFormat(initialValue);

        // Big win mode stretches the hold by 0.5 s, which makes the whole sequence last exactly
        // time, and uses the big win font at half scale with the flashing shader; the normal mode
        // uses a gradient font at triple scale with the normal shader.
        if(bigwinmode) {
            hold += 0.5f;
            boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(15, 160, 0);
            boardWinInstance.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            boardWinInstance.font = BigWinFont;
            boardWinInstance.useGradient = false;
            boardWinInstance.color = Color.white;
            boardWinInstance.GetComponent<Renderer>().material.shader = FlashingShader;
        } else {
            boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(0, 280, 0);
            boardWinInstance.transform.localScale = new Vector3(3f, 3f, 3f);
            boardWinInstance.font = NormalWinFont;
            boardWinInstance.useGradient = true;
            boardWinInstance.color = new Color(254f / 255f, 163f / 255f, 27f / 255f);
            boardWinInstance.color2 = new Color(209f / 255f, 199f / 255f, 3f / 255f);
            boardWinInstance.GetComponent<Renderer>().material.shader = NormalShader;
        }
        // The scale reached after the pop-in, and the scale the text shrinks to while moving to
        // the win display.
        Vector3 destination = new Vector3(1f, 1f, 1f);
        Vector3 endSizeReduction = new Vector3(0.5f, 0.5f, 0.5f);
        // Classic layouts override the position and scales chosen above in either mode, so the
        // pop-in and the fly-out stay small.
        if(gl.CurrentPrimarySlotConfig.ClassicSlotsLayout) {
            boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(15, 96, 0);
            boardWinInstance.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            destination = new Vector3(0.4f, 0.4f, 0.4f);
            endSizeReduction = new Vector3(0.3f, 0.3f, 0.3f);
        }

        Sequence s = new Sequence();
        s.AppendInterval(delay);
        s.AppendCallback(delegate() {
            boardWinInstance.gameObject.SetActive(true);
        });
        s.Append(HOTween.To(boardWinInstance.transform, .2f, new TweenParms().Prop("localScale", destination)));
        s.AppendInterval(hold);
        s.Append(HOTween.To(boardWinInstance.transform, .5f, new TweenParms()
            .Prop("position", CurrentSlotMachineUI.WinDisplay.transform.position)
            .Prop("localScale", endSizeReduction)
        ));
        // The clone is destroyed and the value posted to the win display only when the sequence
        // reaches its end.
        s.AppendCallback(delegate() {
            Destroy(boardWinInstance.gameObject);
            CurrentSlotMachineUI.UpdateWin(value, delta, false);
        });
        s.Play();

        // Overwrites the previous references, so an earlier board win keeps running but
        // DestroyBoardWin can no longer reach it.
        BoardWinDisplayObject = boardWinInstance;
        BoardWinDisplaySequence = s;
    }

    public void DestroyBoardWin() {
        // Destroys the tracked object and jumps its sequence to the end; the two fields are not
        // cleared afterwards.
        if(BoardWinDisplayObject != null) {
            Destroy(BoardWinDisplayObject);
        }
        if(BoardWinDisplaySequence != null) {
            BoardWinDisplaySequence.Complete();
        }
    }

    public void ShowBoardBigWin(float time, BigWinType type, Action actionOnHit) {
        // BigWin is activated before firing, so it runs even when its object was left disabled.
        BigWin.gameObject.SetActive(true);
        BigWin.FireBigWin(time, type, actionOnHit);
    }

    public void CancelBigWin() {
        if(BigWin != null) {
            BigWin.CancelBigWin();
        }
    }

    public void ClearLevelAnimation() {
        CurrentSlotMachineUI.LevelUI.ClearAnimations();
    }

    /// <summary>
    /// Shows text on the board without moving it to the win display: it scales in over 0.2 s, stays
    /// for time seconds and is then destroyed.
    /// </summary>
    public void ShowBoardText(string text, float time) {
        tk2dTextMesh boardWinInstance = Instantiate(BoardWinDisplay) as tk2dTextMesh;

        boardWinInstance.transform.position = BoardWinDisplay.transform.position;
        // The template itself is moved to (0, 280, 0) locally after the clone copied its old
        // position, so the clone is placed at the template's new world position just below.
        BoardWinDisplay.transform.localPosition = new Vector3(0, 280, 0);

        boardWinInstance.text = text;
        boardWinInstance.Commit();

        boardWinInstance.transform.position = BoardWinDisplay.transform.position;
        boardWinInstance.transform.localScale = new Vector3(3f, 3f, 3f);

        Sequence s = new Sequence();
        s.AppendCallback(delegate() {
            // Unity's overloaded null check is also true for a destroyed object, so these
            // callbacks do nothing if the clone was removed before they run.
            if(boardWinInstance != null) {
                boardWinInstance.gameObject.SetActive(true);
            }
        });
        s.Append(HOTween.To(boardWinInstance.transform, .2f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))));
        s.AppendInterval(time);
        s.AppendCallback(delegate() {
            if(boardWinInstance != null) {
                Destroy(boardWinInstance.gameObject);
            }
        });
        s.Play();
    }

    #endregion

    #region Text displays
    
    /// <summary>
    /// Commit makes the text mesh rebuild at once with the new text.
    /// </summary>
    public void UpdateNotif(string text) {
        if(NotifDisplay != null) {
            NotifDisplay.text = text;
            NotifDisplay.Commit();
        }
    }
    
    public void SetLargeNotifLocation(float y) {
        if(LargeNotifDisplay != null) {
            Vector3 pos = LargeNotifDisplay.transform.localPosition;
            pos.y = y;
            LargeNotifDisplay.transform.localPosition = pos;
        }
    }
    
    /// <summary>
    /// A null or empty text hides the large notification instead of showing a blank one.
    /// </summary>
    public void UpdateLargeNotif(string text) {
        if(LargeNotifDisplay != null) {
            if(string.IsNullOrEmpty(text)) {
                LargeNotifDisplay.gameObject.SetActive(false);
            } else {
                LargeNotifDisplay.gameObject.SetActive(true);
                LargeNotifDisplay.text = text;
                LargeNotifDisplay.Commit();
            }
        }
    }

    #endregion

    #region Dialogs

    public void ShowMachineLevelUpDialog(string machineName, int machineLevel, double grantedCredits, double dailyBonusAmount) {
        MachineLevelUpDialog machineLevelUpDialog = DialogManager.CreateDialog<MachineLevelUpDialog>("MachineLevelUpDialog");
        machineLevelUpDialog.Init(machineName, machineLevel, grantedCredits, dailyBonusAmount);
        DialogManager.Queue(machineLevelUpDialog);
    }
    
    /// <summary>
    /// Confirming the notice raises OnJumpToMachine with the config's id, the load type Local and
    /// true as the third argument.
    /// </summary>
    public GenericTextDialog ShowHighRollerUnlockDialog(HighRollerConfig config) {
        string text = "Congratulations, you've unlocked the High Roller Machine! You can access it from the lobby.";
        return ShowGenericTextDialog(text, delegate() {
            if(OnJumpToMachine != null) {
                OnJumpToMachine(config.Id, "Local", true);
            }
        });
    }

    /// <summary>
    /// Shared create, initialise and queue pattern; the dialog is returned so the caller can keep a
    /// handle to it.
    /// </summary>
    public GenericTextDialog ShowGenericTextDialog(string text, Action actionCallback, Action action2Callback = null, bool showHeader = true, bool playSound = true, bool showXButton = false) {
        GenericTextDialog genericTextDialog = DialogManager.CreateDialog<GenericTextDialog>("GenericTextDialog");
        genericTextDialog.Init(text, actionCallback, action2Callback, showHeader, playSound, showXButton);
        DialogManager.Queue(genericTextDialog);
        return genericTextDialog;
    }

    public GenericDialog ShowGenericDialog(string title, string text, Action actionCallback, bool showXButton = false, bool closeOnAction = true) {
        GenericDialog genericDialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
        genericDialog.Init(title, text, actionCallback, showXButton, closeOnAction);
        DialogManager.Queue(genericDialog);
        return genericDialog;
    }

    /// <summary>
    /// Returns null when the config does not call for a bet selection or the dialog cannot be
    /// created; otherwise the dialog is tied to the current machine UI and queued.
    /// </summary>
    public SimpleProgressiveBetDialog ShowProgressiveJackpotDialog(SlotConfig config) {
        if(!SimpleProgressiveBetDialog.ShouldShowBetSelect(config)) {
            return null;
        }

        SimpleProgressiveBetDialog betDialog = DialogManager.CreateDialog<SimpleProgressiveBetDialog>("SimpleProgressiveBetDialog");

        if(betDialog == null) {
            return null;
        }

        betDialog.Init(config, CurrentSlotMachineUI);
        DialogManager.Queue(betDialog);

        return betDialog;
    }

    /// <summary>
    /// Returns the sale dialog only when a sale is active and does not skip to the buy page. A
    /// skipping sale opens the purchase dialog with the sale key plus _skip as source and returns
    /// null, as does the case with no active sale.
    /// </summary>
    public SaleDialog ShowSaleDialog(Action onPurchaseComplete = null){
        if(SaleManager.Instance.ActiveSale != null) {
            if(!SaleManager.Instance.ActiveSale.SkipToBuyPage) {
                SaleDialog saleDialog = DialogManager.CreateDialog<SaleDialog>("SaleDialogB");
                saleDialog.Initialize(onPurchaseComplete);
                DialogManager.Queue(saleDialog);
                return saleDialog;
            } else {
                ShowPurchaseDialog(SaleManager.Instance.ActiveSale.Key + "_skip", onPurchaseComplete: onPurchaseComplete);
            }
        }
        return null;
    }

    public VIPMemberDialog ShowVIPMemberDialog(bool showIntro, Vector3 from, string source, VIPMemberDialog.AnimationType openAnimation = VIPMemberDialog.AnimationType.Static, Action onOpen = null, bool skipQueue = false) {
        VIPMemberDialog vipMemberDialog = DialogManager.CreateDialog<VIPMemberDialog>("VIPMemberDialog");
        vipMemberDialog.Init(showIntro, from, source, openAnimation);
        vipMemberDialog.OnDialogOpen += onOpen;
        DialogManager.Queue(vipMemberDialog, skipQueue);
        return vipMemberDialog;
    }

    /// <summary>
    /// The variant is picked in order: the paged purchase dialog when a ResourceConfig exists, then
    /// the deluxe page when its experiment is on, then the plain dialog. Only the paged variant
    /// honours page; the other two always open MainPage.
    /// </summary>
    public VIPPurchaseDialog ShowPurchaseDialog(string source, string sourceSuffix="", Action onPurchaseComplete = null, string page = "MainPage") {
        ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
        if(resourceConfig != null) {
            VIPPurchaseDialogWithPages dialog = DialogManager.CreateDialog<VIPPurchaseDialogWithPages>("VIPPurchaseDialogWithPages");
            dialog.Initialize(onPurchaseComplete, source, sourceSuffix, page);
            DialogManager.Queue(dialog);
            return dialog;
        } else if (CanShowDeluxeCollectBonusBuyPage()) {
            VIPDeluxePurchaseDialog dialog = DialogManager.CreateDialog<VIPDeluxePurchaseDialog>("VIPPurchaseDialog_2");
            dialog.Initialize(onPurchaseComplete, source, sourceSuffix, "MainPage");
            DialogManager.Queue(dialog);
            return dialog;
        } else {
            VIPPurchaseDialog dialog = DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
            dialog.Initialize(onPurchaseComplete, source, sourceSuffix, "MainPage");
            DialogManager.Queue(dialog);
            return dialog;
        }
    }

    public void ShowLevelUpDialog(Level newLevel, bool hasNewBet, double newBet) {
        // The level up dialog is looked up in the scene, not created; when none is found it is
        // simply not initialised.
        LevelUpV3Dialog dialog = (LevelUpV3Dialog)FindObjectOfType(typeof(LevelUpV3Dialog));
        if(dialog != null){
            dialog.Init(newLevel, hasNewBet, newBet, this);
            dialog.OnComplete += LevelUpDialog_OnComplete;
        }

        // The network level and VIP data are updated whether or not a dialog was found.
        Talvirio.RocketNetwork.Level = newLevel.LevelNum;
        UserManager.Instance.UpdateVIPData();
    }

    public void ShowLevelUpSpinDialog(int level, int spinsGranted) {
        LevelUpSpinDialog levelupSpinDialog = DialogManager.CreateDialog<LevelUpSpinDialog>("LevelUpSpinDialog");
        levelupSpinDialog.Init(level, spinsGranted);
        // Its go-to-wheel action leads back to the lobby through OnGotoLobby.
        levelupSpinDialog.OnGotoWheel += OnLevelUpSpinDialogLobby;
        DialogManager.Queue(levelupSpinDialog);
    }

    private void OnLevelUpSpinDialogLobby() {
        if(OnGotoLobby != null) {
            OnGotoLobby(this, EventArgs.Empty);
        }
    }

    private void LevelUpDialog_OnComplete(object sender, EventArgs e) {
        // The bet didn't appear as a part of the level up dialog, double check if we need to reopen the dialog
        if(UserManager.Instance.User.Level.DialogType == "Bet") {
            GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));
            CurrentSlotMachineUI.ShowBetReminder(false, gl != null ? gl.Bet : CurrentSlotMachineUI.Bet);
        }

        if(OnLevelUpDialogClosed != null) {
            OnLevelUpDialogClosed();
        }
    }

    private void LevelUpDialog_OnGotoNewMachine() {
        
        // Looks up the bundle whose level equals the user's current level; a match jumps to that
        // machine with its load type, and no match falls back to the lobby.
        BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Level == UserManager.Instance.User.Level.LevelNum);
        if(bundle != null) {
            string machineName = bundle.Name;

            string loadType = bundle.LoadType;
            bool fbPurchase = false;
            if(OnJumpToMachine != null) {
                OnJumpToMachine(machineName, loadType, fbPurchase);
            }

        } else if(OnGotoLobby != null) {
            OnGotoLobby(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Drops the summary from y 400 to the centre over 0.5 s with a back ease, holds it 2.5 s, then
    /// hides it at 3 s and stops coin emission. A second sequence deactivates the emitter at 4 s,
    /// giving coins already emitted about a second to finish.
    /// </summary>
    public void DisplayFreeSpinDialog(double amount) {
        GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));
        // The summary's z is taken from the main slot, so this needs a GameLogic in the scene.
        float baseZ = gl.MainSlot.transform.position.z;
        if(CoinDropEmitter != null) {
            CoinDropEmitter.GetComponent<ParticleSystem>().enableEmission = true;
            CoinDropEmitter.SetActive(true);
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1f, 0f, -1f);
        }

        FreeSpinSummaryDialog.SetActive(true);
        FreeSpinSummaryDialog.GetComponentInChildren<tk2dTextMesh>().text = "You won " + Util.CreditFormat(amount) + " credits!";
        FreeSpinSummaryDialog.GetComponentInChildren<tk2dTextMesh>().Commit();
        FreeSpinSummaryDialog.transform.localPosition = new Vector3(FreeSpinSummaryDialog.transform.localPosition.x, 400, baseZ);
        Sequence s1 = new Sequence();
        s1.Append(HOTween.To(FreeSpinSummaryDialog.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0f, 0f, FreeSpinSummaryDialog.transform.localPosition.z)).Ease(EaseType.EaseOutBack)));
        s1.AppendInterval(2.5f);
        s1.AppendCallback(delegate() {
            FreeSpinSummaryDialog.SetActive(false);
            if(CoinDropEmitter != null) {
                CoinDropEmitter.GetComponent<ParticleSystem>().enableEmission = false;
            }
        });
        s1.Play();

        Sequence s2 = new Sequence();
        s2.AppendInterval(4.0f);
        s2.AppendCallback(delegate() {
            if(CoinDropEmitter != null) {
                CoinDropEmitter.SetActive(false);
            }
        });
        s2.Play();
    }
    #endregion

    #region Modal Controls

    /// the master controller to determine what layer is currently active and "blocking" the UI from below
    public ModalMode Modal { 
        get{ return modal; } 
        set{
            // Off and Blocked both hide the backdrop. Dialog, UI and Machine show it and move it
            // to a depth set per mode, and any other mode shows it at its current depth.
            modal = value;

            if(modal == ModalMode.Off || modal == ModalMode.Blocked) { 
                ModalBG.SetActive(false);
            } else {
                ModalBG.SetActive(true);

                Vector3 bgPos = ModalBG.transform.localPosition;

                // this may not work depending on the final layout of the cameras
                switch(modal) {
                    case ModalMode.Dialog:
                        bgPos.z = -18.38f;
                        break;
                    case ModalMode.UI:
                        bgPos.z = 237.137f;
                        break;
                    case ModalMode.Machine:
                        bgPos.z = 998.077f;
                        break;
                }

                ModalBG.transform.localPosition = bgPos;
            }
        }
    }

    /// <summary>
    /// Loads OutOfCreditsDialogV2 unless the XPromoOOC experiment is nonzero and an active cross
    /// promotion has an out-of-credits placement, in which case the cross promotion prefab is
    /// loaded; both are handled through the OutOfCreditsDialogV2 type.
    /// </summary>
    public void DisplayOutOfCreditsDialog (Action onPurchaseComplete = null) {
        string oocType = "OutOfCreditsDialogV2";
        if(UserManager.Instance.GetExperiment("XPromoOOC") != 0) {
            // check if there is an active cross promotion
            var xPromo = CrossPromotionManager.GetCrossPromotion();
            if(xPromo != null && xPromo.Placements.ContainsKey(CrossPromotion.Placement.Ooc))  {
                oocType = "OutOfCreditsDialogXPromo";
            }
        }
        OutOfCreditsDialogV2 oocDialog = DialogManager.CreateDialog<OutOfCreditsDialogV2>(oocType);
        oocDialog.Init(onPurchaseComplete);
        DialogManager.Queue(oocDialog);

        // The voice line and the ad hook run right after queuing, not after the dialog closes.
        SlotsAudioManager.Instance.PlaySound("VO_BuyCredits", null);

        // Show the Ad
        AdManager.Instance.TriggerAdHook("sale_out_of_credits");
    }

    #endregion

    private void RateAppFlow_OnClose(){
        // Completion is raised only while a blocking dialog is still present.
        if(HasDialogBlock() && OnDialogBlockComplete != null) {
            OnDialogBlockComplete();
        }
    }

    public bool TryRateAppFlow(double winMultiplier){
        // The win multiplier decides eligibility; when allowed, the first rate step is created and
        // queued, and closing it replays the roll-up sound and refreshes credits.
        bool canShow = RateAppDialogV2.CanShowFromMultiplier(winMultiplier);
        if(canShow){
            RateAppDialogV2 dialog = DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1", false);
            dialog.OnClose += delegate() {
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f);
                CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
            };
        }

        return canShow;
    }

    /// <summary> 
    /// Toasters to appear above the current SlotMachine. 
    /// iff there is a current SlotMachineUI object to do it.
    /// </summary>
    public void ShowTopToaster(ToasterConfig config) {
        // The start sits 170 units above the fixed end, at (0, 321.1, 297.2), so the toaster
        // slides down into place.
        if(Toaster == null || config == null) {
            return;
        }
        config.EndPosition = new Vector3(0f, 151.1f, 297.2f);
        config.StartPosition = config.EndPosition + new Vector3(0, 170, 0);
        Toaster.Queue(config);
    }

    public void ShowProgressiveToaster(ToasterConfig config) {
        if(Toaster == null || config == null) {
            return;
        }

        // Progressive toasters last 3 s, slide down 170 units from y 329.1 to 159.1 and use the
        // sliced prefab.
        config.Duration = TimeSpan.FromSeconds(3);
        config.EndPosition = new Vector3(0f, 159.1f, 297.2f);
        config.StartPosition = new Vector3(0f, 329.1f, 297.2f);
        config.ToasterPrefabOverride = SlicedToasterPrefab;
        Toaster.Queue(config);
    }

    public ToasterConfig ShowVIPToaster(ToasterConfig config) {
        if(Toaster == null || config == null) {
            return null;
        }

        // VIP toasters last 6 s, slide from y 329.1 to 157 and use the VIP prefab; the config is
        // returned so the caller keeps a handle to it.
        config.Duration = TimeSpan.FromSeconds(6);
        config.EndPosition = new Vector3(0f, 157f, 297.2f);
        config.StartPosition = new Vector3(0f, 329.1f, 297.2f);
        config.ToasterPrefabOverride = VIPToasterPrefab;
        Toaster.Queue(config);
        return config;
    }

    public void ShowChallengeToaster(Challenge challenge, double prevProgress, double currentProgress) {
        if(Toaster == null) {
            return;
        }

        // An experiment value of 1 selects the V2 prefab with its single-progress init; any other
        // value uses the bar that animates from the previous to the current progress.
        bool isV2 = UserManager.Instance.GetExperiment("ChallengesV2UI") == 1;

        // Any challenge toaster still held is dismissed first, so a newer update replaces it.
        if(ChallengeToasterConfig != null) {
            Toaster.DismissToaster(ChallengeToasterConfig);
        }

        ToasterConfig config = new ToasterConfig {
            Duration = TimeSpan.FromSeconds(6),
            EndPosition = new Vector3(0f, 157f, 297.2f),
            StartPosition = new Vector3(0f, 329.1f, 297.2f),
            ToasterPrefabOverride = isV2 ? (ToasterView)ChallengeToasterPrefabV2 : ChallengeToasterPrefab,
            AnimationTime = 1f,
            OnInit = delegate(ToasterView view) {
                // OnInit runs with the created view; the as casts skip initialisation when the
                // view is not the expected type.
                if(isV2){
                    ChallengeToasterViewV2 toaster = view as ChallengeToasterViewV2;
                    if(toaster != null){
                        toaster.InitToaster(challenge, currentProgress);
                    }
                }else{
                    ChallengeToasterView toaster = view as ChallengeToasterView;
                    if(toaster != null){
                        toaster.InitBar(challenge, prevProgress, currentProgress);
                    }
                }
                GameLogic gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
                // When no machine config is found, this fixed name is logged as the source.
                var machineName = "SentinelPlaceholder";
                if(gameLogic != null && gameLogic.CurrentSlotMachine != null && gameLogic.CurrentSlotMachine.Config != null) {
                    machineName = gameLogic.CurrentSlotMachine.Config.Name;
                }

                StatsManager.Instance.LogEvent("challengeToasterView", new Dictionary<string, object> { { "source", machineName }, { "challengeName", challenge.Key } });
            },
        };

        Toaster.Queue(config);
        ChallengeToasterConfig = config;
    }

    /// <summary>
    /// Activates the modal prefab and fades its alpha to the recorded backdrop alpha over 0.55 s.
    /// </summary>
    public void ShowModalBG() {
        ModalPrefab.SetActive(true);

        // poor man's dialog management.
        float desiredZ = 1f;
        // An open AchievementInfoDialog moves the backdrop to z -380 instead of 1.
        if(DialogManager.GetCurrentDialogs().Exists(d => d is AchievementInfoDialog)){
            desiredZ = -380f;
        }

        ModalPrefab.transform.localPosition = new Vector3(ModalPrefab.transform.localPosition.x,
            ModalPrefab.transform.localPosition.y, desiredZ);

        tk2dSprite prefabTex = ModalPrefab.GetComponent<tk2dSprite>();

        // A running fade is killed and the new one continues from the current alpha; with none
        // running the alpha is reset to 0 so the fade starts from transparent.
        if(ModalTween != null) {
            ModalTween.Kill();
        } else {
            prefabTex.color = new Color(prefabTex.color.r, prefabTex.color.g, prefabTex.color.b, 0f);
        }

        // HOTween drives the ModalAlpha property by its name, so renaming that property breaks
        // both fades.
        ModalTween = HOTween.To(this, 0.55f, new TweenParms()
            .Prop("ModalAlpha", ModalBGAlpha)
            .OnComplete(delegate() { ModalTween = null; }));
    }

    public void HideModalBG() {
        if(ModalPrefab != null) {
            // An overlapping fade is killed and the prefab hidden at once; a fade to 0 still
            // starts afterwards and hides it again when it completes.
            if(ModalTween != null) {
                Debug.LogWarning("Called HideModalBG while it was already running; forcing it to hide!");
                ModalTween.Kill();
                ModalPrefab.SetActive(false);
            }

            ModalTween = HOTween.To(this, 0.55f, new TweenParms()
            .Prop("ModalAlpha", 0)
            .OnComplete(delegate() {
                ModalPrefab.SetActive(false);
                ModalTween = null;
            }));
        }

    }
    /// <summary>
    /// Backing value for ModalAlpha; the setter also writes it into the prefab sprite's colour,
    /// keeping its RGB.
    /// </summary>
    float modalAlpha = 0f;
    public float ModalAlpha {
        get{ return modalAlpha; }
        set { 
            modalAlpha = value;
            tk2dSprite prefabTex = ModalPrefab.GetComponent<tk2dSprite>();
            prefabTex.color = new Color(prefabTex.color.r, prefabTex.color.g, prefabTex.color.b, modalAlpha);
        }
    }

    /// <summary>
    /// The real-time tournament takes precedence: when it can show, this returns false. Otherwise
    /// tournaments must be enabled for the user and configured for the machine, and the
    /// TournamentsV2 experiment must equal 1.
    /// </summary>
    public static bool CanShowTournamentUI(string machineName) {
        // Check if we're showing the real tournament.. if so, we should not be showing the fake tournament UI.
        if(RTTournamentManager.Instance.CanShow(UserManager.Instance)) {
            return false;
        }

        return !UserManager.Instance.User.TournamentsDisabled &&
               GameConfig.Instance.HasTournamentConfigForMachine(machineName) &&
               UserManager.Instance.GetExperiment("TournamentsV2") == 1;
    }

    public void ShowDialogLayer() {
        if(DialogLayer != null) {
            DialogLayer.SetActive(true);
        }
    }

    public void HideDialogLayer() {
        if(DialogLayer != null) {
            DialogLayer.SetActive(false);
        }
    }

    public void ShowCoinExplosion() {
        // Each call schedules its own timer that deactivates the explosion after 4 s.
        CoinExplosion.SetActive(true);
        Sequence destroyCoinExplosion = new Sequence();
        destroyCoinExplosion.AppendInterval(4.0f);
        destroyCoinExplosion.AppendCallback(delegate() {
            if(CoinExplosion != null) {
                CoinExplosion.SetActive(false);
            }
        });
        destroyCoinExplosion.Play();
    }

    /// <summary>
    /// With a MissionAppConfig the bonus is ready when more than DailyBonusMinuteDuration minutes
    /// have passed since the last collection or the user holds any HourlyBonusSession resource;
    /// otherwise the time test alone decides. With a duration of 60 and a last collection 61
    /// minutes ago, both branches return true.
    /// </summary>
    public bool CanCollectDailyBonus() {
        User user = UserManager.Instance.User;
        if(PlatformConstants.GetConfig<MissionAppConfig>() != null) {
            return DateTime.Now - user.LastCollection > TimeSpan.FromMinutes(user.DailyBonusMinuteDuration) 
                    || UserManager.Instance.User.GetResource("HourlyBonusSession").Count > 0;
        } else {
            return DateTime.Now - user.LastCollection > TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
        }
    }

    public bool CanShowDeluxeCollectBonusBuyPage() {
        // Any positive experiment value turns the deluxe page on, not only 1.
        return UserManager.Instance.GetExperiment("DeluxeUpdatedPurchasePage") > 0;
    }
}
