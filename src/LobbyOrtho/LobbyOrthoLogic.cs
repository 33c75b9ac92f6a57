/*
 * Runs the lobby screen. Start reads the lobby layouts from the user's last bundle config and
 * sizes a page to the camera. It then builds one page per layout side by side in PageContainer,
 * wires the buttons, music and dialogs, and starts once-per-second coroutines for the challenge
 * and daily bonus displays. PageUnitWidth must be set before BuildPages, and AllPages must exist
 * before any Shift call, so the order of steps in Start matters. After WaitForPageBuild sets
 * PageBuilt, Update follows the container's x position and toggles visible cards whenever the
 * nearest column changes. The daily bonus has two modes, chosen by DailyBonusType: "CollectCoin"
 * credits the user directly, and any other value opens a spin wheel driven by WheelMachine.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Engine;
using Engine.Machine;

public class LobbyOrthoLogic : LobbyBaseBehaviour
{
	public LobbyCarousel Carousel;
	public Transform CenterLeftAnchor;
	public tk2dUIItem NextPageButton;
	public tk2dUIItem PrevPageButton;
	
	public tk2dUIItem DailyBonusButton;
	public tk2dUIItem MenuButton, MenuButtonSM;
	public tk2dUIItem ChallengeButton;
	public tk2dUIItem OfferWallButton;
	public DooberEmitter DailyBonusCoinEmitter;
	public GameObject DailyBonusAnimationPrefab;
	public FlyupText FlyupTextPrefab;
	
	public LobbyPage LobbyPagePrefab;
	public Transform PageContainer;
	/// <summary>
	/// Added to every page's x position and to the scroll content length in BuildPages.
	/// ShowPromoImage raises it by 12, which only affects values computed after that call; pages
	/// that already exist are moved with Shift instead.
	/// </summary>
	public float PageOffset;
	public tk2dUIScrollableArea ScrollArea;
	
	public CreditView CreditView;
	public LevelView LevelView;
	
	public LobbyWheel LobbyWheelPrefab;
	public Transform WheelContainer;
	public GameObject UIContainer;
	
	        
	public tk2dTextMesh DailyBonusText;
	public bool ShowTimerThirds;
	public tk2dSprite DailyBonusImage;
	public tk2dSlicedSprite DailyBonusButtonSprite;
	public tk2dSprite DailyTitleSprite;
	public GameObject DailyBonusTimerSprite;
	
	public tk2dUIItem RateAppPostBonusUI;
	
	public GameObject DailyBonusEventRoot;
	public tk2dSprite DailyBonusEventIcon;
	public tk2dSprite DailyBonusEventDescription;
	public tk2dTextMesh ChallengeCountdownText;
	public tk2dTextMesh DailyChallengeCompletedText;
	public tk2dTextMesh DailyChallengeEndStartText;
	
	public AudioClip Music;
	
	public GameObject DailyBonusVFX;
	public GameObject BackgroundShimmerVFX;
	
	public GameObject GiftingVFX;
	public GameObject VIPVFX;
	
	/// <summary>
	/// Captured when the bounce sequence is created and restored when it is killed. The tweens move
	/// the parent by relative amounts, so stopping mid-loop would otherwise leave the image
	/// displaced.
	/// </summary>
	private Vector3 DailyBonusBounceStartingPosition;
	
	/// <summary>
	/// Stays false until WaitForPageBuild has waited four frames. Update skips column tracking
	/// until then.
	/// </summary>
	private bool PageBuilt = false;
	
	/// <summary>
	/// The base scroll area for seamless scrolling to work
	/// </summary>
	public override tk2dUIScrollableArea BaseScrollArea
	{
		get{ return this.ScrollArea; }
	}

	private AudioSource BackgroundMusic {get; set;}
	
	private List<LobbyLayoutConfig> Layouts { get; set; }
	
	/// <summary>
	/// Selects which page supplies the column data in Start, Update, BuildPages and
	/// WaitForPageBuild.
	/// </summary>
	private int CurrentPageIndex
	{
		get;
		set;
	}
	
	protected LobbyPage[] AllPages
	{
		get;
		set;
	}
	
	/// <summary>
	/// True while a paging tween runs and cleared in its OnComplete. The page buttons ignore clicks
	/// while it is set, so relative moves cannot stack and overshoot the page limits.
	/// </summary>
	private bool AnimatingPage
	{
		get;
		set;
	}
	
	private LobbyWheel WheelInstance
	{
		get;
		set;
	}
	
	private LobbyDailyBonusWheelMachine WheelMachine
	{
		get;
		set;
	}

	/// <summary>
	/// World units per page: the camera's native width divided by its orthographic size. For
	/// example, a native width of 960 with size 3.2 gives 300. Page placement, the paging limits
	/// and the shimmer positions all derive from it.
	/// </summary>
	protected float PageUnitWidth
	{
		get;
		set;
	}

	/// <summary>
	/// Null means no bounce is running. UpdateDailyBonusButtonState uses this to create the looping
	/// sequence only once and to kill it when the bonus goes back on cooldown.
	/// </summary>
	private Holoville.HOTween.Sequence DailyBonusBounce
	{
		get;
		set;
	}

	protected tk2dCamera TK2DCamera
	{
		get;
		set;
	}
	
	protected UILogic UI
	{
		get;
		set;
	}

    // Mod notif stuff
    private UserModNotif ModNotif
    {
        get;
        set;
    }

	private tk2dTextMesh RateAppTimerText
	{
		get;
		set;
	}

	/// <summary>
	/// The column the visible cards were last toggled for. Update compares against it so cards are
	/// only re-toggled when the nearest column actually changes.
	/// </summary>
	private int CurrentColumn
	{
		get;
		set;
	}
	
	/// <summary>
	/// When false, the Ready state shows without the looping bounce tween.
	/// </summary>
	public bool EnableDailyBonusBounce = true;
	
	/// <summary>
	/// Unity Method.
	/// </summary>
	public override void Start() 
	{
		base.Start();
		
		// Looked up once and reused by every handler below that opens a dialog.
		UI = FindObjectOfType<UILogic>();
		Layouts = UserManager.Instance.User.LastBundleConfig.LobbyLayouts;
		if (UI != null) {
			
			// make sure the modal bg is off
			if (UI.DialogManager.GetCurrentDialogs().Count == 0) {
				// The modal background is hidden only when no dialogs are open, so a dialog
				// carried into the lobby keeps its backdrop.
				UI.HideModalBG();
			}
			
			// Created once and kept hidden; ShowUserMod later fills in its text and queues it. The
			// fixed z position places it in front of the lobby.
			ModNotif = UI.DialogManager.CreateDialog<UserModNotif>("UserModNotif");
            if (ModNotif != null)
            {
                ModNotif.CloseOnReload = true;
                ModNotif.gameObject.SetActive(false);
                ModNotif.transform.localPosition = new Vector3(0, 0, -388.2f);
            }
		}

		// configure page size
		TK2DCamera = Camera.main.GetComponent<tk2dCamera>();
		// Must be computed before BuildPages, which positions each page by this width.
		PageUnitWidth = TK2DCamera.nativeResolutionWidth / TK2DCamera.CameraSettings.orthographicSize;
		
		// Make sure progressives are set
		InitProgressives();

		// Cross Promotion. Should be done BEFORE building pages as we'll need to adjust the PageOffset
		if (UserManager.Instance.GetExperiment("XPromoLobbyDialog") != 0 && !UserManager.Instance.SeenPromoDialogInSession)
		{
			CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();

        	if (promo != null && promo.Placements.ContainsKey(CrossPromotion.Placement.LobbyDialog))
			{
				// Set only when a LobbyDialog placement exists, so later lobby loads in the same
				// session skip the promo dialog.
				UserManager.Instance.SeenPromoDialogInSession = true;
				CrossPromoDialog promoDialog = UI.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog");
				promoDialog.Init(CrossPromotion.Placement.LobbyDialog);
				UI.DialogManager.Queue(promoDialog);
			}
		}
		
		// Needs Layouts and PageUnitWidth from above. It also fills AllPages, which the Shift
		// calls for the carousel below iterate over.
		BuildPages();

		// setup wheel machine
		WheelMachine = new LobbyDailyBonusWheelMachine(GameConfig.Instance.WheelRewards,
													   GameConfig.Instance.WheelRewardPayouts, 
													   null, 
													   UserManager.Instance.User);
		
		if (Music != null)
		{
			// If music is muted, the volume is zeroed rather than the loop stopped, so
			// OnMusicToggled can raise it again later.
			this.BackgroundMusic = SlotsAudioManager.Instance.Loop(this.Music, 1f, 0f, 5f);
			
			// stop music if needed
			if (UserManager.Instance.User.MuteMusic && BackgroundMusic) {
				this.BackgroundMusic.volume = 0f;
			}
		}

        double expMultiplier;
        expMultiplier = UserManager.Instance.GetExpMultiplier("None");
        // The badge is only added when the multiplier exceeds 1. It is attached under LevelView's
        // "XPAttach" child.
        if(expMultiplier > 1) {
            GameObject badgePrefab = Resources.Load<GameObject>("DialogPrefabs/ExpBadge");

            if (badgePrefab != null) {
                badgePrefab = Util.InstantiateOnParent(badgePrefab, LevelView.transform.Find("XPAttach"));
                ExpBadge badge = badgePrefab.GetComponent<ExpBadge>();

                badge.Init(expMultiplier);
            }
        }
		//add credit view and level view listeners
		if (CreditView != null)
		{
			CreditView.ListenForChanges(UserManager.Instance.User);
		}
		
		if (LevelView != null)
		{
			LevelView.ListenForChanges(UserManager.Instance.User);
		}

		if (DailyBonusButton != null)
		{
			// BonusButton_OnClick checks CanCollectDailyBonus itself, so taps during cooldown do
			// nothing.
			DailyBonusButton.OnClick += new System.Action(this.BonusButton_OnClick);
		}
		
		if (NextPageButton != null)
		{
			NextPageButton.OnClick += new System.Action(this.NextPageButton_OnClick);
		}

		if (PrevPageButton != null)
		{
			PrevPageButton.OnClick += new System.Action(this.PrevPageButton_OnClick);
		}

		// hook up menu button
		if (MenuButton != null)
		{
			MenuButton.OnClick += new System.Action(this.OnMenuButtonClick);
		}

		if (MenuButtonSM != null)
		{
			MenuButtonSM.OnClick += new System.Action(this.OnMenuButtonClick);
		}

		if (MenuButton != null && MenuButtonSM != null)
		{
			// Only when both variants are assigned: PiggyBank value 1 shows the small menu button,
			// and any other value shows the regular one.
			if (UserManager.Instance.GetExperiment ("PiggyBank") == 1)
			{
				MenuButton.gameObject.SetActive(false);
				MenuButtonSM.gameObject.SetActive(true);
			}
			else
			{
				MenuButton.gameObject.SetActive(true);
				MenuButtonSM.gameObject.SetActive(false);
			}
		}

		// setup challenge button
		if (ChallengeButton != null)
		{
			ChallengeButton.OnClick += new Action(this.OnChallengeButtonClick);
		}
		
		// setup a search carousel
		if (Carousel != null)
		{
			// Value 0 hides the carousel. Otherwise the pages are shifted right to make room for
			// it, by an amount based on the left anchor's x.
			if (UserManager.Instance.GetExperiment("LargeLobbyCarousel") == 0) {
				Carousel.gameObject.SetActive(false);
			}
			else if (CenterLeftAnchor != null) {
				int anchor = 38;
				int lens = 2;
				// Worked example: an anchor x of -40 gives amt = (360 - 240) / 80 = 1.5. That
				// makes offset = 38 + 2 * 1.5 = 41, so the pages shift by -40 + 41 = 1.
				float amt = ((-CenterLeftAnchor.position.x * 9f - 240f) / 80f);
				float offset = anchor + lens * amt;
				
				Shift(CenterLeftAnchor.position.x + offset);
			}
			else {
				Shift(11.5f);
			}
		}
		
		if (OfferWallButton != null) 
		{
			OfferWallButton.gameObject.SetActive(false);
		}

		if (RateAppPostBonusUI != null && PlatformConstants.GetConfig<RateAppConfig>() != null)
		{
			Transform textTransform = RateAppPostBonusUI.transform.Find("Text");
			if (textTransform != null)
			{
				RateAppTimerText = textTransform.GetComponent<tk2dTextMesh>();
			}
			// The handler is only attached when a RateAppConfig exists. Its visibility is driven
			// by UpdateDailyBonusButtonState during the cooldown.
			RateAppPostBonusUI.OnClick += delegate() {
            	UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1");
			};
		}

		if (BackgroundShimmerVFX != null)
		{
			// A pool of six shimmer objects that UpdateLobbyVFX cycles through. It is first
			// invoked after 1 second and then every second.
			VFXShimmerPool = new GameObject[6];
			
			for (int i=0; i<VFXShimmerPool.Length; i++)
			{
				GameObject go = (GameObject) Instantiate (BackgroundShimmerVFX);
				go.SetActive(false);
				VFXShimmerPool[i] = go;
			}
			
			InvokeRepeating ("UpdateLobbyVFX", 1f, 1f);
		}

		//preload tournament data if it has not been loaded already
        if (!PersistedLogicManager.Instance.TournamentManger.Ready && !PersistedLogicManager.Instance.TournamentManger.InializingUser)
        {
            // Only requested when the data is neither ready nor already loading, so repeated lobby
            // loads don't start duplicate player requests.
            PersistedLogicManager.Instance.TournamentManger.GetPlayer();
        }

		//check if there is an active game event and load its dialog
		if (GameEventManager.Instance.ActiveEvent != null)
		{
			var gameEvent = GameEventManager.Instance.ActiveEvent;
			var dates = UserManager.Instance.User.Dates;
			// The seen-date is written by LoadGameEventDialog only after the image loads
			// successfully, so a failed download is retried on the next lobby load. The coroutine
			// runs on UnityRunner's instance, so its lifetime follows that object rather than this
			// lobby.
			string seenDialogKey = gameEvent.GetDialogSeenKey();
			
			//show the dialog only once every 4 hours
			if (!dates.ContainsKey (seenDialogKey) || (DateTime.Now - dates[seenDialogKey]).TotalHours >= 4)
				UnityRunner.Instance.StartCoroutine (LoadGameEventDialog(gameEvent));
		}

		// fire shared pref config event start update
		IncentiveManager.Instance.FlushAndCreateEventStartIncentive();
		
		// Update Challenge Button State
		if (ChallengeButton != null) 
		{

			// Sets the button's initial state using the same rules that UpdateChallengeTimer
			// reapplies each second.
			if(UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
			{
				if(ChallengeManager.Instance.CanShowChallengeButton())
				{
					ChallengeButton.gameObject.SetActive(true);
				}
				else 
				{
					ChallengeButton.gameObject.SetActive(false);
				}
			}
			else
			{
				ChallengeButton.gameObject.SetActive( ChallengeManager.Instance.ActiveChallenge != null );
			}
			
			StartCoroutine(UpdateChallengeTimer());
		}
		
		StartCoroutine(UpdateDailyBonusTimer());

		PostStart();

		if (AllPages != null && AllPages.Length > 0) {

			// move lobby to the last spot
			PageContainer.position = new Vector3((float)UserManager.Instance.User.LastLobbyPosition, PageContainer.position.y, PageContainer.position.z);
			// Restores the x position that OnCardClick saved before leaving for a slot. Seeding
			// CurrentColumn from it means Update won't re-toggle cards on its first built frame,
			// and WaitForPageBuild shows the right column.
			CurrentColumn = AllPages[CurrentPageIndex].GetNearestColumn(this.PageContainer.position.x);
		} else {
			CurrentColumn = 0;
		}
		StatsManager.Instance.AppendGeneralHeartbeatStatsData("PlayerView", "Lobby");
	}
	
	public override void Update()
	{

        // Escape is ignored while a dialog blocks input. From lobby -1 it loads lobby 1 through
        // the LobbyLoader scene; from any other lobby it asks to quit.
        if (Input.GetKeyDown(KeyCode.Escape) && !UI.HasDialogBlock())
        {
			
			if (UserManager.Instance.User.CurrentLobby == -1)
			{
				UserManager.Instance.User.CurrentLobby = 1;
				Application.LoadLevel("LobbyLoader");
			}
			else
			{
				GenericDialog quitDialog = UI.DialogManager.CreateDialog<GenericDialog>("GenericDialog");
				quitDialog.Init("Quit Game", "Are you sure?", Application.Quit, true, true);
				UI.DialogManager.Queue(quitDialog);
			}
        }
		
		// Compares against the container's local x each frame. ToggleVisibleCards runs only on a
		// column change.
		if (PageBuilt) {
			Transform pageTransform = this.PageContainer.gameObject.GetComponent<Transform>();
			int tempCol = AllPages[CurrentPageIndex].GetNearestColumn(pageTransform.localPosition.x);
			if (tempCol != CurrentColumn) {
            	AllPages[CurrentPageIndex].ToggleVisibleCards(tempCol);
				CurrentColumn = tempCol;
			}
		}
	}

    /// <summary>
    /// Sets the volume to 0 or 1 from the mute flag. It is called by the options dialog's sound
    /// event and by StartMusic, and does nothing if no music is playing.
    /// </summary>
    private void OnMusicToggled()
    {
        if (BackgroundMusic == null)
        {
            return;
        }
        
        this.BackgroundMusic.volume = UserManager.Instance.User.MuteMusic ? 0f : 1f;
    }
	
	private void OnMenuButtonClick()
	{
		StatsManager.Instance.QuickEvent("optionsClick");
		
        var optionsDialog = UI.OpenMenu("lobby");
        
        // A handler is added to each dialog this click opens.
        optionsDialog.OnSoundSettingsChanged += this.OnMusicToggled;
	}

	private void OnChallengeButtonClick()
	{
		// Checks run in priority order: the DailyChallenges experiment first, then ChallengesV2UI,
		// then the older single-challenge dialog. In daily mode nothing opens once the user has
		// the DailyCompleted flag.
		if(UserManager.Instance.GetExperiment("DailyChallenges") == 1)
		{
			
			if(!UserManager.Instance.User.HasFlag("DailyCompleted"))
			{			
				TimedChallengeDialogDaily timedChallengeDialogDaily = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialogDaily>("TimedChallengeDialogDaily");
				timedChallengeDialogDaily.Init("lobby", this.UI);
			}
		}
		else if(UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
		{
		
			if(ChallengeManager.Instance.ActiveChallenge != null)
			{
				TimedChallengeDialogV2 timedChallengeDialog2 = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2");
				timedChallengeDialog2.Init(ChallengeManager.Instance.ActiveChallenge, "lobby");
			}
			else
			{
				BadgeUIDialog badgeDialog = UI.DialogManager.CreateAndQueueDialog<BadgeUIDialog>("BadgeUIDialog");
				badgeDialog.Init("lobby");
			}
		}
		else
		{
			if (ChallengeManager.Instance.ActiveChallenge != null)
			{
				TimedChallengeDialog timedChallengeDialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
				timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby", true);
			}
		}
	}
	
	/// <summary>
	/// Downloads the event image and opens the dialog only when there is no error and a texture
	/// came back. A UXConfig selects the alternate prefab name.
	/// </summary>
	private IEnumerator LoadGameEventDialog(GameEvent ev)
	{
		WWW www = new WWW(ev.ImageURL);
		yield return www;

		if (string.IsNullOrEmpty(www.error) && www.texture != null)
		{
			
			// construct the prefab url
			string gameEvent = "GameEventDialog";
        	if (PlatformConstants.GetConfig<UXConfig>() != null) {
				gameEvent = "GameEventDialog_1";
        	}
			
			GameEventDialog eventDialog = UI.DialogManager.CreateAndQueueDialog<GameEventDialog>(gameEvent);
			
			eventDialog.Init(ev, www.texture);
			
			//save the fact that we have shown this ad
			UserManager.Instance.User.Dates[ev.GetDialogSeenKey()] = System.DateTime.Now;
		}
	}
	
	private void RedeemedCreditsDialog_OnClose()
	{
		// Plays the credit roll-up sound when the redeemed-credits dialog closes.
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
	}

	/// <summary>
	/// Inits the progressives.
	/// Clears the globeFilter
	/// If there are progressives, start the timer
	/// If there are not, suspend the timer
	/// </summary>
	private void InitProgressives()
	{
		//clear the globalfilter
		PersistedLogicManager.Instance.SetMachineFilter(string.Empty);
		if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0)
        {
            PersistedLogicManager.Instance.StartJackpotResetLogic();
        }
		else 
		{
			PersistedLogicManager.Instance.SuspendJackpotResetLogic();
		}
	}
	
	/// <summary>
	/// Loops once per second for the life of this component. Each pass reapplies the challenge
	/// button visibility, refreshes the countdown text, and in daily-challenge mode shows the
	/// completed count and the end or next label.
	/// </summary>
	private IEnumerator UpdateChallengeTimer()
	{

		while (true)
		{
			if (ChallengeButton != null)
			{
				if(UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
				{
					if(ChallengeManager.Instance.CanShowChallengeButton())
					{
						ChallengeButton.gameObject.SetActive(true);
					}
					else 
					{
						ChallengeButton.gameObject.SetActive(false);
					}
				}
				else
				{
					// The older path only calls SetActive when the state actually differs from
					// whether a challenge is active.
					bool currentState = ChallengeButton.gameObject.activeSelf;
					if (currentState != (ChallengeManager.Instance.ActiveChallenge != null))
					{
						ChallengeButton.gameObject.SetActive( ChallengeManager.Instance.ActiveChallenge != null );
					}
				}
			}

			if (ChallengeCountdownText != null && ChallengeManager.Instance.ActiveChallenge != null)
			{
				string remaining = ChallengeManager.Instance.FormatRemainingTime(ChallengeManager.Instance.ActiveChallenge);
				if(UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
				{
					// In the V2 UI, an empty remaining string shows "Active!". The text is only
					// reassigned and committed when it changes, which avoids a mesh rebuild every
					// second.
					if (remaining != string.Empty && remaining != ChallengeCountdownText.text)
					{
						ChallengeCountdownText.text = remaining;
						ChallengeCountdownText.Commit();
					}
					else if(remaining == string.Empty && ChallengeCountdownText.text != "Active!")
					{
						ChallengeCountdownText.text = "Active!";
						ChallengeCountdownText.Commit();
					}
				}
				else
				{
					if (remaining != ChallengeCountdownText.text)
					{
						ChallengeCountdownText.text = remaining;
						ChallengeCountdownText.Commit();
					}
				}
			}
			else if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
			{
				ChallengeCountdownText.text = "More Soon!";
				ChallengeCountdownText.Commit();
			}
			
			if(DailyChallengeCompletedText != null)
			{
				// Cleared on every pass and refilled below only when a daily challenge has time
				// left. With no active daily challenge, it stays blank.
				DailyChallengeCompletedText.text = string.Empty;
			}
			
			if(UserManager.Instance.GetExperiment ("DailyChallenges") == 1)
			{	
				if((ChallengeButton != null) && (!ChallengeButton.gameObject.activeSelf))
				{
					ChallengeButton.gameObject.SetActive(true);
				}

				User user = UserManager.Instance.User;
				
				// The DailyChallenges experiment forces the button on regardless of the visibility
				// rules above.
				if(ChallengeManager.Instance.ActiveChallenges.Count > 0)
				{
					Challenge dailyChallenge = ChallengeManager.Instance.GetFirstActiveChallenge(user);
				
					TimeSpan remainingTime = ChallengeManager.Instance.CalculateTimeRemaining(dailyChallenge);
					// Less than one second remaining counts as ended. The daily challenge is reset
					// instead of showing a 0 countdown.
					if(remainingTime.TotalSeconds < 1)
					{
						//reset the daily challenge because it has ended
						ChallengeManager.Instance.ResetDailyChallenge(user);
					}
					else 
					{
						string remainingActive = ChallengeManager.Instance.FormatRemainingTimeShort(dailyChallenge);
						if (remainingActive != string.Empty)
						{
							ChallengeCountdownText.text = remainingActive;
							ChallengeCountdownText.Commit();
							
							if(DailyChallengeCompletedText != null)
							{
								// Shown as completed/required, for example "2/5".
								DailyChallengeCompletedText.text = ChallengeManager.Instance.GetCompletedRepeatableChallenges(user) + "/" + GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;
							}
						}
					}					
				}
				
				if(DailyChallengeEndStartText != null)
				{	
					if(user.HasFlag("DailyCompleted"))
					{
						DailyChallengeEndStartText.text = "NEXT IN:";
					}
					else 
					{
						DailyChallengeEndStartText.text = "ENDS IN:";			
					}
				}
			}
			yield return new WaitForSeconds(1);
		}		
	}
	
	/// <summary>
	/// Polls once per second until the bonus becomes collectable, then does one last update so the
	/// Ready state appears. The loop exits at that point, which is why collecting or spinning
	/// starts this coroutine again.
	/// </summary>
	protected virtual IEnumerator UpdateDailyBonusTimer()
	{
		while(!CanCollectDailyBonus())
		{
			UpdateDailyBonusButtonState();			
            yield return new WaitForSeconds(1);
		}
		UpdateDailyBonusButtonState();
	}
	
	/// <summary>
	/// Reads the active hourly modifier's cooldown and credit multipliers, which default to 1.0
	/// when there is none. It records them on the user, then switches the button between its Ready
	/// look and its countdown look.
	/// </summary>
	protected void UpdateDailyBonusButtonState() {
		HourlyBonusModifier hbm = Modifier.GetActive<HourlyBonusModifier> ();
		double cooldownMultiplier = hbm != null ? hbm.CooldownMultiplier : 1.0;
		double creditsMultiplier = hbm != null ? hbm.CreditsMultiplier : 1.0;
		
		UpdateDailyBonusEventState(cooldownMultiplier, creditsMultiplier);
		if (CanCollectDailyBonus())
		{
			// setup the spinning animation
			if (EnableDailyBonusBounce && DailyBonusBounce == null)
			{
				DailyBonusBounceStartingPosition = DailyBonusImage.transform.parent.localPosition;
				// Loops(-1) repeats forever. Each cycle rises 1 unit over 0.3 s, drops 1 unit with
				// a bounce over 0.5 s, then pauses 1 s. The relative moves cancel out, so each
				// loop ends where it began.
				DailyBonusBounce = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().Loops(-1));
				DailyBonusBounce.Append(Holoville.HOTween.HOTween.To(DailyBonusImage.transform.parent, 0.3f,
					new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(0f, 1f, 0f), true)
					.Ease(Holoville.HOTween.EaseType.EaseOutQuad)));
				DailyBonusBounce.Append(Holoville.HOTween.HOTween.To(DailyBonusImage.transform.parent, 0.5f,
					new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(0f, -1f, 0f), true)
					.Ease(Holoville.HOTween.EaseType.EaseOutBounce)));
				DailyBonusBounce.AppendInterval(1f);
				DailyBonusBounce.Play();
			}

			if (DailyBonusVFX != null && !DailyBonusVFX.activeSelf)
			{
				DailyBonusVFX.SetActive(true);
			}
			
			DailyBonusEventDescription.gameObject.SetActive(true);
			
			DailyBonusTimerSprite.SetActive(false);
			if (!DailyBonusButtonSprite.gameObject.activeSelf) DailyBonusButtonSprite.gameObject.SetActive (true);
			
			DailyBonusText.text = "Ready";
			// The plain bonus image only returns when no multiplier event is active; otherwise the
			// event description takes its place.
			if (!DailyBonusImage.gameObject.activeSelf &&
				cooldownMultiplier == 1 && creditsMultiplier == 1)
			{
				DailyBonusImage.gameObject.SetActive(true);
			}
			
			if (RateAppPostBonusUI != null && RateAppPostBonusUI.gameObject.activeSelf) {
				RateAppPostBonusUI.gameObject.SetActive(false);
			}
		} else {
			if (DailyBonusButtonSprite.gameObject.activeSelf) DailyBonusButtonSprite.gameObject.SetActive (false);
			if (DailyBonusBounce != null)
			{
				DailyBonusBounce.Kill();
				DailyBonusBounce = null;
				DailyBonusImage.transform.parent.localPosition = DailyBonusBounceStartingPosition;
			}
			if (DailyBonusVFX != null && DailyBonusVFX.activeSelf)
			{
				DailyBonusVFX.SetActive (false);
			}
			
			User user = UserManager.Instance.User;
			// The countdown shows only the Minutes and Seconds components, so a wait of 1h05m30s
			// displays "05:30". In thirds mode the last field is milliseconds times 0.06, which
			// maps 0–999 ms to 0–59, so 500 ms shows 30.
			DateTime cooldownEnd = user.LastCollection + TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
			TimeSpan timeTill = cooldownEnd - DateTime.Now;
			string time;
			if (ShowTimerThirds) {
				time = string.Format("{0:00}:{1:00}:{2:00}", timeTill.Minutes, timeTill.Seconds, (int)(timeTill.Milliseconds * 0.06f));
			} else {
				time = string.Format("{0:00}:{1:00}", timeTill.Minutes, timeTill.Seconds);
			}
			// update Title timer as well
			DailyBonusText.text = time;
			DailyBonusTimerSprite.SetActive (true);
			
			if (RateAppTimerText != null)
			{
				// Decides whether the rate-app panel replaces the bonus image during the cooldown.
				// When it does, the image (or, during a multiplier event, the description) is
				// hidden to make room.
				bool canOnlyShowShareImage = RateAppDialogV2.CanShowFromMultiplier(100.0);
				
				if (canOnlyShowShareImage)
				{
					if (DailyBonusImage.gameObject.activeSelf && cooldownMultiplier == 1 && creditsMultiplier == 1)
					{
						DailyBonusImage.gameObject.SetActive(false);
					}
					else if (DailyBonusEventDescription.gameObject.activeSelf) {
						DailyBonusEventDescription.gameObject.SetActive(false);
					}

					if (!RateAppPostBonusUI.gameObject.activeSelf) {
						RateAppPostBonusUI.gameObject.SetActive(true);
					}
				} else {
					if (!DailyBonusImage.gameObject.activeSelf && cooldownMultiplier == 1 && creditsMultiplier == 1) {
						DailyBonusImage.gameObject.SetActive(true);
					}
					else if (!DailyBonusEventDescription.gameObject.activeSelf) {
						DailyBonusEventDescription.gameObject.SetActive(true);
					}
					
					if (RateAppPostBonusUI.gameObject.activeSelf) {
						RateAppPostBonusUI.gameObject.SetActive(false);
					}
				}
				
				// The rate-app panel mirrors the same countdown string.
				RateAppTimerText.text = time;
			}
		}
		
		// update button state to enabled/disabled
		DailyBonusImage.SetSprite("DailyBonusButton");
		DailyTitleSprite.SetSprite("DailyBonus");
	}

	/// <summary>
	/// A multiplier of 1.0 means no event: its user resource is removed. Any other value is stored,
	/// so collection logic elsewhere can read it. The badge shows "double" when both multipliers
	/// differ from 1.0, and otherwise the badge for whichever one does.
	/// </summary>
	private void UpdateDailyBonusEventState(double cooldownMultiplier, double creditsMultiplier) {
		if (cooldownMultiplier != 1.0) {
			UserManager.Instance.User.SetResource("DailyBonusTimeMultiplier", cooldownMultiplier);
		} else if (UserManager.Instance.User.Resources.ContainsKey("DailyBonusTimeMultiplier")) {
			UserManager.Instance.User.Resources.Remove("DailyBonusTimeMultiplier");
		}
		if (creditsMultiplier != 1.0) {
			UserManager.Instance.User.SetResource("DailyBonusCreditMultiplier", creditsMultiplier);
		} else if (UserManager.Instance.User.Resources.ContainsKey("DailyBonusCreditMultiplier")) {
			UserManager.Instance.User.Resources.Remove("DailyBonusCreditMultiplier");
		}
		if (cooldownMultiplier != 1.0 || creditsMultiplier != 1.0) {
			// Runs only when the event root is first shown, so the description and image are
			// swapped once rather than every second.
			if (!DailyBonusEventRoot.gameObject.activeSelf) {
				DailyBonusEventRoot.gameObject.SetActive (true);
				DailyBonusEventDescription.gameObject.SetActive (true);
				DailyBonusImage.gameObject.SetActive (false);
			}
			if (cooldownMultiplier != 1.0 && creditsMultiplier != 1.0) {
				DailyBonusEventIcon.SetSprite("BonusDoubleBumpBadge");
			} else if (cooldownMultiplier != 1.0) {
				DailyBonusEventIcon.SetSprite("BonusBumpTimeBadge");
			} else if (creditsMultiplier != 1.0) {
				DailyBonusEventIcon.SetSprite("BonusBumpCreditsBadge");
			}
		} else if (DailyBonusEventRoot.gameObject.activeSelf) {
			DailyBonusEventRoot.gameObject.SetActive (false);
			DailyBonusImage.gameObject.SetActive (true);
		}
	}

	private void BonusButton_OnClick()
	{
		if (CanCollectDailyBonus())
		{
			DailyBonusButton_OnClick();
		}
	}

	private void DailyBonusButton_OnClick()
	{
		if (!CanCollectDailyBonus())
		{
			return;
		}

		// When the deluxe buy page is allowed, collection goes through the VIP purchase dialog's
		// collect handler instead of CollectDailyBonus.
		if (UI.CanShowDeluxeCollectBonusBuyPage())
		{
			StatsManager.Instance.LogEvent("DailyBonusLobbyClick", new Dictionary<string, object>());

			VIPDeluxePurchaseDialog vipDeluxePurchaseDialog = UI.ShowPurchaseDialog("collectDailyBonus", string.Empty, null, "MainPage") as VIPDeluxePurchaseDialog;
			vipDeluxePurchaseDialog.CollectBonusButton_OnClick();
		}
		else
		{
			this.CollectDailyBonus();
		}
	}
	
	/// <summary>
	/// Does nothing unless the bonus is collectable. In "CollectCoin" mode it credits the user and
	/// shows the flyups. In any other mode it opens the wheel screen, and the reward comes later
	/// from OnWheelSpinClick.
	/// </summary>
	public void CollectDailyBonus()
	{
		if (!CanCollectDailyBonus()) {
			return;
		}
		
		if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
		{
            var user = UserManager.Instance.User;
			var win = user.CollectBonus();

			// Saved right after collecting so the bonus is persisted before the VIP top-up below.
			UserManager.Instance.Save(true);
			
			if (win != null) {
				StatsManager.Instance.AppendHeartbeatStatsData ("Inflow", "dailyBonus", win.Count);
				
				// tic the event
				StatsManager.Instance.LogEvent("collectDailyBonus", new Dictionary<string, object>()
                {
                    { "playerLevel", user.Level.LevelNum.ToString() }, 
                    { "credits",     win.Count.ToString() }
                }, false, 0L, true);
				
				// fire off the daily bonus anim
				if (DailyBonusAnimationPrefab) {
					Instantiate(DailyBonusAnimationPrefab, this.DailyBonusCoinEmitter.transform.position, Quaternion.identity);
					SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
				}

                double creditBuff = user.DailyBonusCreditBuff;
                // The base bonus excludes the credit buff already included in win.Count. Example:
                // a win of 1200 with a buff of 200 gives a base of 1000; a VIP DailyBonusPercent
                // of 0.25 adds 250 credits, so the second flyup reads "+450 Bonus".
                double currentBonus = win.Count - creditBuff;

                FlyupText flyup = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                if (flyup != null)
                {
                    flyup.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                    flyup.Fire("+" + currentBonus + " Credits", new Vector3(240.0954f, -164.8704f, 412));
                }

                VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
                VIPTier vipTier = vipConfig.Tiers[VIPUserEx.CalculateVIPTier(user, vipConfig.Tiers)];
                double vipCreditAmount = Math.Round(currentBonus * vipTier.DailyBonusPercent);

                user.Credits += vipCreditAmount;
                creditBuff += vipCreditAmount;

                // save
                UserManager.Instance.Save(true);

                if (creditBuff > 0)
                {
                    FlyupText flyup2 = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                    flyup2.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    flyup2.Fire("+" + creditBuff + " Bonus", new Vector3(240.0954f, -140, 412));
                }

				// check low balance threshold
				if (user.Credits - win.Count < user.Level.LowBalanceThreshold0) {
					user.GrantWinPoints(user.Level.WinPointsOnCollect);
				}
				
				// Fire the daily bonus incentive
				IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
				
				// start update load again
				StartCoroutine(UpdateDailyBonusTimer());
				
				// Update Hourly Challenge
				ChallengeManager.Instance.OnCollectHourly();
			}
		} else {
			// The wheel is created on first use and reused afterwards. Its payouts and listeners
			// are hooked up only once, and the lobby UI is hidden while the wheel is shown.
			if (WheelInstance == null)
			{
				WheelInstance = Instantiate(LobbyWheelPrefab) as LobbyWheel;
				WheelInstance.transform.SetParent(WheelContainer.transform, false);
				WheelInstance.UpdatePayouts(WheelMachine.GetPayoutMap());
				 
				// add credit listener
				if (WheelInstance.CreditView != null)
				{
					WheelInstance.CreditView.ListenForChanges(UserManager.Instance.User);
				}
				
				WheelInstance.OnSpinClick += OnWheelSpinClick;
				WheelInstance.BackToLobbyButton.OnClick += OnBackToLobbyClick;
			}
			
			// navigate to wheel screen
			if (UIContainer != null)
			{
				UIContainer.SetActive(false);
			}
			
			WheelInstance.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// "CollectCoin" mode asks the UI logic. Any other mode asks the wheel machine whether a spin
	/// is available.
	/// </summary>
	public bool CanCollectDailyBonus()
	{
		if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
		{
			return UI.CanCollectDailyBonus();
		}
		else 
		{
			return WheelMachine.CanSpin();
		}
	}
	
	private void OnBackToLobbyClick()
	{
		// navigate back
		if (UIContainer != null)
		{
			UIContainer.SetActive(true);
		}
		
		WheelInstance.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Clicks are ignored while the wheel is moving. The credit view is paused before spinning so
	/// the balance doesn't jump ahead of the wheel animation, and SpinWheel resumes it.
	/// </summary>
	private void OnWheelSpinClick(LobbyWheel wheel)
	{
		if (!wheel.IsIdle)
		{
			return;
		}
		
		if (WheelInstance.CreditView != null)
		{
			WheelInstance.CreditView.PauseUpdates();
		}
		
		// spin the wheel machine
		LobbyWheelResult wheelResult = WheelMachine.Spin();
		if (wheelResult == null)
		{
			return;
		}
		
		// tic the event
		StatsManager.Instance.QuickEvent("collectDailyBonus");
		IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
		
		StatsManager.Instance.AppendHeartbeatStatsData ("Inflow", "wheel", wheelResult.CreditGain);
		
		// The result is decided before the animation starts; SpinWheel only animates the wheel to
		// it.
		StartCoroutine(SpinWheel(WheelInstance, wheelResult));
		
		// start the timer
		StartCoroutine(UpdateDailyBonusTimer());
	}
	
	/// <summary>
	/// Waits for the start-up phase to finish, stops on the rewarded slot, and waits until the
	/// wheel is idle. After 2 s it resumes the credit view, and after 4 s more it returns to the
	/// lobby.
	/// </summary>
	private IEnumerator SpinWheel(LobbyWheel wheel, LobbyWheelResult result)
	{
		WheelInstance.StartSpin();
		
		// wait till started
		while (wheel.IsStarting) {
			yield return null;
		}
		
		// stop on the reward
		wheel.StopAtReward(result.WheelReward.RewardType);

		while (!wheel.IsIdle) {
			yield return null;
		}

		// wait a bit
		yield return new WaitForSeconds(2f);
		
		if (wheel.CreditView != null)
		{
			wheel.CreditView.ResumeUpdates();
		}

		// wait a bit more
		yield return new WaitForSeconds(4f);
		
		OnBackToLobbyClick();
	}
	
	/// <summary>
	/// Cards without a bundle are ignored. The lobby x position is saved first so Start can restore
	/// it after returning from the slot.
	/// </summary>
	protected void OnCardClick (LobbyCard card) {
		if (card.Bundle != null)
        {
            UserManager.Instance.User.LastLobbyPosition = (double)this.PageContainer.position.x;
            UserManager.Instance.User.LobbyPositionSaved = true;
            this.TransitionToSlot(card.Bundle, (DownloadableLobbyCard)card);
		} 
	}

    /// <summary>
    /// Seamless Scrolling for Cross Promotions
	/// Shows the promo image in the lobby
	/// If the promo is for a new machine, download it and transition to it
    /// </summary>
    public override void ShowPromoImage (CrossPromotion promo, tk2dSpriteCollectionData promoSpriteData) {

        // Raising PageOffset here only affects values computed later. Pages that already exist are
        // moved by the Shift(12) below, and the promo card sits at x = -14, to the left of the
        // first page.
        PageOffset += 12f;
        GameObject promoPrefab = Resources.Load<GameObject>("DialogPrefabs/CrossPromoLobbyCard");
        promoPrefab = GameObject.Instantiate(promoPrefab);
        promoPrefab.transform.parent = this.PageContainer;
        tk2dSprite promoSprite = promoPrefab.GetComponent<tk2dSprite>();
        promoSprite.SetSprite(promoSpriteData, "Image");
        promoPrefab.transform.localScale = Vector3.one;
        promoPrefab.transform.localPosition = new Vector3(-14, 0, -0.5f);
        Shift(12); // shift all lobby pages over by the width of the promo plus a bit

        // Setup delegate to trigger the promotion
        tk2dUIItem uiItem = promoPrefab.GetComponent<tk2dUIItem>();
        if (uiItem != null) {
            uiItem.OnClick += () => {
                CrossPromotionManager.TriggerCrossPromo(promo, CrossPromotion.Placement.LobbyCard);
            };
        }
    }

    /// <summary>
    /// Moves the lobby over a bit
    /// </summary>
    public void Shift(float amount) {
        // shift all existing panels
        foreach (LobbyPage page in AllPages) {
            page.gameObject.transform.localPosition += new Vector3(amount, 0, 0);
        }
    }
	
	/// <summary>
	/// Reuses the dialog created in Start. Nothing is shown if that creation failed.
	/// </summary>
	public override void ShowUserMod(UserMod userMod)
	{
		if (ModNotif == null) {
			return;
		}
		ModNotif.Text.text = userMod.Message;
		ModNotif.Text.Commit();
        
		if (UI != null) {
			UI.DialogManager.Queue(ModNotif);
		}
	}

	#region OnClick
	private void PrevPageButton_OnClick()
	{
		// Allowed only when the container is at least one page width left of zero. With a width of
		// 300, x = -300 tweens to 0, while x = -150 is blocked. The tween is relative:
		// +PageUnitWidth in x over 0.2 s.
		if (this.PageContainer.position.x <= -this.PageUnitWidth && !this.AnimatingPage)
		{
			this.AnimatingPage = true;
			
			Holoville.HOTween.HOTween.To(this.PageContainer, 0.2f,                                       			
				new Holoville.HOTween.TweenParms().Ease(Holoville.HOTween.EaseType.EaseOutQuad)
				.Prop("position", new Vector3(this.PageUnitWidth, 0f), true)
				.OnComplete(delegate(Holoville.HOTween.TweenEvent t)
			{
				this.AnimatingPage = false;
				
			}));
		}	
	}

	private void NextPageButton_OnClick()
	{
		// The limit is the last page's offset. With three layouts and a width of 300 it is -600:
		// from -300 the container tweens to -600, and after that further clicks are blocked.
		if (this.PageContainer.position.x > -(this.PageUnitWidth * (this.Layouts.Count -1)) && !this.AnimatingPage)
		{
			this.AnimatingPage = true;
			
			Holoville.HOTween.HOTween.To(this.PageContainer, 0.2f,                                       			
				new Holoville.HOTween.TweenParms().Ease(Holoville.HOTween.EaseType.EaseOutQuad)
				.Prop("position", new Vector3(-this.PageUnitWidth, 0f), true)
				.OnComplete(delegate(Holoville.HOTween.TweenEvent t)
			{
				this.AnimatingPage = false;
				
			}));
		}
	}
	#endregion
	
	/// <summary>
	/// Six shimmer objects created in Start when BackgroundShimmerVFX is set.
	/// </summary>
	private GameObject[] VFXShimmerPool { get; set; }
	/// <summary>
	/// Counts calls to UpdateLobbyVFX and drives every cycle in it.
	/// </summary>
	private int VFXTick { get; set; }
	/// <summary>
	/// Runs once per second. Each call turns on one shimmer and turns off the next in the pool, so
	/// a shimmer stays lit for five seconds. Example with a width of 300: columnSize = 300 / 5 =
	/// 60; on tick 7, shimmer 1 moves to x = 7 * 60 = 420 and shimmer 2 is hidden. PageUnitWidth
	/// must be at least 5, or the modulo divides by zero.
	/// </summary>
	void UpdateLobbyVFX()
	{
		int curIndex = VFXTick % VFXShimmerPool.Length;
		int nextIndex = (curIndex+1)%VFXShimmerPool.Length;
		
		int columnSize = (int)PageUnitWidth/5;
		int nextTick = VFXTick % columnSize;
		
		GameObject go = VFXShimmerPool[curIndex];
		Vector3 pos = go.transform.position;
		pos.x = nextTick * columnSize;
		go.transform.position = pos;
		go.SetActive(true);
		
		go = VFXShimmerPool[nextIndex];
		go.SetActive(false);
		
		// Pages take turns: each tick shines a random card on page VFXTick modulo the page count.
		int nextPage = VFXTick%AllPages.Length;
		if (AllPages[nextPage] != null)
		{
            AllPages[nextPage].ShineRandom();        
		}
		
		if (GiftingVFX != null)
		{
			// Gifting shows on ticks where VFXTick % 9 is 0 or 1, and VIP where it is 6 or 7, so
			// the two never show together.
			GiftingVFX.SetActive(VFXTick%9 < 2);
		}
		if (VIPVFX != null)
		{
			VIPVFX.SetActive((VFXTick+3)%9 < 2);
		}
		VFXTick++;
	}

	/// <summary>
	/// Emits doobers for crediting our user
	/// </summary>
	public override void EmitCoinDoobers()
	{
		// flyup credit balance
		if (CreditWinPrefab != null && CreditEmitter != null)
		{
			Instantiate(CreditWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
		}
		
		if (null != SlotsAudioManager.Instance)
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
		}
	}

	/// <summary>
	/// Stops the background music.
	/// </summary>
	public override void StopMusic()
	{
		// stop music if needed
		if (this.BackgroundMusic == null) {
			return;
		}
		
		this.BackgroundMusic.volume = 0f;
	}
	
	/// <summary>
	/// Starts the background music
	/// </summary>
	public override void StartMusic()
	{
		OnMusicToggled();
	}

	/// <summary>
	/// Pause Credit view so it doesn't refresh
	/// </summary>
	public override void PauseCreditView()
	{
		// Pausing stops the balance display from refreshing until StartCreditView resumes it.
		this.CreditView.PauseUpdates();
	}
	
	/// <summary>
	/// Start Credit view so it does refresh
	/// </summary>
	public override void StartCreditView()
	{
		this.CreditView.ResumeUpdates();
	}

	/// <summary>
	/// Populates the pages with lobby cards
	/// </summary>
	virtual public void BuildPages() {

		this.AllPages = new LobbyPage[this.Layouts.Count];
		
		LobbyCard lastCard = null;
		
		for (int i = 0; i < this.Layouts.Count; i++)
		{
			var page = Instantiate(this.LobbyPagePrefab) as LobbyPage;
			page.CenterOnCard = CenterLobbyOnCard;
			page.transform.parent = this.PageContainer;
			page.Populate(this.Layouts[i] as LobbyLayoutConfig);
			page.transform.localPosition = new Vector3(i * this.PageUnitWidth + PageOffset, 0f, 0f);
			page.transform.localScale = new Vector3(1f, 1f, 1f);
			page.OnCardClick += this.OnCardClick;
			
			this.AllPages[i] = page;
			
			lastCard = page.MostRecentlyUnlockedCard;
		}
		
		// set the scrollable size for one page
		ScrollArea.ContentLength = AllPages[CurrentPageIndex].Columns * AllPages[CurrentPageIndex].SingleCardWidth + PageOffset + 20;
		// One scroll step per layout; four layouts give steps of 0.25.
		ScrollButtonInterval = 1.0f / Layouts.Count;

		//Play the unlock animation on the last card in the lobby
		if (lastCard != null) {
			lastCard.PlayUnlockAnimation(false);
		}
		
		StartCoroutine(WaitForPageBuild());
	}
	
	/// <summary>
	/// Waits four end-of-frame points for the new pages to settle before enabling column tracking.
	/// It then shows the cards for the column Start restored.
	/// </summary>
	private IEnumerator WaitForPageBuild()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		PageBuilt = true;
		AllPages[CurrentPageIndex].ToggleVisibleCards(CurrentColumn);
		yield return null;
	}

	/// <summary>
	/// Only populates when the LargeLobbyCarousel experiment is 1 and a carousel is assigned; Start
	/// hides the carousel when the value is 0.
	/// </summary>
	protected override void LoadCarousel()
	{
		if (UserManager.Instance.GetExperiment("LargeLobbyCarousel") == 1 && Carousel != null)
		{
			StartCoroutine(Carousel.Populate(UserManager.Instance.User.LastBundleConfig.LobbyCarouselItems));
		}
	}

	/// <summary>
	/// Updates the state of the card download status.
	/// </summary>
	/// <param name="machineName">The machine that just got downloaded.</param>
	public override void UpdateCardDownloadStatus(string machineName)
	{
		// Scans the enabled cards on every page, so each card for the same machine has its
		// download icon refreshed.
		foreach (var page in this.AllPages)
		{
			var cards = page.GetEnabledCards();
			foreach (var card in cards) 
			{
				if (card != null && card.MachineName == machineName) 
				{
					card.UpdateDownloadIcon();
				}
			}
		}
	}
}
