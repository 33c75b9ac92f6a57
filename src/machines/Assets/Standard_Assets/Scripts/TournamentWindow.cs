/*
 * Runs a slide-out tournament panel for the slot machine screen. It shows the player between two
 * neighbouring opponents on a ladder, with a countdown bar and the prize pool, and switches among
 * ladder, results, connecting and cannot-connect screens. StartTournament(string) sets machineName
 * and either counts down to a pending tournament, starts a cached one, or asks the tournament
 * manager, which calls back StartTournament(Tournament) or ShowCannotConnectScreen. Setting ready
 * hands Update from the pre-start countdown to UpdateTimerBar, which refreshes pool and ladder on
 * timers. On expiry, UpdateTimerBar grants the reward or requests a new tournament, then clears
 * ready.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;

public class TournamentWindow : MonoBehaviour
{
	/// <summary>
	/// Local positions the whole panel tweens between in OpenWindow and CloseWindow.
	/// </summary>
	private Vector3 OpenPosition = new Vector3(347.7f, 0, 0);
	private Vector3 ClosePosition = new Vector3(237.4f, 0, 0);
	private Vector3 WindowScreenOpenPosition = new Vector3(-222f, -129, -30.0f);
	private Vector3 WindowScreenClosePosition = new Vector3(-811.2f, -129, -30.0f);
	private Vector3 DetailsScreenOpenPosition = new Vector3(-270, 57, -30.0f);
	private Vector3 DetailsScreenClosePosition = new Vector3(-479, 57, -30.0f);
	public GameObject LadderScreen;
	public GameObject TournamentPlayerCardPrefab;
	public GameObject PlayerContainerLocation1;
	public GameObject PlayerContainerLocation2;
	public GameObject PlayerContainerLocation3;
	/// <summary>
	/// Filled in Start only when TournamentPlayerCardPrefab is set; while null, UpdatePlaceDisplay
	/// and SetResults return early.
	/// </summary>
	private TournamentPlayerCard PlayerContainer1;
	private TournamentPlayerCard PlayerContainer2;
	private TournamentPlayerCard PlayerContainer3;
	public tk2dTextMesh TimerValue;
	public tk2dSlicedSprite TimerBlackBar;
	public tk2dSlicedSprite ProgressBar;
	public tk2dTextMesh PrizePoolValue;
	public tk2dUIItem CloseButton;
	public GameObject Version1;
	public GameObject ResultScreen;
	public tk2dTextMesh ResultText;
	public tk2dTextMesh RankValue;
	public GameObject PrizeLabel;
	public tk2dTextMesh PrizeValue;
	public tk2dTextMesh NextValue;
	public GameObject Version2;
	
	public tk2dTextMesh Version2Status;
	public tk2dTextMesh Version2NextLabel;
	public tk2dTextMesh Version2NextValue;
	public GameObject ResultPlayerContainerLocation1;
	public GameObject ResultPlayerContainerLocation2;
	public GameObject ResultPlayerContainerLocation3;
	public GameObject ResultPlayerContainerLocation4;
	private TournamentPlayerCard ResultPlayerContainer1;
	private TournamentPlayerCard ResultPlayerContainer2;
	private TournamentPlayerCard ResultPlayerContainer3;
	private TournamentPlayerCard ResultPlayerContainer4;
	public GameObject ConnectingScreen;
	public tk2dSprite LoadingIcon;
	public tk2dUIItem CloseButton2;
	public GameObject CannotConnectScreen;
	public tk2dUIItem TryAgainButton;
	public TournamentMoreInfoWindow WindowScreen;
	public tk2dUIItem WindowScreenBG;
	public GameObject VerticalBar;
	public TournamentPlayerPick PlayerPick;
	public tk2dUIItem OpenTab;
	public GameObject OpenTabOpenIcon;
	public GameObject OpenTabCloseIcon;
	public tk2dSprite BGPane;
	public tk2dTextMesh TitleText;
	public TournamentDetailsCard DetailsCard;
	/// <summary>
	/// Full tournament length in whole seconds; UpdateTimer divides by it to size the bar and picks
	/// colour thresholds from it.
	/// </summary>
	private double TournamentTime;
	private DateTime TournamentStartTime;
	private DateTime TournamentEndTime;
	/// <summary>
	/// Flipped at the start of OpenWindow and CloseWindow, before any tween finishes, so IsOpen
	/// reports the target state.
	/// </summary>
	private bool Open;
	/// <summary>
	/// Current tournament name; while empty, Update does no countdown, and StartTournament(string)
	/// uses it to skip repeat starts.
	/// </summary>
	private string machineName;
	/// <summary>
	/// Place seen on the previous UpdateTimerBar pass; opponents are stepped only while the place
	/// has not changed.
	/// </summary>
	private int lastPlaceInTournament;
	/// <summary>
	/// True only between StartTournament(Tournament) and expiry; it selects the timer branch in
	/// Update.
	/// </summary>
	private bool ready;
	private DateTime completedTime;
	/// <summary>
	/// These four names match the ToggleScreen cases; any other string leaves every screen hidden.
	/// </summary>
	public const string SCREEN_LADDER = "ladder";
	public const string SCREEN_RESULTS = "results";
	public const string SCREEN_CONNECTING = "connecting";
	public const string SCREEN_CANNOT_CONNECT = "cannot connect";
	private TournamentPlayer localPlayer;
	private float LoadingIconTurnDeltaTime = 0;
	/// <summary>
	/// Starts at -1 so the first 0.3 s step lands on 0 degrees.
	/// </summary>
	private int LoadingIconTurnCount = -1;
	/// <summary>
	/// Makes the final-second refresh in UpdateTimerBar happen once per tournament;
	/// StartTournament(Tournament) resets it.
	/// </summary>
	private bool HasDoneLastSecondUpdate = false;
	private DateTime LastPoolUpdateTime;
	private DateTime LastLadderUpdateTime;
	Tweener PrizeTween;
	/// <summary>
	/// Score cutoff for counting visible opponents; reset to 0 in StartTournament(Tournament), so
	/// every opponent with a non-negative score counts.
	/// </summary>
	private double opponentMinScore;
	private DateTime LastUpdate;
	private double prizeRewardValue;
	/// <summary>
	/// Clamped rank from the last UpdatePlaceDisplay; -1 means none yet. It decides the card
	/// animation order.
	/// </summary>
	private int OldRank = -1;

	

	/// <summary>
	/// SetResults maps zero-based ranks 0–4 to the first five entries and wider rank bands to the
	/// last three.
	/// </summary>
	public static string[] ResultStrings = new[] { "Incredible!", "Superb!", "Great!", "Amazing!", "Excellent!", "Very Good!", "Good!", "Wow!" };

	/// <summary>
	/// Wires the buttons, builds three ladder cards and four result cards from the prefab, and
	/// restores the open state.
	/// </summary>
	private void Start ()
	{
		OpenTab.OnClick += ToggleWindow;
		CloseButton.OnClick += ToggleWindowScreen;
		TryAgainButton.OnClick += RetryTournamentRequest;
		if ( TournamentPlayerCardPrefab != null )
		{

			var newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, PlayerContainerLocation1.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			PlayerContainer1 = newGuy.GetComponent<TournamentPlayerCard> ();

			newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, PlayerContainerLocation2.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			PlayerContainer2 = newGuy.GetComponent<TournamentPlayerCard> ();

			newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, PlayerContainerLocation3.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			PlayerContainer3 = newGuy.GetComponent<TournamentPlayerCard> ();

			newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, ResultPlayerContainerLocation1.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			ResultPlayerContainer1 = newGuy.GetComponent<TournamentPlayerCard> ();

			newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, ResultPlayerContainerLocation2.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			ResultPlayerContainer2 = newGuy.GetComponent<TournamentPlayerCard> ();

			newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, ResultPlayerContainerLocation3.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			ResultPlayerContainer3 = newGuy.GetComponent<TournamentPlayerCard> ();

			newGuy = Util.InstantiateOnParent ( TournamentPlayerCardPrefab, ResultPlayerContainerLocation4.transform );
			newGuy.transform.localPosition = new Vector3 ( 0f, 0f, 0f );
			ResultPlayerContainer4 = newGuy.GetComponent<TournamentPlayerCard> ();
		}
		var user = UserManager.Instance.User;
		// The flag means the panel was closed last time; Open is set to the opposite of the wanted
		// state because ToggleWindow then inverts it. Flag set gives Open true, so ToggleWindow
		// closes the panel.
		Open = user.HasFlag ( "HideTournamentLeaderboard" );

		ToggleWindow ();
	}

	private void Update ()
	{
		// Before the tournament is ready, this counts down to the cached tournament's start time
		// and starts it once the time has passed.
		if (ready)
		{
			UpdateTimerBar();
		}
		else if (!string.IsNullOrEmpty(machineName))
		{
			User user = UserManager.Instance.User;
			if (GameConfig.Instance.HasTournamentConfigForMachine (machineName) && user.HasTournamentForMachine (machineName))
			{
				int seconds = (int)(user.GetTournamentForMachine(machineName).StartTime - DateTime.UtcNow).TotalSeconds;
				if (seconds > 0)
				{
					NextValue.text = seconds.ToString();
					if (Version2Status != null &&  Version2NextLabel != null && Version2NextValue != null)
					{
						
						// Above 10 seconds Version2 shows only its status text; in the last 10
						// seconds it shows the numeric countdown instead.
						if (seconds > 10)
						{
							Version2Status.gameObject.SetActive(true);
							Version2NextLabel.gameObject.SetActive(false);
							Version2NextValue.gameObject.SetActive(false);
						}
						else
						{
							Version2Status.gameObject.SetActive(false);
							Version2NextLabel.gameObject.SetActive(true);
							Version2NextValue.gameObject.SetActive(true);
							Version2NextValue.text = seconds.ToString();
						}
					}
				}
				else
				{
					StartTournament(UserManager.Instance.User.GetTournamentForMachine(machineName));
				}
			}
		}

		// Spins the loading icon in 30 degree steps every 0.3 s; 12 steps make a full turn, then
		// the count wraps to 0.
		if (ConnectingScreen.activeSelf)
		{
			LoadingIconTurnDeltaTime += Time.deltaTime;
			if (LoadingIconTurnDeltaTime >= 0.3)
			{
				LoadingIconTurnDeltaTime = 0;
				LoadingIconTurnCount++;
				if (LoadingIconTurnCount >= 12)
				{
					LoadingIconTurnCount = 0;
				}
				LoadingIcon.transform.localRotation = Quaternion.Euler(0f, 0f, -30 * LoadingIconTurnCount);
			}
		}
	}

	/// <summary>
	/// Hides all four screens first, so at most one is ever active.
	/// </summary>
	public void ToggleScreen(string screen)
	{
		LadderScreen.SetActive(false);
		ResultScreen.SetActive(false);
		ConnectingScreen.SetActive(false);
		CannotConnectScreen.SetActive(false);

		switch (screen)
		{
			case SCREEN_LADDER:
				LadderScreen.SetActive(true);
				break;

			case SCREEN_RESULTS:
				ResultScreen.SetActive(true);
				break;

			case SCREEN_CONNECTING:
				ConnectingScreen.SetActive(true);
				break;

			case SCREEN_CANNOT_CONNECT:
				CannotConnectScreen.SetActive(true);
				break;
		}
	}

	public void ToggleWindow()
	{
		if (Open)
		{
			CloseWindow();
		}
		else
		{
			OpenWindow();
		}
	}

	Vector3 VBarOpenPosition = new Vector3(-45.90784f, -14.09543f, 0f);
	Vector3 VBarClosePosition= new Vector3(-300f, -14.09543f, 0f);

	/// <summary>
	/// While the panel slides open, the vertical bar moves to its close position, and the slot
	/// machine is shifted into its tournament layout.
	/// </summary>
	public void OpenWindow ( bool animate = true )
	{
		Open = true;
		if (animate)
		{
			HOTween.To ( transform, 0.5f, new TweenParms ().Prop ( "localPosition", OpenPosition ) );
			OpenTabOpenIcon.SetActive(false);
			OpenTabCloseIcon.SetActive(true);
			HOTween.To(VerticalBar.transform, 0.2f, new TweenParms().Prop("localPosition", VBarClosePosition));
		}
		else
		{
			OpenTabOpenIcon.SetActive(false);
			OpenTabCloseIcon.SetActive(true);
			transform.localPosition = OpenPosition;
			VerticalBar.transform.localPosition = VBarClosePosition;
		}

		
		//hide the leaderboard setting
		var user = UserManager.Instance.User;
		// Clearing the flag makes the next Start reopen the panel.
		user.UnsetFlag("HideTournamentLeaderboard");

		GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));
		if (gl != null)
		{
			gl.ShiftSlotMachine("tournament", animate);
		}
	}

	/// <summary>
	/// With animation, the tab icons swap and the vertical bar slides back only after the panel's
	/// slide completes.
	/// </summary>
	public void CloseWindow ( bool animate = true )
	{
		Open = false;
		if (animate)
		{
			HOTween.To ( transform, 0.5f, new TweenParms ().Prop ( "localPosition", ClosePosition ).OnComplete (()=>
				{
					OpenTabOpenIcon.SetActive(true);
					OpenTabCloseIcon.SetActive(false);
			
					HOTween.To(VerticalBar.transform, 0.5f, new TweenParms().Prop("localPosition", VBarOpenPosition));
				}) );
		}
		else
		{
			OpenTabOpenIcon.SetActive(true);
			OpenTabCloseIcon.SetActive(false);
			transform.localPosition = ClosePosition;
			VerticalBar.transform.localPosition = VBarOpenPosition;
		}

		var user = UserManager.Instance.User;

		// Setting the flag makes the next Start keep the panel closed.
		user.SetFlag("HideTournamentLeaderboard");

		GameLogic gl = (GameLogic)FindObjectOfType(typeof(GameLogic));
		if (gl != null)
		{
			gl.ShiftSlotMachine("default", animate);
		}
	}

	/// <summary>
	/// Uses WindowScreen.Open to decide direction. The modal background click handler is added on
	/// open and removed on close, so a background click closes the info window and handlers do not
	/// pile up.
	/// </summary>
	public void ToggleWindowScreen()
	{
		UILogic ui = (UILogic)FindObjectOfType(typeof(UILogic));
		if (WindowScreen.Open)
		{
			ui.Modal = ModalMode.Off;
			HOTween.To(WindowScreen.transform, 0.2f, new TweenParms().Prop("localPosition", WindowScreenClosePosition));
			WindowScreen.Open = false;
			ui.ModalBG.GetComponent<tk2dUIItem>().OnClick -= ToggleWindowScreen;
		}
		else
		{
			WindowScreen.Init(machineName);
			ui.Modal = ModalMode.Dialog;
			HOTween.To(WindowScreen.transform, 0.2f, new TweenParms().Prop("localPosition", WindowScreenOpenPosition));
			WindowScreen.Open = true;
			ui.ModalBG.GetComponent<tk2dUIItem>().OnClick += ToggleWindowScreen;
		}
	}

	/// <summary>
	/// Uses the same WindowScreen.Open flag as ToggleWindowScreen, and hooks the modal background
	/// so a click calls CloseDetailsScreen.
	/// </summary>
	public void OpenDetailsScreen(TournamentPlayer player, int rank, int points)
	{
		UILogic ui = (UILogic)FindObjectOfType(typeof(UILogic));
		DetailsCard.SetInfo(player, rank, points);
		ui.Modal = ModalMode.Dialog;
		HOTween.To(DetailsCard.transform, 0.2f, new TweenParms().Prop("localPosition", DetailsScreenOpenPosition));
		WindowScreen.Open = true;
		ui.ModalBG.GetComponent<tk2dUIItem>().OnClick += CloseDetailsScreen;
	}

	public void CloseDetailsScreen()
	{
		UILogic ui = (UILogic)FindObjectOfType(typeof(UILogic));
		ui.Modal = ModalMode.Off;
		HOTween.To(DetailsCard.transform, 0.2f, new TweenParms().Prop("localPosition", DetailsScreenClosePosition));
		WindowScreen.Open = false;
		ui.ModalBG.GetComponent<tk2dUIItem>().OnClick -= CloseDetailsScreen;
	}

	/// <summary>
	/// The parameter is overwritten with the generated tournament name, so the caller's value does
	/// not decide which tournament is shown.
	/// </summary>
	public void StartTournament(string machine)
	{
		machine = TournamentManger.GenerateTournamentName();

		if (machine == machineName)
		{
			return;
		}
		
		// Applied before the name check below, so the theme is set even when the tournament config
		// is missing.
		SetTournamentTheme(machine);

		ready = false;
		machineName = machine;

		//clear the profile pics, user might not have upgraded
		PlayerImage.ProfilePictures.Clear();

		User user = UserManager.Instance.User;
		
		// configuration check
		if (!GameConfig.Instance.HasTournamentConfigForMachine (machineName))
		{
			//ERROR!!!
			return;
		}

		if (PersistedLogicManager.Instance != null &&
		    PersistedLogicManager.Instance.TournamentManger != null &&
		    PersistedLogicManager.Instance.TournamentManger.Ready)
		{
			
			// The local card always shows the name "You" with the user's Facebook id; SetResults
			// and UpdatePlaceDisplay reuse this object.
			localPlayer = new TournamentPlayer {FacebookId = user.TournamentCollection.UserPlayer.FacebookId, Name = "You"};
		    
			if (user.HasTournamentForMachine(machineName))
			{
				//if start time has not passed yet
				if (!user.HasTournamantStarted(machineName))
				{
					// A pending tournament shows the results screen with a countdown; Update keeps
					// updating it and starts the tournament at zero, because ready is false and
					// machineName is now set.
					var seconds = (int)(user.GetTournamentForMachine(machineName).StartTime - DateTime.UtcNow).TotalSeconds;					
					SetResults(-1, 0, seconds);
					ToggleScreen(SCREEN_RESULTS);
					return;
				}

				//if not expired then start
				if (!user.HasTournamantExpired(machineName))
				{
					StartTournament(user.GetTournamentForMachine(machineName));
					UpdatePlaceDisplay();
					return;
				}
			}
			
			// don't call a tournament unless its done with the last one for a machine
			if (!PersistedLogicManager.Instance.TournamentManger.IsTournamentInializing(machineName))
			{
				// use the server if connected
				PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, 0, StartTournament, ShowCannotConnectScreen);
			}
		}

		// Also reached when the manager is not ready, in which case no request is made here.
		ToggleScreen(SCREEN_CONNECTING);
		UpdatePlaceDisplay();
	}

	/// <summary>
	/// Only the three known names change colour and title; any other name keeps the previous theme,
	/// though the title is still committed.
	/// </summary>
	public void SetTournamentTheme(string machineName)
	{

		if (machineName == "Global500")
		{
			BGPane.color = Color.red;
			TitleText.text = "Up to 500 Bet";

		}
		else if (machineName == "Global5000")
		{
			BGPane.color = Color.green;
			TitleText.text = "1,000 - 5,000 Bet";

		}
		else if (machineName == "Global100000")
		{
			Color purpleBlue = new Color(0, .39f, 1, 1);
			BGPane.color = purpleBlue;
			TitleText.text = "Over 5,000 Bet";
		}

		TitleText.Commit();
	}

	public void ShowCannotConnectScreen()
	{
		ToggleScreen(SCREEN_CANNOT_CONNECT);
	}

	/// <summary>
	/// Unlike StartTournament(string), this requests without checking whether a request is already
	/// in progress.
	/// </summary>
	private void RetryTournamentRequest()
	{
		if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.TournamentManger != null)
		{
			PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, 0, StartTournament, ShowCannotConnectScreen);
		}
		ToggleScreen(SCREEN_CONNECTING);
	}

	/// <summary>
	/// Success callback from RequestTournament, also called directly for a cached or newly started
	/// tournament. It records timing, takes the first place after one opponent step, and fills the
	/// ladder cards without animation.
	/// </summary>
	protected void StartTournament(Tournament tournament)
	{
		User user = UserManager.Instance.User;
		int level = tournament.UserLevelAtTournamentStart;
		opponentMinScore = 0;

		PrizePoolValue.text = string.Format("{0:#,###0}", tournament.CurrentRewardPool);
		// The end time is start plus duration, so UpdateTimerBar computes time left from the
		// tournament's own start, not from when this ran.
		TournamentTime = (int)tournament.Duration.TotalSeconds;
		TournamentStartTime = tournament.StartTime;
		TournamentEndTime = TournamentStartTime + tournament.Duration;

		user.StepTournament(machineName);
		// Stored so the first UpdateTimerBar pass can tell whether the place has changed.
		lastPlaceInTournament = user.GetPlaceInTournament(machineName);
		
		PrizeRewardValue = tournament.CurrentRewardPool;

		UpdatePlaceDisplay(UserManager.Instance.User, tournament, false);
		// Passing the full duration makes the elapsed part of the bar zero width.
		UpdateTimer((int)TournamentTime, tournament.Duration);

		SetResults (-1, 0, 0);
		ToggleScreen (SCREEN_LADDER);
		// Set last, so Update only calls UpdateTimerBar once all timing fields are filled.
		ready = true;
		HasDoneLastSecondUpdate = false;
	}

	/// <summary>
	/// rank is zero-based and -1 means no result. The experiment value picks between the
	/// single-result layout (0) and the four-card Version2 layout.
	/// </summary>
	public void SetResults ( int rank, int prize, int next )
	{
		if (UserManager.Instance.GetExperiment("TournamentResultUI") == 0)
		{
		
			if (Version1 != null && Version2 != null)
			{
				Version1.SetActive(true);
				Version2.SetActive(false);
			}
	
			if (rank > -1)
			{
				string newMain = string.Empty;
				// Each band is reachable only while the array is longer than rank. With the eight
				// entries above, rank 6 gives "Very Good!", but rank 12 fails the length check and
				// leaves the text empty.
				if (ResultStrings != null && ResultStrings.Length > rank)
				{
					if (rank < 5)
					{
						newMain = ResultStrings[rank];
					}
					else if (rank < 10)
					{
						newMain = ResultStrings[5];
					}
					else if (rank < 20)
					{
						newMain = ResultStrings[6];
					}
					else if (rank < 50)
					{
						newMain = ResultStrings[7];
					}
				}
				ResultText.text = newMain;
				// Displayed one-based, so rank 0 shows as the first place.
				RankValue.text = (rank + 1).Ordinal();
	
				if (prize > 0)
				{
					PrizeValue.gameObject.SetActive(true);
					PrizeLabel.SetActive(true);
					PrizeValue.text = string.Format("{0:#,###0}", prize);
				}
				else
				{
					PrizeValue.gameObject.SetActive(false);
					PrizeLabel.SetActive(false);
				}
			}
	
			NextValue.text = next.ToString();
		}
		else
		{

			if (ResultPlayerContainer1 == null)
			{
				return;
			}

			if (Version1 != null && Version2 != null)
			{
				Version1.SetActive(false);
				Version2.SetActive(true);
			}

			
			
			if (rank > -1)
			{
				Version2Status.gameObject.SetActive(true);
				Version2NextLabel.gameObject.SetActive(false);
				Version2NextValue.gameObject.SetActive(false);

				User user = UserManager.Instance.User;
				Tournament tournament = user.GetTournamentForMachine(machineName);
				if (tournament != null && tournament.Opponents != null)
				{

					var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
					if (vipConfig == null)
					{
						throw new InvalidOperationException("VIPConfig not defined to show TournamentWindow");
					}
		
					var containers = new List<TournamentPlayerCard>();
					containers.Add(ResultPlayerContainer1);
					containers.Add(ResultPlayerContainer2);
					containers.Add(ResultPlayerContainer3);
					containers.Add(ResultPlayerContainer4);

					// Fills the first three result cards with places 0–2. Opponents does not
					// include the user, so slots below the user's rank read one index back.
					// Example rank 1: slot 0 shows Opponents[0], slot 1 shows you, slot 2 shows
					// Opponents[1].
					for (int i = 0; i < containers.Count - 1; i++)
					{
						double o = user.CalculateTournamentRewardForPlace(machineName, i);

						if (i == rank)
						{
							containers[i].SetInfoResult(localPlayer, rank, user.CalculateVIPTier(), (int) tournament.UserCurrentScore, true, o);
						
						}
						else
						{
							int oi = i > rank ? i - 1 : i;
							var tier = Util.CalculateVIPTierByPoints(tournament.Opponents[oi].VIPPoints);
							containers[i].SetInfoResult(tournament.Opponents[oi].Player, i, tier, (int)tournament.Opponents[oi].CurrentScore, false, o);
						}
					}

					// The fourth card shows the user at their real place when they finished
					// outside the top three; otherwise it shows the fourth finisher, which is
					// Opponents[2] because the user is among the top three.
					if (rank >= 3)
					{
						double p = user.CalculateTournamentRewardForPlace(machineName, rank);
						ResultPlayerContainer4.SetInfoResult(localPlayer, rank, user.CalculateVIPTier(), (int) tournament.UserCurrentScore, true, p);
					}
					else
					{
						int index = containers.Count - 1;
						double o = user.CalculateTournamentRewardForPlace(machineName, index);
						var tier = Util.CalculateVIPTierByPoints(tournament.Opponents[index - 1].VIPPoints);
						ResultPlayerContainer4.SetInfoResult(tournament.Opponents[index - 1].Player, index, tier, (int)tournament.Opponents[index - 1].CurrentScore, false, o);
					}

				}
			}
		}
	}

	/// <summary>
	/// Setting it also redraws the pool text, shrinking the font from 45 to 35 above 999,999 so
	/// large pools fit.
	/// </summary>
	public double PrizeRewardValue
	{
		get
		{
			return prizeRewardValue;
		}
		
		set
		{
			prizeRewardValue = value;
			
			if (prizeRewardValue > 999999)
			{
				PrizePoolValue.scale = new Vector3(35f, 35f, 35f);
			}
			else
			{
				PrizePoolValue.scale = new Vector3(45f, 45f, 45f);
			}
			
			PrizePoolValue.text = Util.CreditFormat(prizeRewardValue, false, false, Util.DecimalFormat.NoDecimals);
			PrizePoolValue.Commit ();
		}
	}

	/// <summary>
	/// Called each frame while ready. On expiry it settles the tournament once and clears ready.
	/// Before that it refreshes the pool every second and the ladder every five seconds, with one
	/// forced refresh in the final second.
	/// </summary>
	public void UpdateTimerBar ()
	{

		var now = DateTime.UtcNow;
		TimeSpan tournamentTimeLeft = TournamentEndTime - now;
		double secondsTotal = tournamentTimeLeft.TotalSeconds;

		var expired = UpdateTimer(secondsTotal, tournamentTimeLeft);

		if (UserManager.Instance == null || UserManager.Instance.User == null) { return; }
		var t = UserManager.Instance.User.GetTournamentForMachine(machineName);
		if (t == null || PersistedLogicManager.Instance == null || PersistedLogicManager.Instance.TournamentManger == null)
		{
			return;
		}

		if(expired)
		{
			PrizeRewardValue = t.CurrentRewardPool;
			// With at least one spin, the reward is granted. A top-three finish also queues the
			// results dialog. The results screen then shows a 30-second wait for the next
			// tournament.
			if (t.HasWonOneSpin)
			{
				int rank = UserManager.Instance.User.GetPlaceInTournament(machineName);
				double awardedCreds = UserManager.Instance.User.GrantTournamentReward(machineName);
				if (rank < 3)
				{
					UILogic uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
					if ( uiLogic == null )
					{
						// Returning here skips the results screen, CompleteTournament and clearing
						// ready, so the expiry branch runs again next frame.
						return;
					}
					TournamentResultsDialog resultsDialog = uiLogic.DialogManager.CreateDialog<TournamentResultsDialog>("TournamentResults");
					if ( resultsDialog == null )
					{
						return;
					}
					
					resultsDialog.Init(rank, awardedCreds);
					
					uiLogic.DialogManager.Queue(resultsDialog, false);
				}

				ToggleScreen(SCREEN_RESULTS);
				SetResults(rank, (int)awardedCreds, 30);
				
				//here instead of update so it wont be called to often, only when user disconnects, and the tournament really was a one spinner
				PersistedLogicManager.Instance.TournamentManger.CompleteTournament(machineName, 30, null);
			}
			else
			{
				// Without a spin, nothing is awarded: a new tournament is requested with the 30
				// argument and the cached one is dropped.
				PersistedLogicManager.Instance.TournamentManger.RequestTournament(machineName, 30, null, ShowCannotConnectScreen);
				UserManager.Instance.User.ClearTournamentForMachine(machineName);
				ToggleScreen(SCREEN_CONNECTING);
			}

			ready = false;

		}
		else
		{
			//  don't waste so many updates on things that might not change
			if (PlayerContainer1.Animating || PlayerContainer2.Animating || PlayerContainer3.Animating) return;

			int rank = UserManager.Instance.User.GetPlaceInTournament(machineName);

			// The last-update times start at DateTime.MinValue, so the first pass after start
			// refreshes both immediately.
			TimeSpan ladderUpdateTimer = now - LastLadderUpdateTime;
			TimeSpan poolUpdateTimer = now - LastPoolUpdateTime;

			bool doLastSecond = false;
			if (secondsTotal < 1.0 && !HasDoneLastSecondUpdate)
			{
				doLastSecond = true;
				HasDoneLastSecondUpdate = true;
			}

			if (poolUpdateTimer.TotalSeconds > 1.0 || doLastSecond)
			{
				PrizeRewardValue = t.CurrentRewardPool;

				// Stepping the opponents only while the user's place is unchanged keeps the ladder
				// moving without overriding a place change just seen.
				if (rank == lastPlaceInTournament)
				{
					//update the opponents, so they appear to be on the move
					UserManager.Instance.User.StepTournament(machineName);
				}

				LastPoolUpdateTime = now;
			}

			if (ladderUpdateTimer.TotalSeconds > 5.0 || doLastSecond)
			{
				// A final-second pass resets the ladder timestamp but redraws the ladder only if
				// five seconds have also passed.
				if (ladderUpdateTimer.TotalSeconds > 5.0)
				{
					UpdatePlaceDisplay();	
				}

				LastLadderUpdateTime = now;
			}
			
			lastPlaceInTournament = rank;
		}
	}

	/// <summary>
	/// Animated refresh of the ladder cards; skipped while the manager is missing or not ready, or
	/// no tournament is cached for machineName.
	/// </summary>
	public void UpdatePlaceDisplay()
	{
		if (PersistedLogicManager.Instance != null && 
		    PersistedLogicManager.Instance.TournamentManger != null && 
		    PersistedLogicManager.Instance.TournamentManger.Ready &&
		    UserManager.Instance.User.GetTournamentForMachine(machineName) != null)
		{
			UpdatePlaceDisplay(UserManager.Instance.User, UserManager.Instance.User.GetTournamentForMachine(machineName), true);	
		}
	}

	/// <summary>
	/// Returns whether time is up. Without the timer widgets it only compares the seconds left with
	/// zero.
	/// </summary>
	private bool UpdateTimer(double totalSeconds, TimeSpan tournamentTimeLeft)
	{
		if (TimerBlackBar == null || TimerValue == null  || ProgressBar == null)
		{
			return totalSeconds <= 0;
		}

		// Width is the elapsed fraction of 160 units, never below 0. Example: 600 s duration with
		// 150 s left gives (600 − 150) / 600 × 160 = 120.
		TimerBlackBar.dimensions = new Vector2((float)Math.Max(((TournamentTime - totalSeconds) / TournamentTime) * 160, 0), 45);
		
		bool expired = false;
		if (totalSeconds <= 0)
		{
			TimerValue.text = "Time's Up!";
			TimerValue.color = new Color(255, 150, 0, 255);
			ProgressBar.SetSprite("Timer-Red");
			expired = true;
		}
		// For a 600 s tournament: above 150 s left shows green MM:SS, 150 down to just above 10 s
		// shows yellow, 10 down to 1 s shows red seconds only, and under 1 s shows the time-up
		// text. The minutes shown are TimeSpan.Minutes, which stays in 0–59.
		if (totalSeconds > TournamentTime / 4)
		{
			TimerValue.text = String.Format("{0:00}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
			TimerValue.color = new Color(0.2f, 0.59f, 1, 1);
			ProgressBar.SetSprite("Timer-Green");
		}
		else if (totalSeconds > 10)
		{
			TimerValue.text = String.Format("{0}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
			TimerValue.color = new Color(255, 255, 0, 255);
			ProgressBar.SetSprite("Timer-Yellow");
		}
		else if (totalSeconds >= 1)
		{
			TimerValue.text = String.Format("{0}", tournamentTimeLeft.Seconds);
			TimerValue.color = new Color(255, 0, 0, 255);
			ProgressBar.SetSprite("Timer-Red");
		}
		else
		{
			TimerValue.text = "Time's Up!";
			TimerValue.color = new Color(255, 150, 0, 255);
			ProgressBar.SetSprite("Timer-Red");
			expired = true;
		}

		return expired;
	}

	/// <summary>
	/// update true animates existing cards with staggered delays; false sets them directly. The
	/// local player is always on player1, with opponent1 on player2 and opponent2 on player3; the
	/// branches only choose which physical card and position each uses.
	/// </summary>
	protected void UpdatePlaceDisplay(User user, Tournament tournament, bool update)
	{
		if (PlayerContainer1 == null)
		{
			return;
		}

		int rank = user.GetPlaceInTournament(machineName);
		bool oneSpin = tournament.HasWonOneSpin;
		int opp1, opp2, opp1VIP, opp2VIP;

		// At least 3 even when fewer opponents qualify; with fewer than 3 opponents in total the
		// method returns just below.
		int numVisibleParticipants = Math.Max(tournament.Opponents.Count(entrant => entrant.CurrentScore >= opponentMinScore), 3);
		if (tournament.Opponents.Count < 3)
		{
			return;
		}

		TournamentPlayerCard player1, player2, player3;
		float player1Pos = 0, player2Pos = 0, player3Pos = 0;
		TournamentEntrant opponent1, opponent2;

		// if you're really high up in the tournament you get special treatment
		if (oneSpin && rank > -1 && rank < numVisibleParticipants)
		{
			// A leader is shown above the next two opponents. Otherwise the user sits between the
			// opponent just above and just below. Since Opponents excludes the user, those are
			// Opponents[rank-1] and Opponents[rank], labelled rank-1 and rank+1.
			if (rank == 0)
			{
				opp1 = 1;
				opp2 = 2;

				opponent1 = tournament.Opponents[0];
				opponent2 = tournament.Opponents[1];

				player2 = PlayerContainer2;
				player1 = PlayerContainer1;
				player1Pos = 1;
				player2Pos = 2;
			}
			else
			{
				opp1 = rank - 1;
				opp2 = rank + 1;

				opponent1 = tournament.Opponents[rank - 1];
				opponent2 = tournament.Opponents[rank];

				player2 = PlayerContainer1;
				player1 = PlayerContainer2;
				player2Pos = 1;
				player1Pos = 2;
			}

			player3 = PlayerContainer3;
			player3Pos = 3;
		}
		else
		{
			// Outside the top, the last two visible opponents fill the upper cards and the user is
			// on the bottom card. Example with 3 visible: Opponents[1] and Opponents[2] labelled 1
			// and 2.
			opp1 = numVisibleParticipants - 2;
			opp2 = numVisibleParticipants - 1;

			opponent1 = tournament.Opponents[opp1];
			opponent2 = tournament.Opponents[opp2];

			player2 = PlayerContainer1;
			player1 = PlayerContainer3;
			player3 = PlayerContainer2;
			player2Pos = 1;
			player3Pos = 2;
			player1Pos = 3;
		}

		
		// setup for swapping direction after initial placement
		int playerRank = Math.Min(rank, numVisibleParticipants);
		// Positions 1–3 become animation delays of 0, 0.125 and 0.25 s. Mirroring to 4 − pos
		// reverses the stagger on the first call and whenever the clamped rank did not improve; a
		// better (smaller) rank keeps the original order.
		if (OldRank <= playerRank || OldRank == -1)
		{
			player2Pos = 4 - player2Pos;
			player3Pos = 4 - player3Pos;
			player1Pos = 4 - player1Pos;
		}
		OldRank = playerRank;


		var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (vipConfig == null)
		{
			throw new InvalidOperationException("VIPConfig not defined to show TournamentWindow");
		}
		// calculate neccessary opponent info
		opp1VIP = vipConfig.Tiers.Length - 1;
		// Starts at the top tier and scans upward; the first tier whose requirement exceeds the
		// points ends the scan at the tier before it. Example: requirements 0, 100, 500 and 250
		// points give tier 1.
		for (int i = 1; i < vipConfig.Tiers.Length; i++)
		{
			if (opponent1.VIPPoints < vipConfig.Tiers[i].PointRequirement)
			{
				opp1VIP = i - 1;
				break;
			}
		}
		opp2VIP = vipConfig.Tiers.Length - 1;
		for (int i = 1; i < vipConfig.Tiers.Length; i++)
		{
			if (opponent2.VIPPoints < vipConfig.Tiers[i].PointRequirement)
			{
				opp2VIP = i - 1;
				break;
			}
		}

		if (update)
		{
			// The animated path labels the user with the clamped rank, while SetInfo below gets
			// the raw rank.
			player1.UpdateInfo(localPlayer, playerRank, user.CalculateVIPTier(), (int) tournament.UserCurrentScore, true, oneSpin, (player1Pos - 1) * .125f);
			player2.UpdateInfo(opponent1.Player, opp1, opp1VIP, (int) opponent1.CurrentScore, false, true, (player2Pos - 1) * .125f);
			player3.UpdateInfo(opponent2.Player, opp2, opp2VIP, (int) opponent2.CurrentScore, false, true, (player3Pos - 1) * .125f);
		}
		else
		{
			player1.SetInfo(localPlayer, rank, user.CalculateVIPTier(), (int) tournament.UserCurrentScore, true, oneSpin);
			player2.SetInfo(opponent1.Player, opp1, opp1VIP, (int) opponent1.CurrentScore, false, true);
			player3.SetInfo(opponent2.Player, opp2, opp2VIP, (int) opponent2.CurrentScore, false, true);
		}

		// update the player pick window
		PlayerPick.UpdateInfo(localPlayer, rank, oneSpin);
	}

	/// <summary>
	/// Reflects the requested state, which changes before any slide animation ends.
	/// </summary>
	public bool IsOpen()
	{
		return Open;
	}
}
