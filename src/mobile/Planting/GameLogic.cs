/*
 * Runs one slot machine scene. Start finds the UILogic, shows only the main screen and picks a
 * valid starting bet. It builds the achievement dialog for high-roller machines and subscribes to
 * UI events; OnDestroy removes those subscriptions. Transition swaps among the main, free-spin,
 * bonus and progressive screens by a flip tween, a solid colour fade or an instant swap, and a
 * transition dialog can hold the swap until UITransitionConfirm runs the stored action. Most
 * handlers act through CurrentScreen's SlotMachineView and its state machine, and the Bet setter
 * mirrors every bet change into the UI.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Parse;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Easing;

public class GameLogic : MonoBehaviour
{		
	/// <summary>
	/// Every screen of the machine. CurrentSlotMachine returns the machine of the first
	/// SlotMachineView in this array, TieIntoUI builds effects on each SlotMachineView, and the
	/// fade and instant transition paths hide every entry before showing the target.
	/// </summary>
	public ScreenBehavior[] Screens = null;
	/// <summary>
	/// MainSlot, FreeSpinSlot, Bonus and Progressive are the targets Transition picks from; any of
	/// them may be null, since ToggleVisibility ignores null.
	/// </summary>
	public ScreenBehavior MainSlot = null;
	public ScreenBehavior FreeSpinSlot = null;
	public ScreenBehavior Bonus = null;
	public ScreenBehavior Progressive = null;
	public GameObject ReelPrefab = null;
	public InMachineProgressMeter ProgressMeter = null;
	public AudioClip EnterAudio = null;
	
	public AchievementDialog AchievementDialog
	{
		get;
		set;
	}
	
	public bool InMachineProgressionEnabled
	{
		get;
		set;
	}
	
	public ScreenBehavior CurrentScreen
	{
		get;
		set;
	}
	
	public bool SecondaryUIEnabled
	{
		get;
		set;
	}
	
	public BGManager	Background			= null;
	public tk2dSpriteCollectionData	ArtSet	= null;
	public UILogic		UI					= null;
	public float		LargeNotifPosition	= 0f;
	public bool			SameScreenBonusRound;
	
	/// <summary>
	/// Raised at the end of every transition path. TransitionMidway is raised just before the
	/// screens swap, but only on the fade and instant paths; flip transitions raise only
	/// TransitionComplete.
	/// </summary>
	public event EventHandler TransitionComplete;
	public event EventHandler TransitionMidway;
	public event EventHandler<SlotSelectEventArgs> OnSlotSelected;
	public event EventHandler OnGotoLobby;
	public event EventHandler OnDirectSlotJump;

	// Use this for initialization
	void Start ()
	{
		// Everything below depends on the UILogic found next, and later steps use
		// CurrentSlotMachine, which needs Screens to hold a SlotMachineView.
		StatsManager.Instance.QuickEvent("Machine_Started");

		// init the slot machine
		UI = (UILogic)FindObjectOfType(typeof(UILogic));
		tk2dUIManager.Instance.UICamera = UI.Camera;
		UI.Camera.gameObject.SetActive(true);
		
		// Start shows only the main screen and hides the others. Showing a screen also sends its
		// ScreenType to the background as a message.
		CurrentScreen = MainSlot;
		ToggleVisibility(MainSlot, true);
		ToggleVisibility(Bonus, false);
		ToggleVisibility(Progressive, false);
		ToggleVisibility(FreeSpinSlot, false);
		
		// This is the LoadTarget object that JumpToMachine creates; it carries the machine name,
		// load type and high-roller flag for this scene.
		LoadTarget loadTarget = (LoadTarget)FindObjectOfType(typeof(LoadTarget));
		PersistedLogicManager.Instance.SetMachineFilter(loadTarget.MachineName);

		
		// The achievement dialog exists only for high-roller loads whose UI supplies a dialog
		// prefab.
		if(loadTarget.IsHighRoller && UI.AchievementsDialog != null)
		{
			this.AchievementDialog = Instantiate<AchievementDialog>(UI.AchievementsDialog);
			this.AchievementDialog.Build(UserManager.Instance.User, GameConfig.Instance);
			this.AchievementDialog.LobbyButton.OnClick += () => {
				// The lobby button reactivates the UI before forwarding the request, and only when
				// something is subscribed to OnGotoLobby.
				if (this.OnGotoLobby != null)
				{
					UI.ActivateUI();
					this.OnGotoLobby(this, EventArgs.Empty);
				}
			};
			
			this.AchievementDialog.RulesButton.OnClick += () => {
				// This flag makes UIHelpClosed reopen the achievement dialog instead of returning
				// to the reels; UIHelpClosed then resets the flag to true.
				this.helpReturnsToGame = false;
				this.ShowHelpDialog(IndividualMachineInfoDialog.ACHIEVEMENT_BUTTON);
				this.AchievementDialog.gameObject.SetActive(false);
			};
			
			this.AchievementDialog.PlayButton.OnClick += this.PlayButton_OnClick;
			
			this.AchievementDialog.OnInfoClick += this.AchievementInfo_OnClick;
			
			this.AchievementDialog.OnLockedClick += this.AchievementInfo_OnLockedClick;
		}
		
		bool machineIsProgressive = IsMachineProgressive(loadTarget.MachineName);
		// With direction 0, AdjustBet snaps the user's default bet onto the bet list for the
		// current level. Update later copies the stored amount into Bet on its first pass.
		UserManager.Instance.User.BetAmount = AdjustBet(0, UserManager.Instance.GetDefaultBet(CurrentSlotMachine.Config));
		if(machineIsProgressive)
		{
			// MinQualifyingBet is set only for progressive machines. On other machines it stays 0,
			// so IsQualifyingBet holds for any non-negative bet.
			MinQualifyingBet = GameConfig.Instance.GetProgressiveConfigForMachine(loadTarget.MachineName).MinBet;
		}
		
		if(loadTarget.IsHighRoller)
		{
			UI.CurrentSlotMachineUI.SetHighRollerUIState(true);
		}
		else if(machineIsProgressive)
		{
			UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
		}
		else
		{
			UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
			// Level UI is enabled only on machines that are neither high-roller nor progressive,
			// and only when the last bundle is a full lobby.
			if(UserManager.Instance.User.LastBundleConfig.IsFullLobby())
			{
				UI.CurrentSlotMachineUI.EnableMachineLevelUI(loadTarget.Rarity);
			}
		}
		
		// The state machine gets a reference to this game, and any GameState that was waiting for
		// the scene is told its transition has finished.
		GameStateMachine.Instance.Game = this;
		GameState state = GameStateMachine.Instance.CurrentState as GameState;
		if(state != null)
			state.TransitionComplete();
		
		UI.UIAdjustmentsAllowed = true;
		SecondaryUIEnabled = true;

		// PlayButton_OnClick, UIHelpClosed and the transition paths set Modal back to Off.
		UI.Modal = ModalMode.Blocked; //prevent odd timing of useractive, from spinning with notif up, etc.
		
		TieIntoUI();
		
		// make sure we are putting up according to this env's spot
		UI.SetLargeNotifLocation(LargeNotifPosition);
		
		// This looks up bets for the player's level plus 10, unlike AdjustBet, which uses the
		// current level. The bet buttons are disabled only when exactly one bet comes back.
		List<Bet> bets = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum+10);
		UI.CurrentSlotMachineUI.SetBetButtonStates((bets.Count == 1) ? false : true);
		
		// With a uniform value in 0 to 1, the intro sound plays about half the time.
		float rand = UnityEngine.Random.Range(0f, 1f);
		// play a random slot intro sound. Don't worry about it waiting to play if other sounds are playing.
		if(rand < 0.5f) {
			SlotsAudioManager.Instance.Play(EnterAudio, 1f, 0f, -1f);
		}
		
		if(ProgressMeter != null && ProgressMeter.gameObject != null)
		{		
			// In-machine progression is on when any payout's reward type contains "BonusFragment".
			// The meter object is shown or hidden to match.
			InMachineProgressionEnabled = CurrentSlotMachine.Config.Payouts.Exists(p=>p.RewardType.Contains("BonusFragment"));
			ProgressMeter.gameObject.SetActive(InMachineProgressionEnabled);
		}
		else
		{
			InMachineProgressionEnabled = false;
		}
		
		if(InMachineProgressionEnabled && ProgressMeter != null)
		{
			ProgressMeter.Initialize(loadTarget.MachineName);
		}
		
		if(UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null)
		{
			// The window is activated before StartTournament and then set to whatever
			// CanShowTournamentUI allows. The reels then move to the "tournament" position without
			// animation.
			UI.TournamentWindow.gameObject.SetActive(true);
			UI.TournamentWindow.StartTournament(loadTarget.MachineName);
			UI.TournamentWindow.gameObject.SetActive(UILogic.CanShowTournamentUI(loadTarget.MachineName));
			
			ShiftSlotMachine("tournament", false);
		}
		
		// UIActive gates both Update's re-showing of the tournament window and
		// UI_OnTournamentSettingsChanged.
		UIActive = true;
		
		StatsManager.Instance.QuickEvent("Machine_StartComplete");

		// the user now has the same achievement set for all HR machines, so clear it on load in case the last bundle got updated with new ones
		UserManager.Instance.ResetBonuses (CurrentSlotMachine.Config);
		UserManager.Instance.Save(true);

	}
	
	private void AchievementInfo_OnClick(Engine.Config.Achievement achievement)
	{
		this.ShowAchievementInfoDialog(achievement);
	}
	
	private void AchievementInfo_OnLockedClick()
	{
		this.AchievementDialog.ShowLockedDialog("Complete the current open trials to unlock more and gain rewards!");
	}
	
	/// <summary>
	/// A machine counts as progressive when the game config holds a progressive config for its
	/// name.
	/// </summary>
	public static bool IsMachineProgressive(string machineName)
	{
		return GameConfig.Instance.HasProgressiveConfigForMachine(machineName);
	}
	
	/// <summary>
	/// Returns true when the last bundle has a high-roller config whose Id equals the machine name;
	/// a missing config list gives false.
	/// </summary>
	public static bool IsHighRoller(string machineName)
	{
		List<Engine.HighRollerConfig> highRollerConfigs = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs;
		if(highRollerConfigs == null)
		{
			return false;
		}
		
		Engine.HighRollerConfig config = highRollerConfigs.FirstOrDefault( c => c.Id == machineName );
		return !(config == null);
	}
	
	/// <summary>
	/// Closes the achievement dialog and restores the reels, the UI and input.
	/// </summary>
	private void PlayButton_OnClick()
	{
		this.AchievementDialog.gameObject.SetActive(false);
		this.CurrentScreen.gameObject.SetActive(true);
		this.ActivateUI();
		UI.Modal = ModalMode.Off;
	}
	
	/// <summary>
	/// The callback is added to the dialog's OnClose event. A null callback adds no handler,
	/// because combining a null delegate has no effect.
	/// </summary>
	public void ShowAchievementInfoDialog(Engine.Config.Achievement achievement, Action callback = null)
	{
		AchievementInfoDialog infoDialog = UI.DialogManager.CreateDialog<AchievementInfoDialog>("AchievementInfo");
		infoDialog.Build(achievement, UserManager.Instance.User);
		infoDialog.OnClose += callback;
		UI.DialogManager.Queue(infoDialog);
	}
	
	/// <summary>
	/// Each subscription here is removed in UntieFromUI, which OnDestroy calls. A handler added
	/// here must also be removed there, or it stays attached to the UI after this machine is gone.
	/// </summary>
	void TieIntoUI()
	{		
		UI.OnUIMenuClicked += UI_UIMenuClicked;
		UI.OnLevelUpDialogClosed += UI_OnLevelUpDialogClosed;
		UI.OnUISpin += UISpin;
		UI.OnUISpin_Down += UISpin_Down;
		UI.OnUISpin_Up += UISpin_Up;
		UI.OnUIAddBet += UIAddBet;
		UI.OnUISubBet += UISubBet;
		UI.OnUIMaxBet += UIMaxBet;
		UI.OnUITransitionConfirm += UITransitionConfirm;
		UI.OnGotoLobby += UI_OnGotoLobby;
		UI.OnJumpToMachine += UI_OnJumpToMachine;
		UI.OnShakeScreen += UI_OnShakeScreen;
		UI.OnDisplayingHelp += UI_OnDisplayingHelp;
		UI.OnMusicPlayed += UI_OnMusicPlayed;
		UI.OnSoundSettingsChanged += UI_OnSoundSettingsChanged;
		UI.OnTournamentSettingsChanged += UI_OnTournamentSettingsChanged;
		
		if (UI.CurrentSlotMachineUI.AchievementButton != null)
		{
			UI.CurrentSlotMachineUI.AchievementButton.OnClick += this.OnShowAchievements;
		}
		
		// Showing a screen below also hooks the in-machine help trigger and points each reel
		// view's doober effects at the diamonds display.
		EnableHelpTrigger(true);
		
		foreach(ScreenBehavior s in Screens)
		{
			if(s is SlotMachineView)
			{
				(s as SlotMachineView).DooberTarget = UI.CurrentSlotMachineUI.LevelUI.Diamonds;
				(s as SlotMachineView).BuildEffects();
			}
		}
		
		UI.RateAppFlow.ShouldFireOnLobbyLoad = true;
	}
	
	/// <summary>
	/// Looks for a child named "HelpTrigger" under the achievement UI. It returns quietly if the
	/// achievement UI, the child or its tk2dUIItem is missing, so enabling and disabling are both
	/// no-ops then.
	/// </summary>
	void EnableHelpTrigger(bool enabled)
	{
		if(UI.CurrentSlotMachineUI.AchievementUI == null)
			return;

		Transform helpTriggerTransform = UI.CurrentSlotMachineUI.AchievementUI.transform.FindChild("HelpTrigger");
		if(helpTriggerTransform == null)
			return;

		tk2dUIItem helpTrigger = helpTriggerTransform.gameObject.GetComponent<tk2dUIItem>();
		if(helpTrigger == null)
			return;

		if(enabled)
			helpTrigger.OnClick += UI_OnHelpTrigger;
		else
			helpTrigger.OnClick -= UI_OnHelpTrigger;
	}
	
	/// <summary>
	/// Queues the machine help dialog, then hides the reels and deactivates the UI, the same as any
	/// other help display.
	/// </summary>
	void UI_OnHelpTrigger()
	{
		// in-mach. help dialog

		ShowHelpDialog(IndividualMachineInfoDialog.INFO_BUTTON);
		UI_OnDisplayingHelp();
	}
	
	void UntieFromUI()
	{
		UI.OnUIMenuClicked -= UI_UIMenuClicked;
		UI.OnLevelUpDialogClosed -= UI_OnLevelUpDialogClosed;
		UI.OnUISpin -= UISpin;
		UI.OnUISpin_Down -= UISpin_Down;
		UI.OnUISpin_Up -= UISpin_Up;
		UI.OnUIAddBet -= UIAddBet;
		UI.OnUISubBet -= UISubBet;
		UI.OnUIMaxBet -= UIMaxBet;
		UI.OnUITransitionConfirm -= UITransitionConfirm;
		UI.OnGotoLobby -= UI_OnGotoLobby;
		UI.OnJumpToMachine -= UI_OnJumpToMachine;
		UI.OnShakeScreen -= UI_OnShakeScreen;
		UI.OnDisplayingHelp -= UI_OnDisplayingHelp;
		UI.OnMusicPlayed -= UI_OnMusicPlayed;
		UI.OnSoundSettingsChanged -= UI_OnSoundSettingsChanged;
		UI.OnTournamentSettingsChanged -= UI_OnTournamentSettingsChanged;
		
		if(UI.CurrentSlotMachineUI.AchievementButton != null)
		{
			UI.CurrentSlotMachineUI.AchievementButton.OnClick -= this.OnShowAchievements;
		}
		
		EnableHelpTrigger(false);
	}
	
	void UI_OnSoundSettingsChanged ()
	{
		// DontRequireReceiver means the message raises no error when the background has no
		// UpdateSounds method.
		Background.SendMessage("UpdateSounds", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// The window is only touched while the UI is active. It is opened or closed only when the
	/// machine has a tournament config and the "TournamentsV2" experiment value is 1.
	/// </summary>
	private void UI_OnTournamentSettingsChanged()
	{
		if (UIActive && UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null)
		{
			UI.TournamentWindow.gameObject.SetActive(UILogic.CanShowTournamentUI(CurrentSlotMachine.Config.Name));
			if (GameConfig.Instance.HasTournamentConfigForMachine(CurrentSlotMachine.Config.Name) && UserManager.Instance.GetExperiment("TournamentsV2") == 1)
			{
				if (UserManager.Instance.User.TournamentsDisabled)
				{
					UI.TournamentWindow.CloseWindow(true);
				}
				else
				{
					UI.TournamentWindow.OpenWindow(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Logs the jump, notifies OnDirectSlotJump subscribers, turns off the UI camera, and then
	/// starts loading the target machine.
	/// </summary>
	void UI_OnJumpToMachine (string machineName, string loadType, bool isHighRoller)
	{
		StatsManager.Instance.LogEvent("Machine_DirectJump", new Dictionary<string, object> {  
			{"MachineName", machineName }
		});
				
		if(this.OnDirectSlotJump != null)
		{
			this.OnDirectSlotJump(this,System.EventArgs.Empty);
		}
		
		UI.Camera.gameObject.SetActive(false);
		
		JumpToMachine(machineName, loadType, isHighRoller);
	}
	
	/// <summary>
	/// Creates a new GameObject named "LoadTarget" that carries the request, then asks Util to load
	/// the slot level for the machine name.
	/// </summary>
	public static void JumpToMachine (string machineName, string loadType, bool isHighRoller)
	{
		GameObject go = new GameObject("LoadTarget");
		LoadTarget loader = go.AddComponent<LoadTarget>();		
		loader.MachineName = machineName;
		loader.LoadType = loadType;
		loader.IsHighRoller = isHighRoller;
		Util.LoadSlotLevel(machineName);
	}
	
	/// <summary>
	/// Sets the stats location to "lobby" before forwarding the event with its original sender.
	/// </summary>
	void UI_OnGotoLobby (object sender, EventArgs e)
	{
		StatsManager.Instance.GameLocation = "lobby";
		
		if(this.OnGotoLobby != null)
		{
			this.OnGotoLobby(sender, e);
		}
	}
	
	/// <summary>
	/// Opening the menu first clears win animations and stops autospin. The menu itself opens only
	/// while the secondary UI is enabled.
	/// </summary>
	void UI_UIMenuClicked ()
	{
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
		if(SecondaryUIEnabled)
			UI.OpenMenu("slotmachine");
	}
	void UI_OnUIQuestsClicked() {
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
	}
	
	
	
	
	
	/// <summary>
	/// A bet qualifies when it is at least MinQualifyingBet. For example, with a minimum of 500, a
	/// bet of 500 qualifies and a bet of 400 does not.
	/// </summary>
	public bool IsQualifyingBet
	{
		get { return (this.Bet >= this.MinQualifyingBet); }
	}
	
	public double MinQualifyingBet = 0.0;	
	
	private void UI_OnLevelUpDialogClosed()
	{
		// Assigning Bet to itself reruns the setter, which recomputes the Exp symbol value and
		// pushes the bet to the UI. AdjustBet then refreshes the bet button states for the new
		// level; its return value is dropped, so Bet does not change.
		Bet = Bet;
		AdjustBet(0, Bet);
		CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
	}
	
	/// <summary>
	/// With no blocking dialog, the view is told at once that its animation is done. Otherwise
	/// autospin stops and the signal waits for UI_OnDialogBlockComplete.
	/// </summary>
	public void WaitForBlockingDialog()
	{
		if( !UI.HasDialogBlock() )
		{
			CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
			return;
		}		

		Autospinning = false;
		UI.OnDialogBlockComplete += UI_OnDialogBlockComplete;
	}
	private void UI_OnDialogBlockComplete()
	{
		// The handler unsubscribes itself first, so one WaitForBlockingDialog call leads to one
		// completion signal.
		UI.OnDialogBlockComplete -= UI_OnDialogBlockComplete;
		if(CurrentScreen != null && CurrentScreen.GetComponent<SlotMachineView>() != null)
		{
			CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
		}
	}
	bool helpReturnsToGame = true;
	public void UIHelpClosed()
	{
		StatsManager.Instance.QuickEvent("Machine_HelpClosed");

		// The machine is marked as having had its help viewed, provided the config chain is not
		// null.
		if(this.CurrentSlotMachine != null && this.CurrentSlotMachine.Config != null && this.CurrentSlotMachine.Config.Name != null)
		{
			UserManager.Instance.User.SetViewedHelpForMachine (this.CurrentSlotMachine.Config.Name);
		}

		if (helpReturnsToGame)
		{
			if(CurrentScreen != null && CurrentScreen.gameObject != null)
			{
				CurrentScreen.gameObject.SetActive(true);
			}
			ActivateUI();
			UI.Modal = ModalMode.Off;
		}
		else
		{
			
			if (this.AchievementDialog != null && this.AchievementDialog.gameObject != null)
			{
				this.AchievementDialog.gameObject.SetActive(true);
			}
			
			this.helpReturnsToGame = true;
		}
	}
	
	/// <summary>
	/// Hides the reels behind the background and deactivates the UI while help is shown;
	/// UIHelpClosed restores them.
	/// </summary>
	void UI_OnDisplayingHelp()
	{
		CurrentScreen.gameObject.SetActive(false);
		Background.gameObject.SetActive(true);
		DeactivateUI();
	}
	
	/// <summary>
	/// The dialog is rebuilt on each open, so it reflects the user's current progress.
	/// </summary>
	private void OnShowAchievements()
	{
		CurrentScreen.GetComponent<SlotMachineView>().StopAnimations(false);
		CurrentScreen.gameObject.SetActive (false);
		Background.gameObject.SetActive(true);
		DeactivateUI();
		
		this.AchievementDialog.Build(UserManager.Instance.User, GameConfig.Instance);
		this.AchievementDialog.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Hides the shared UI, the progress meter when progression is on, and the tournament window,
	/// and clears UIActive so Update will not re-show the window.
	/// </summary>
	public void DeactivateUI()
	{
		UI.DeactivateUI();
		UIActive = false;
		
		if(InMachineProgressionEnabled)
		{
			ProgressMeter.gameObject.SetActive(false);
		}
		
		if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null)
		{
			UI.TournamentWindow.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Reverses DeactivateUI. The tournament window comes back only when CanShowTournamentUI allows
	/// it for this machine.
	/// </summary>
	public void ActivateUI()
	{
		UI.ActivateUI();
		if(InMachineProgressionEnabled)
		{
			ProgressMeter.gameObject.SetActive(true);
		}
		
		UIActive = true;
		
		if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null && UILogic.CanShowTournamentUI(CurrentSlotMachine.Config.Name))
		{
			UI.TournamentWindow.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Returns the machine of the first SlotMachineView in Screens, whichever screen is current, or
	/// null if Screens holds none.
	/// </summary>
	public ISlotMachine CurrentSlotMachine
	{
		get
		{
			foreach(ScreenBehavior s in Screens)
			{
				if(s is SlotMachineView)
				{
					return (s as SlotMachineView).Machine;
				}
			}
			return null;
		}
	}
	
	public ScreenStateMachine CurrentScreenStateMachine
	{
		get
		{
			return CurrentScreen.GetStateMachine();
		}
	}

	/// <summary>
	/// Awake runs before Start, so the game config is loaded from the "Game" text resource before
	/// Start and the bet code read from it. The load is skipped when the config is already loaded.
	/// </summary>
	void Awake()
	{		  
		// hack in config access
		if(!GameConfig.Instance.Loaded)
		{
			TextAsset asset = Resources.Load("Game") as TextAsset;
			Stream stream = new MemoryStream(asset.bytes);
			GameConfig.Instance.LoadConfig(stream);
		}
	}
	
	/// <summary>
	/// Teardown order matters here. The UI is still needed for cancelling effects, unsubscribing
	/// and destroying the machine UI, so UI and the other references are nulled only at the end.
	/// Then all HOTween tweens are killed and every HOTweenComponent in the scene is destroyed.
	/// </summary>
	void OnDestroy()
	{
		UI.OnDialogBlockComplete -= UI_OnDialogBlockComplete;
		// something between mach to lobby lost references to the big win particles in the ui
		UI.CancelBigWin();
		UI.ClearLevelAnimation();
		
		UserManager.Instance.Save (true);
		UntieFromUI();
		UI.DestroyMachineUI();
		Screen.sleepTimeout = SleepTimeout.SystemSetting;		
		SymbolViewPool.Instance.FlushAvailable();
		
		HOTween.Kill();
		
		HOTweenComponent[] hots = FindObjectsOfType<HOTweenComponent>();
		foreach(HOTweenComponent hot in hots)
			Destroy(hot);
		
		if(SlotLoader.LatestLoader != null)
		{
			SlotLoader.LatestLoader.Cleanup();
			SlotLoader.LatestLoader = null;
			SlotLoader.LatestMachine = null;
		}

		Screens = null;
		MainSlot = null;
		FreeSpinSlot = null;
		Bonus = null;
		Progressive = null;
		ReelPrefab = null;
		ProgressMeter = null;
		EnterAudio = null;
		Background = null;
		ArtSet = null;
		UI = null;
		AchievementDialog = null;
		CurrentScreen = null;
	}
	
	private bool	UIActive;
	/// <summary>
	/// On the first Update that finds the machine UI, credits, a zero win, the stored bet and
	/// experience are pushed to it, and then this flag is cleared.
	/// </summary>
	private bool	initRequired = true;
	
	void Update ()
	{
		if (UI == null || UI.CurrentSlotMachineUI == null)
		{
			return;
		}

		if(initRequired)
		{
			UI.CurrentSlotMachineUI.UpdateCredits( UserManager.Instance.User.Credits, true, false );
			UI.CurrentSlotMachineUI.UpdateWin( 0, false, true );
			
			Bet = UserManager.Instance.User.BetAmount;
			
			UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true, 1f);
			
			this.initRequired = false;
		}
		
		// While the UI is active, the tournament window is re-shown on any frame where it is
		// hidden but CanShowTournamentUI allows it.
		if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null && CurrentSlotMachine != null && CurrentSlotMachine.Config != null 
		    && UIActive && 
		    !UI.TournamentWindow.gameObject.activeSelf && UILogic.CanShowTournamentUI(CurrentSlotMachine.Config.Name))
		{
			UI.TournamentWindow.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The reminder shows when the bet is not the highest for the level and is under 5% of credits.
	/// For example, with 10000 credits, a bet of 400 is under the 500 cutoff and triggers it, while
	/// 600 does not.
	/// </summary>
	public void LoadingBetReminder()
	{
		List<Bet> bets = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
		if(Bet != bets[bets.Count-1].BetAmount && Bet < UserManager.Instance.User.Credits * 0.05)
		{
			UI.CurrentSlotMachineUI.ShowBetReminder(false, Bet);
		}
	}
	
	/// <summary>
	/// SolidColorTransition sets FadeAlpha and the Fade texture; OnGUI draws them over the screen.
	/// While Fade is null, nothing is drawn.
	/// </summary>
	private float	FadeAlpha = 1.0f;
	Texture2D		Fade = null;
	
	void OnGUI ()
	{
		if(Fade != null)
		{
			if(FadeAlpha > 0.0f)
			{
				GUI.color = new Color(1,1,1,FadeAlpha);
				// The rectangle extends 5 pixels past every edge, so the overlay covers the whole
				// screen.
				GUI.DrawTexture(new Rect(-5, -5, Screen.width+10, Screen.height+10), Fade);
			}
		}
	}

	/// <summary>
	/// On a reel screen, the notice reports the payline count; with 25 paylines it reads "Playing
	/// 25 lines - Good Luck!".
	/// </summary>
	public void RaiseTransitionComplete()
	{		
		if(CurrentScreen is SlotMachineView)
		{
			UI.UpdateNotif("Playing " + (CurrentScreen as SlotMachineView).Config.Paylines.Count + " lines - Good Luck!");
		}

		if(this.TransitionComplete != null)
			this.TransitionComplete(this, new System.EventArgs());
	}
	
	public void RaiseTransitionMidway()
	{
		if(this.TransitionMidway != null)
			this.TransitionMidway(this, new System.EventArgs());
	}
	private GameObject flipOrig;
	private GameObject flipNext;
	
	/// <summary>
	/// Waits for the end of the frame, then snapshots the current screen. It briefly shows the next
	/// screen, with any secondary screen, to snapshot that too, and then hides them all. The next
	/// snapshot starts edge-on at -90 degrees and half size, while the current one shrinks to half
	/// size over 0.5 seconds before the dialog step runs. CurrentScreen does not change until
	/// EndFlipTransition finishes.
	/// </summary>
	public IEnumerator StartFlipTransition(TransitionTarget target, ScreenBehavior nextScreen, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null)
	{	
		yield return new WaitForEndOfFrame();
		
		nextScreen.GetComponent<SlotMachineView>().DragModeEnabled = false; CurrentScreen.GetComponent<SlotMachineView>().DragModeEnabled = false;
		flipOrig = CurrentScreen.GetComponent<SlotMachineView>().TakeSnapshot(UI.FlipCamera);
		UI.FreeSpinSummaryDialog.SetActive(false); 
		ToggleVisibility(CurrentScreen, false);
		if(secondaryScreen != null)
		{
			ToggleVisibility(secondaryScreen, true);
		}
		ToggleVisibility(nextScreen, true);
		flipNext = nextScreen.GetComponent<SlotMachineView>().TakeSnapshot(UI.FlipCamera);
		ToggleVisibility(nextScreen, false);
		ToggleVisibility(CurrentScreen, false);
		if(secondaryScreen != null)
		{
			ToggleVisibility(secondaryScreen, false);
		}
		
		flipNext.transform.rotation = Quaternion.Euler(new Vector3(0,-90,0));
		flipNext.transform.localScale = new Vector3(0.5f, 0.5f, 1);
		flipOrig.SetActive(true);
		

		
		HOTween.To(flipOrig.transform, 0.5f, new TweenParms()
				.Prop("localScale", new Vector3(0.5f, 0.5f, 1))
				.OnComplete(delegate(){
					ShowTransitionDialog(target, nextScreen, type, dialog, secondaryScreen);
				}));
		yield return null;
		
	}
	
	/// <summary>
	/// Plays three 0.5 second tweens in a row. The old snapshot turns a relative 90 degrees to
	/// edge-on and is destroyed. The new one turns from -90 to 0 and then grows back to full size.
	/// Finally the real screens are shown, CurrentScreen is replaced, dragging is re-enabled and
	/// completion is raised.
	/// </summary>
	public void EndFlipTransition(ScreenBehavior screen, ScreenBehavior secondaryScreen = null)
	{
		Sequence mySequence;

        mySequence = new Sequence(new SequenceParms());

        mySequence.Append(HOTween.To(flipOrig.transform, 0.5f, new TweenParms()
                .Prop("rotation", Quaternion.Euler(new Vector3(0, 90, 0)), true) // IMPORTANT! Set it as relative!		
                .Ease(EaseType.Linear)
        ));
        mySequence.AppendCallback(delegate ()
        {
            Destroy(flipOrig);
            flipNext.SetActive(true);
        });
        mySequence.Append(HOTween.To(flipNext.transform, 0.5f, new TweenParms()
                .Prop("rotation", Quaternion.Euler(new Vector3(0, 90, 0)), true) // IMPORTANT! Set it as relative!		
                .Ease(EaseType.Linear)
        ));
        mySequence.AppendCallback(delegate ()
        {
            UI.UpdateLargeNotif(null);
        });
        mySequence.Append(HOTween.To(flipNext.transform, 0.5f, new TweenParms()
                .Prop("localScale", new Vector3(1.0f, 1.0f, 1))
        ));
        mySequence.AppendCallback(delegate ()
        {
            Destroy(flipNext);

            if (secondaryScreen != null)
            {
                ToggleVisibility(secondaryScreen, true);
            }

            ToggleVisibility(screen, true);
            CurrentScreen = screen;
            CurrentScreen.GetComponent<SlotMachineView>().DragModeEnabled = true;
            RaiseTransitionComplete();
        });
        mySequence.Play();
	}
	
	/// <summary>
	/// Returns the first screen whose state machine is the given one, or null if none match.
	/// </summary>
	public ScreenBehavior LookupScreen(ScreenStateMachine screenSM)
	{
		foreach(ScreenBehavior sb in Screens)
		{
			if(sb.GetStateMachine() == screenSM)
			{
				return sb;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Tweens on the UI camera transform are stopped before switching; the fade and instant paths
	/// later reset the camera position to zero.
	/// </summary>
	public void Transition(TransitionTarget target, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null)
	{	
		HOTween.Kill(UI.Camera.transform);
		
		ScreenBehavior screen;
		switch(target)
		{		
		case TransitionTarget.Bonus:
			TriggerEffect(TriggerPoint.StartBonusEntrance);
			screen = Bonus;
			break;
		case TransitionTarget.Progressive:
			TriggerEffect(TriggerPoint.StartProgressiveEntrance);
			screen = Progressive;
			break;
		case TransitionTarget.FreeSpinSlot:
			TriggerEffect(TriggerPoint.StartFreeSpinEntrance);
			screen = FreeSpinSlot;
			break;
		// Any other target goes back to the main slot, and the exit effect is chosen from the
		// screen being left.
		default:
			if(CurrentScreen == FreeSpinSlot)
			{
				TriggerEffect(TriggerPoint.StartFreeSpinExit);
			}
			else if(CurrentScreen == Bonus)
			{
				TriggerEffect(TriggerPoint.StartBonusExit);
			}
			else if(CurrentScreen == Progressive)
			{
				TriggerEffect(TriggerPoint.StartProgressiveExit);
			}
			screen = MainSlot;
			break;
		}
		
		if(type == TransitionType.Flip)
		{		
			StartCoroutine(StartFlipTransition(target, screen, type, dialog, secondaryScreen));
		}
		else
		{
			ShowTransitionDialog(target, screen, type, dialog, secondaryScreen);
		}
	}

	/// <summary>
	/// A null dialog completes the swap at once. Otherwise the background is told to show the
	/// target's transition, input goes modal, and completion is stored in TransitionApproveAction.
	/// That action runs when the confirm button or a finished pick calls UITransitionConfirm.
	/// </summary>
	public void ShowTransitionDialog(TransitionTarget target, ScreenBehavior screen, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null)
	{
		if(dialog != null)
		{
			if(dialog is TouchToBeginTransitionDialog)
			{
				switch(target)
				{
				case TransitionTarget.Bonus:
					Background.SendMessage("ShowBonusTransition", dialog, SendMessageOptions.DontRequireReceiver);
					break;
				case TransitionTarget.Progressive:
					Background.SendMessage("ShowProgressiveTransition", dialog, SendMessageOptions.DontRequireReceiver);
					break;
				case TransitionTarget.FreeSpinSlot:
					Background.SendMessage("ShowFreeSpinTransition", dialog, SendMessageOptions.DontRequireReceiver);
					break;
				};
				UI.Modal = ModalMode.Dialog;
				
				TransitionApproveAction = () => {
					CompleteTransition(screen, type, secondaryScreen);
				};
				UI.TransitionDialog.SetActive(true);
			}
			else if(dialog is PickRewardTransitionDialog)
			{
				switch(target)
				{
				case TransitionTarget.Bonus:
					Background.SendMessage("ShowBonusTransition", dialog, SendMessageOptions.DontRequireReceiver);
					break;
				case TransitionTarget.Progressive:
					Background.SendMessage("ShowProgressiveTransition", dialog, SendMessageOptions.DontRequireReceiver);
					break;
				case TransitionTarget.FreeSpinSlot:
					Background.SendMessage("ShowFreeSpinTransition", dialog, SendMessageOptions.DontRequireReceiver);
					break;
				};
				UI.Modal = ModalMode.Dialog;
				
				TransitionApproveAction = () => {
					CompleteTransition(screen, type, secondaryScreen);
				};
				PickRewardTransitionDialog pick = dialog as PickRewardTransitionDialog;

				pick.OnComplete += () =>
				{
					UITransitionConfirm();
				};
			}
		}
		else
		{
			CompleteTransition(screen, type, secondaryScreen);
		}
	}
	
	/// <summary>
	/// Each flash or fade type passes its own timings as fade in, hold, fade out and post-wait in
	/// seconds. FlashWhite, for example, passes 0.1, 1, 3 and 0. Any type not listed here swaps the
	/// screens instantly.
	/// </summary>
	public void CompleteTransition(ScreenBehavior screen, TransitionType type, ScreenBehavior secondaryScreen = null)
	{
		if(type == TransitionType.Flip)
		{
			EndFlipTransition(screen, secondaryScreen);
		}
		else if(type == TransitionType.FlashWhite)
		{			
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen,new Color(1,1,1,1),0.1f,1f,3f,0f,false,secondaryScreen));
		}
		else if(type == TransitionType.FlashWhiteFast)
		{			
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen,new Color(1,1,1,1),0.1f,0.1f,0.1f,2f,false,secondaryScreen));
		}
		else if(type == TransitionType.FlashWhiteSuperFast)
		{			
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen,new Color(1,1,1,1),0.1f,0.1f,0.1f,0.1f,false,secondaryScreen));
		}
		else if(type == TransitionType.FadeBlack)
		{			
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen,new Color(0,0,0,1),1f,1f,1f,0f,false,secondaryScreen));
		}
		else
		{
			UI.UpdateLargeNotif(null);
			Background.SendMessage("HideTransition", SendMessageOptions.DontRequireReceiver);
			UI.Modal = ModalMode.Off;
			RaiseTransitionMidway();
			for(int i = 0; i < Screens.Length; i++)
			{
				ToggleVisibility(Screens[i], false);
			}
			if(secondaryScreen != null)
			{
				ToggleVisibility(secondaryScreen, true);
			}
			ToggleVisibility(screen, true);
			CurrentScreen = screen;
			UI.Camera.transform.position = Vector3.zero;
			RaiseTransitionComplete();
		}
	}
	

	
	/// <summary>
	/// Fades the overlay in, swaps screens while the overlay is fully opaque, holds for waitTime,
	/// fades out, waits completionWaitTime, and then raises completion. Each step adds the frame
	/// time divided by the duration, so 0.02 second steps with an inTime of 0.1 reach full opacity
	/// in 5 steps.
	/// </summary>
	public IEnumerator SolidColorTransition(ScreenBehavior screen, Color color, float inTime, float waitTime, float outTime, float completionWaitTime, bool hideUI = false, ScreenBehavior secondaryScreen = null)
	{		
		FadeAlpha = 0f;
		Fade = new Texture2D(1,1);
		Fade.SetPixel(0,0,color);
		Fade.Apply();

		while (FadeAlpha < 1.0f)
		{	
			FadeAlpha += Time.deltaTime / inTime;
			yield return new WaitForFixedUpdate();
		}
		
		// FadeAlpha is clamped because the last step can overshoot 1; the fade-out below is
		// clamped to 0 the same way.
		FadeAlpha = 1.0f;
		
		Background.SendMessage("HideTransition", SendMessageOptions.DontRequireReceiver);
		UI.Modal = ModalMode.Off;
		RaiseTransitionMidway();
		for(int i = 0; i < Screens.Length; i++)
		{
			ToggleVisibility(Screens[i], false);
		}
		if(secondaryScreen != null)
		{
			ToggleVisibility(secondaryScreen, true);
		}
		ToggleVisibility(screen, true);
		CurrentScreen = screen;
		UI.Camera.transform.position = Vector3.zero;
		
		yield return new WaitForSeconds(waitTime);

		while (FadeAlpha > 0.0f)
		{	
			FadeAlpha -= Time.deltaTime / outTime;
			yield return new WaitForFixedUpdate();
		}
		
		FadeAlpha = 0f; Fade = null;
		yield return new WaitForSeconds(completionWaitTime);
		
		RaiseTransitionComplete();
	}
	
	
	
	/// <summary>
	/// Blocks spins for delta seconds. For example, a call with delta 2 at time 10 makes UISpin
	/// ignore presses until the clock passes 12.
	/// </summary>
	public void LockSpinButton(float delta)
	{
		ValidSpinTime = Time.time + delta;
	}

	public float GetValidSpinTime()
	{
		return this.ValidSpinTime;
	}

	private float	ValidSpinTime = 0.0f;
	private float lastSpinClick = 0;

	/// <summary>
	/// spinDown is true while the spin button is held, and HoldSpin reads it to decide on autospin.
	/// </summary>
	private bool spinDown = false;

	/// <summary>
	/// Spins once unless autospin is running, so a press during autospin only stops it. Each press
	/// records its time and starts a new HoldSpin check.
	/// </summary>
	public void UISpin_Down()
	{
		spinDown = true;
		if(!Autospinning)
		{
			UISpin();
		}
		lastSpinClick = Time.time;
		StartCoroutine(HoldSpin());
		Autospinning = false;
	}

	public void UISpin_Up()
	{
		spinDown = false;
	}

	/// <summary>
	/// After one second, autospin starts only if the button is still held and no later press came
	/// within 0.9 seconds. For example, presses at 5.0 and 5.5 make the first check, at 6.0, see a
	/// gap of 0.5 and do nothing, leaving the decision to the second check.
	/// </summary>
	public IEnumerator HoldSpin()
	{
		yield return new WaitForSeconds(1f);
		if(spinDown && Time.time-lastSpinClick >= 0.9)
		{
			Autospinning = true;
			UISpin();
		}
		yield return null;
	}
	
	public void UISpin()
	{
		// The comparison is strict, so a press at exactly ValidSpinTime is still ignored.
		if(ValidSpinTime < Time.time)
		{
			UI.CurrentSlotMachineUI.ClearForSpin();
			if(CurrentScreen != null && CurrentScreen.GetComponent<SlotMachineView>() != null)
			{
				CurrentScreen.GetComponent<SlotMachineView>().Spin();
			}
			UI.CurrentSlotMachineUI.HideProgressiveToasters(true);
		}
	}
	
	/// <summary>
	/// Set by ShowTransitionDialog; it completes the held transition.
	/// </summary>
	System.Action TransitionApproveAction = null;
	
	public void UITransitionConfirm()
	{
		Autospinning = false;
		if(UI != null && UI.TransitionDialog != null)
		{
			UI.TransitionDialog.SetActive(false);
		}
		if(this.TransitionApproveAction != null)
			this.TransitionApproveAction();
	}

	// negative is decrement bet, positive is increment, direction is -1, 0, 1
	// with max bet, 1 selects the highest bet and -1 the lowest
	public double AdjustBet(int direction, double current = 0, bool maxBet = false)
	{
		// A zero or negative current bet falls back to the user's stored bet, so calls like
		// AdjustBet(1) step from the saved amount. The method only returns the new amount and
		// updates the bet buttons; callers store the result. For example, with bets 100, 200 and
		// 500 and a current bet of 250, the index is 1 (200), and direction 1 returns 500.
		if(current <= 0)
			current = UserManager.Instance.User.BetAmount;
		
		List<Bet> bets = this.CurrentSlotMachine.Config.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
		// If the machine defines no bets for this level, the global bet list for the level is used
		// instead.
		if(bets == null || bets.Count == 0)
			bets = GameConfig.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
		
		// what is the index of the current bet first
		int currentIndex = 0;
		// The index becomes the last bet at or below current. A current bet below the first entry
		// gives -1; with 50 against 100, 200 and 500, that is -1.
		for(int i = 0; i < bets.Count; i++)
		{
			if(bets[i].BetAmount > current)
			{
				currentIndex = i-1;
				break;
			}
			else
				currentIndex = i;
		}
		
		// now find the new bet
		if(maxBet && direction == 1)
		{
			currentIndex = bets.Count-1;
		}
		else if(maxBet && direction == -1)
		{
			currentIndex = 0;
		}
		else
		{
			currentIndex += direction;
		}
		
		// An index of -1 on the initial load (direction 0) follows the config default or level
		// rules. A step down from below the list lands on the lowest bet, and a step up from -1
		// also reaches index 0.
		if(currentIndex < 0)
		{
			if(direction == 0)
			{
				if(GameConfig.Instance.DefaultMinBet())
				{
					currentIndex = 0;
				}
				else if(UserManager.Instance.User.Level.LevelNum <= 1)
				{ 
					// level 1 default to maximum bet
					currentIndex = bets.Count-1;
				}
				else
				{
					// on initial load, default to minimum bet
					currentIndex = 0;
				}
			}
			else
			{
				currentIndex = 0;
			}
		}
		else if(currentIndex >= bets.Count)
		{
			currentIndex = bets.Count-1;
		}
		
		bool upAvailable = true;
		bool downAvailable = true;
		// A one-entry list disables both buttons.
		if(currentIndex == bets.Count-1)
		{
			upAvailable = false;
		}
		if(currentIndex == 0)
		{
			downAvailable = false;
		}
		
		UI.CurrentSlotMachineUI.UpdateBetButton(upAvailable,downAvailable);
		
		return bets[currentIndex].BetAmount;
	}
	
	/// <summary>
	/// Bet is re-read from the user before the permission checks. At the top bet the amount stays
	/// the same, and betUnchanged passes that fact to the reminder.
	/// </summary>
	public void UIAddBet()
	{
		Bet = UserManager.Instance.User.BetAmount;
		if(!UI.UIAdjustmentsAllowed)
			return;
		
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
		if(!SecondaryUIEnabled)
			return;
		
		double previousBet = Bet;
		Bet = UserManager.Instance.SetBet(AdjustBet(1));
		if(UI.TournamentWindow != null)
			UI.TournamentWindow.StartTournament("null");
		UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, Bet);
		bool betUnchanged = Mathf.Approximately((float)Bet, (float)previousBet);
		UI.CurrentSlotMachineUI.ShowBetReminder(betUnchanged, Bet);
		PlayBetButtonSound(true);
	}
	
	/// <summary>
	/// Same flow as UIAddBet, but one step down, and the reminder always gets false.
	/// </summary>
	public void UISubBet()
	{
		Bet = UserManager.Instance.User.BetAmount;
		if(!UI.UIAdjustmentsAllowed)
			return;
		
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
		if(!SecondaryUIEnabled)
			return;
		
		double previousBet = Bet;
		Bet = UserManager.Instance.SetBet(AdjustBet(-1));
		if(UI.TournamentWindow != null)
			UI.TournamentWindow.StartTournament("null");
		UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, Bet);
		UI.CurrentSlotMachineUI.ShowBetReminder(false, Bet);
		PlayBetButtonSound(false);
	}
	
	/// <summary>
	/// The sound follows the bet's position in the level's list and is capped at the last sound.
	/// For example, with 3 sounds, bet index 4 plays sound 2. Going up, the top bet always plays
	/// the last sound.
	/// </summary>
	private void PlayBetButtonSound(bool isAscending = true)
	{
		int soundCount = UI.CurrentSlotMachineUI.BetButtonSounds.Length;
		if(soundCount <= 0)
			return;
		
		List<Bet> bets = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
		int betIndex = bets.FindIndex(b => Mathf.Approximately((float)Bet, (float)b.BetAmount));
		if(betIndex < 0)
			return;
		
		int soundIndex = (betIndex >= soundCount) ? soundCount-1 : betIndex;
		if(isAscending)
		{
			AudioClip[] sounds = UI.CurrentSlotMachineUI.BetButtonSounds;
			SlotsAudioManager.Instance.Play((betIndex == bets.Count-1) ? sounds[sounds.Length-1] : sounds[soundIndex], 1f, 0f, -1f);
		}
		else
		{
			SlotsAudioManager.Instance.Play(UI.CurrentSlotMachineUI.BetButtonSoundsDown[soundIndex], 1f, 0f, -1f);
		}
	}
	
	/// <summary>
	/// Jumps straight to the highest bet for the level and always plays the last up-sound, when any
	/// sounds exist.
	/// </summary>
	public void UIMaxBet()
	{
		if(!UI.UIAdjustmentsAllowed)
			return;
		
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
		if(!SecondaryUIEnabled)
			return;
		
		double previousBet = Bet;
		Bet = UserManager.Instance.SetBet(AdjustBet(1, 0, true));
		if(UI.CurrentSlotMachineUI.BetButtonSounds.Length > 0)
			SlotsAudioManager.Instance.Play(UI.CurrentSlotMachineUI.BetButtonSounds[UI.CurrentSlotMachineUI.BetButtonSounds.Length-1], 1f, 0f, -1f);
		if(UI.TournamentWindow != null)
			UI.TournamentWindow.StartTournament("null");
		UI.CurrentSlotMachineUI.ModifyProgressiveUI(previousBet, Bet);
		bool betUnchanged = Mathf.Approximately((float)Bet, (float)previousBet);
		UI.CurrentSlotMachineUI.ShowBetReminder(betUnchanged, Bet);
	}
	
	public void LoadLobby()
	{
		UI.Modal = ModalMode.Off;
		Application.LoadLevel("LobbyLoader");
	}
	
	public bool Autospinning
	{
		// The spin button art changes only when the view's state machine is not an
		// AutoSpinSlotsStateMachine. The flag itself is then written to the state machine, which
		// is cast to SlotsStateMachine.
		set
		{
			if(!(this.CurrentScreen.GetComponent<SlotMachineView>().GetStateMachine() is AutoSpinSlotsStateMachine))
			{
				if(value)
				{
					UI.CurrentSlotMachineUI.SetSpinButtonState("autospin",string.Empty);
				}
				else
				{
					UI.CurrentSlotMachineUI.SetSpinButtonState("default",string.Empty);
				}
			}
			
			(this.CurrentScreen.GetComponent<SlotMachineView>().GetStateMachine() as SlotsStateMachine).Autospinning = value;
		}
		get
		{
			// Reading returns false when there is no current screen, no SlotMachineView or no
			// SlotsStateMachine.
			if(CurrentScreen != null)
			{
				SlotMachineView v = CurrentScreen.GetComponent<SlotMachineView>();
				
				if(v != null)
				{
					SlotsStateMachine sm = v.GetStateMachine() as SlotsStateMachine;
					
					if(sm != null)
					{
						return sm.Autospinning;
					}
				}
			}
			return false;
		}
	}
	
	public void ShowAllPaylines()
	{
		if(CurrentScreen is SlotMachineView)
		{
			(CurrentScreen as SlotMachineView).ShowAllPaylines();
		}
	}

	private double _bet = 0.0;
	public double Bet
	{
		get { return _bet; }
		// On a reel screen, the Exp symbol's shown value is recomputed from the payout named
		// "Exp", scaled by the bet and the user and multiplied by the machine's experience
		// multiplier. The UI always receives the new bet.
		set
		{
			_bet = value;
			
			if(CurrentScreen is SlotMachineView)
			{
				Payout p = (CurrentScreen as SlotMachineView).Config.Payouts.Find(payout => payout.Symbol.Name == "Exp");
				if(p != null)
				{
					SymbolViewPool.Instance.ChangeExpValue(p.GetScaledPayout(value, UserManager.Instance.User).Count * UserManager.Instance.GetExpMultiplier(CurrentSlotMachine.Config.Name));
				}
			}
				
			UI.CurrentSlotMachineUI.Bet = _bet;
		}
	}
	
	// When the player has turned on quick autospin the spin speed is several times faster
	
	public float SpinSpeedModifier
	{
		get
		{
			// The quick speed applies only when the "QuickAutospin" experiment value is 1,
			// autospin is running and the user has turned quick autospin on.
			if(UserManager.Instance.GetExperiment("QuickAutospin") == 1 && Autospinning && UserManager.Instance.User.QuickAutoSpin)
			{
				return 0.3f;
			}
			else
			{
				return 1f;
			}
		}
	}
	
	
	#region Reward Summary Dialog
	public void DisplayFreeSpinDialog(double amount)
	{
		UI.DisplayFreeSpinDialog(amount);

		// Background audio is ducked for 5 seconds plus the value returned by playing the reward
		// summary clip.
		DuckBGAudio(5f + SlotsAudioManager.Instance.Play(Resources.Load("Audio/RewardSummaryDialog") as AudioClip));
	}
	
	public void DuckBGAudio(float time)
	{
		Background.SendMessage("DuckBGAudio", time, SendMessageOptions.DontRequireReceiver);
	}
	
	public void FadeBGAudioToZero(float time)
	{
		Background.SendMessage("FadeBGAudioToZero", time, SendMessageOptions.DontRequireReceiver);
	}
	
	public void FadeBGAudioToOne(float time)
	{
		Background.SendMessage("FadeBGAudioToOne", time, SendMessageOptions.DontRequireReceiver);
	}
	#endregion

	private void UI_OnShakeScreen ()
	{
		CurrentScreen.Shake();
	}
	
	void UI_OnMusicPlayed (float obj)
	{
		DuckBGAudio(obj);
	}
	
	/// <summary>
	/// Null screens are ignored. When hiding, a PickRandomBonusView is reset; in every other case
	/// an IBonusView is reset on both show and hide. Showing also sends the screen's ScreenType to
	/// the background as a message name.
	/// </summary>
	public void ToggleVisibility(ScreenBehavior sb, bool value)
	{
		if(sb == null)
			return;

		if(!value && sb is PickRandomBonusView)
		{
			(sb as PickRandomBonusView).Reset();
		}
		else if(sb is IBonusView)
		{
			(sb as IBonusView).Reset();
		}
		sb.gameObject.SetActive(value);
		if(value)
		{
			Background.SendMessage(sb.ScreenType, SendMessageOptions.DontRequireReceiver);			
		} 
	}
	
	public bool TryRateAppFlow(double winMultiplier)
	{
		return UI.TryRateAppFlow(winMultiplier);
	}
	
	/// <summary>
	/// ShowHelpDialog builds its help content from this config, and HasCustomInfoDialog decides
	/// which dialog it uses.
	/// </summary>
	public Engine.SlotConfig CurrentPrimarySlotConfig;
	/// <summary>
	/// UI is looked up again on each call before the chosen dialog is queued; closing either dialog
	/// through its play button calls UIHelpClosed.
	/// </summary>
	public void ShowHelpDialog(string source)
	{
		//if they want a custom info dialog (IndividualMachineInfoDialog) display that else keep the legacy help screen
		if (CurrentPrimarySlotConfig.HasCustomInfoDialog)
		{
			UI = (UILogic)FindObjectOfType(typeof(UILogic));
			IndividualMachineInfoDialog helpDialog = UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>("IndividualMachineInfoDialog");
			helpDialog.Init(CurrentPrimarySlotConfig, source);
			helpDialog.OnPlayClicked += UIHelpClosed;
			UI.DialogManager.Queue(helpDialog);
		}
		else
		{
			UI = (UILogic)FindObjectOfType(typeof(UILogic));
			HelpDialog helpDialog = UI.DialogManager.CreateDialog<HelpDialog>("LoadingPanel");
			helpDialog.BuildDialog(CurrentPrimarySlotConfig, ArtSet);
			helpDialog.OnPlayClicked += UIHelpClosed;
			UI.DialogManager.Queue(helpDialog);
		}
	}
	
	/// <summary>
	/// Moves both the main and free-spin reel views to the named position, skipping whichever is
	/// null.
	/// </summary>
	public void ShiftSlotMachine(string position, bool animate = true)
	{
		if(this.MainSlot != null)
			this.MainSlot.GetComponent<SlotMachineView>().SetPosition(position, animate);
		if(this.FreeSpinSlot != null)
			this.FreeSpinSlot.GetComponent<SlotMachineView>().SetPosition(position, animate);
	}
	
	/// <summary>
	/// The trigger point is passed to the background's TriggerEffects; a background without that
	/// method is silently skipped.
	/// </summary>
	public void TriggerEffect(TriggerPoint trigger)
	{
		Background.SendMessage("TriggerEffects", trigger, SendMessageOptions.DontRequireReceiver);
	}
}
