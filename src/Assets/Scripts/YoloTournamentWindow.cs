/*
 * Drives a real-time tournament side panel. It picks a tournament matching the user's bet and
 * listens to the tournament manager's disconnect, start, update and end events. From these it
 * redraws a three-card ladder, a countdown timer, the prize pool and a result view. Start wires
 * the buttons and events and restores the panel's open or closed state from a user flag that
 * OpenWindow and CloseWindow keep in step. Update refreshes the display about once a second while
 * a tournament is current, and OnEnded also credits and logs winnings.
 */
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using RTTournaments;
using UnityEngine;

public class YoloTournamentWindow : MonoBehaviour
{
    /// <summary>
    /// Screen names accepted by ToggleScreen; any other string hides every screen.
    /// </summary>
    public const string SCREEN_LADDER = "ladder";
    public const string SCREEN_RESULTS = "results";
    public const string SCREEN_CONNECTING = "connecting";
    public const string SCREEN_CANNOT_CONNECT = "cannot connect";

    /// <summary>
    /// Result captions indexed by SetResults: ranks 0 to 4 use their own entry, 5 to 9 use index 5,
    /// and 10 to 49 use the last entry.
    /// </summary>
    public static string[] ResultStrings = new string[] { "Incredible!", "Superb!", "Great!", "Amazing!", "Excellent!", "Very Good!", "Good!" };

    public GameObject LadderScreen;
    public YoloTournamentPlayerCard PlayerContainer1;
    public tk2dUIItem PlayerContainer1Button;
    public YoloTournamentPlayerCard PlayerContainer2;
    public tk2dUIItem PlayerContainer2Button;
    public YoloTournamentPlayerCard PlayerContainer3;
    public tk2dUIItem PlayerContainer3Button;
    public tk2dTextMesh TimerValue;
    public tk2dTextMesh TimerNextValue;
    public tk2dSlicedSprite TimerBlackBar;
    public tk2dSlicedSprite ProgressBar;
    public tk2dTextMesh PrizePoolValue;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh PlayerAmount;
    public GameObject WaitingSubscreen;
    public tk2dTextMesh WaitingSubcreenTime;
    public GameObject SpinToRankSubscreen;
    public tk2dTextMesh MinBetText;
    public tk2dTextMesh MinBetAmount;
    public GameObject ResultScreen;
    public tk2dTextMesh ResultText;
    public tk2dTextMesh RankValue;
    public GameObject PrizeLabel;
    public tk2dTextMesh PrizeValue;
    public tk2dTextMesh NextValue;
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
    public tk2dSlicedSprite BGPane;
    public tk2dTextMesh TitleText;
    public YoloTournamentWinners WinnersPanel;
    public TournamentDetailsCard DetailsCard;
    public tk2dSpriteCollectionData FakeCardCollectionData;

    /// <summary>
    /// OpenWindow and CloseWindow tween the panel and the vertical bar between these pairs; the bar
    /// sits at its open spot while the panel is closed and tucks away while it is open.
    /// </summary>
    private Vector3 OpenPosition = new Vector3(347.7f, 0f, 0f);
    private Vector3 ClosePosition = new Vector3(237.4f, 0f, 0f);
    /// <summary>
    /// Slide targets for the more-info window and the details card, used by ToggleWindowScreen,
    /// OpenDetailsScreen and CloseDetailsScreen.
    /// </summary>
    private Vector3 WindowScreenOpenPosition = new Vector3(-222f, -129f, -30f);
    private Vector3 WindowScreenClosePosition = new Vector3(-811.2f, -129f, -30f);
    private Vector3 DetailsScreenOpenPosition = new Vector3(-270f, 57f, -30f);
    private Vector3 DetailsScreenClosePosition = new Vector3(-479f, 57f, -30f);
    private Vector3 VBarOpenPosition = new Vector3(-45.90784f, -14.09543f, 0f);
    private Vector3 VBarClosePosition = new Vector3(-300f, -14.09543f, 0f);

    /// <summary>
    /// Full tournament length in seconds, copied in SetCurrentTournament; UpdateTimer divides by it
    /// to size the elapsed bar and choose the colour band.
    /// </summary>
    private double TournamentTime;
    private DateTime TournamentStartTime;
    private DateTime TournamentEndTime;
    private bool Open;

    private string machineName;
    private int lastPlaceInTournament;
    private bool ready;
    private DateTime completedTime;

    /// <summary>
    /// Tournament the panel shows; null until OnNewTournaments picks one and again after a
    /// disconnect, which stops the per-second refresh in Update.
    /// </summary>
    private RTTournaments.Tournament CurrentTournament { get; set; }
    private TournamentPlayer localPlayer;

    /// <summary>
    /// Spinner step counter; starting at -1 makes the first step land on 0 degrees.
    /// </summary>
    private int LoadingIconTurnCount = -1;
    private float LoadingIconTurnDeltaTime;

    private bool HasDoneLastSecondUpdate = false;
    private DateTime LastLadderUpdateTime;
    private Tweener PrizeTween;
    private double opponentMinScore;
    /// <summary>
    /// Time of the last display refresh, set both by TryUpdateInterval and by server updates in
    /// OnUpdated.
    /// </summary>
    private DateTime LastUpdate;

    private int secondsSinceServerUpdate;

    /// <summary>
    /// The three ladder cards in top-to-bottom slot order, built in Start; UpdatePlaceDisplay
    /// indexes it by slot.
    /// </summary>
    private YoloTournamentPlayerCard[] PlayerCards;

    private int OldRank = -1;

    private double prizeRewardValue;
    /// <summary>
    /// Setting the prize pool also writes it without decimals into PrizePoolValue; Commit applies
    /// the new text to the mesh.
    /// </summary>
    public double PrizeRewardValue
    {
        get { return prizeRewardValue; }
        set
        {
            prizeRewardValue = value;
            PrizePoolValue.text = Util.CreditFormat(prizeRewardValue, false, false, Util.DecimalFormat.NoDecimals);
            PrizePoolValue.Commit();
        }
    }

    // MonoBehaviour methods
    private void Start()
    {
        // Must be built before OnNewTournaments below, since that path reaches UpdatePlaceDisplay,
        // which loops over PlayerCards.
        PlayerCards = new YoloTournamentPlayerCard[] { PlayerContainer1, PlayerContainer2, PlayerContainer3 };

        // When a fake-player sprite collection is supplied, every ladder and winners card keeps
        // its current profile collection as the default and gets the fake one as a fallback.
        if (FakeCardCollectionData != null)
        {
            foreach(var card in PlayerCards)
            {
                card.DefaultIconCollection = card.ProfilePic.Collection;
                card.FallbackFakePlayerIconCollection = FakeCardCollectionData;
            }

            if (WinnersPanel != null)
            {
                if (WinnersPanel.PlayerCard != null)
                {
                    WinnersPanel.PlayerCard.DefaultIconCollection = WinnersPanel.PlayerCard.ProfilePic.Collection;
                    WinnersPanel.PlayerCard.FallbackFakePlayerIconCollection = FakeCardCollectionData;
                }

                foreach (var card in WinnersPanel.Cards)
                {
                    if (card != null)
                    {
                        card.DefaultIconCollection = card.ProfilePic.Collection;
                        card.FallbackFakePlayerIconCollection = FakeCardCollectionData;
                    }
                }
            }
        }

        OpenTab.OnClick += ToggleWindow;
        // The close button on the ladder toggles the more-info window, not the side panel; the tab
        // toggles the panel itself.
        CloseButton.OnClick += ToggleWindowScreen;
        TryAgainButton.OnClick += RetryTournamentRequest;

        // The open state is persisted as the HideTournamentLeaderboard flag, which OpenWindow
        // unsets and CloseWindow sets, so this branch re-applies the same flag value while
        // restoring the panel.
        User user = UserManager.Instance.User;
        bool hideTournaments = user.HasFlag("HideTournamentLeaderboard");
        if (hideTournaments)
        {
            CloseWindow(true);
        }
        else
        {
            OpenWindow(true);
        }

        // Handlers are removed again in OnDestroy. If the manager is already connected its
        // tournaments are read at once; otherwise the connecting spinner shows until
        // OnNewTournaments fires.
        RTTournamentManager mgr = RTTournamentManager.Instance;
        if (mgr != null)
        {
            mgr.OnDisconnected += OnDisconnected;
            mgr.OnTournamentEnded += OnEnded;
            mgr.OnTournamentUpdated += OnUpdated;
            mgr.OnTournamentStarted += OnStarted;
            mgr.OnNewTournaments += OnNewTournaments;

            if (mgr.IsConnected)
            {
                OnNewTournaments();
            }
            else
            {
                ToggleScreen(SCREEN_CONNECTING);
            }
        }
    }

    /// <summary>
    /// Picks a tournament only while none is current, so later list refreshes leave the shown one
    /// alone. The tournament for the user's bet, truncated to int, is preferred; otherwise the
    /// first listed one is used, and with an empty list nothing is chosen and the ladder screen
    /// stays empty.
    /// </summary>
    private void OnNewTournaments()
    {
        if (CurrentTournament == null)
        {
            ToggleScreen(SCREEN_LADDER);

            User player = UserManager.Instance.User;
            int playerBet = (int)player.BetAmount;
            RTTournamentManager mgr = RTTournamentManager.Instance;
            RTTournaments.Tournament bettedTournament = mgr.GetTournamentForBet(playerBet);
            if (bettedTournament == null)
            {
                RTTournaments.Tournament[] tournaments = mgr.GetAllTournaments();
                if (tournaments != null && tournaments.Length > 0)
                {
                    bettedTournament = tournaments[0];
                }
            }

            if (bettedTournament != null)
            {
                // Position is requested from the server, then the tournament is shown from the
                // data already held.
                mgr.RequestPosition(bettedTournament.Info.Id);
                SetCurrentTournament(bettedTournament);
            }
        }
    }

    private void OnStarted(RTTournaments.Tournament tournament)
    {
        // Events for other tournaments are ignored; the start of the current one switches back to
        // the ladder.
        if (CurrentTournament == tournament)
        {
            UpdatePlaceDisplay(UserManager.Instance.User, tournament);
            ToggleScreen(SCREEN_LADDER);
        }
    }

    private void OnUpdated(RTTournaments.Tournament tournament)
    {
        if (tournament == CurrentTournament)
        {
            // Resetting LastUpdate pushes the next timed refresh in TryUpdateInterval a second
            // out, since this handler already redraws.
            secondsSinceServerUpdate = 0;
            LastUpdate = DateTime.UtcNow;
            UpdatePlaceDisplay(UserManager.Instance.User, tournament);
        }
    }

    /// <summary>
    /// position is zero-based, as the logged playerRank of position + 1 shows. The display part
    /// runs only for the current tournament, but the credit grant below runs for any tournament
    /// with a positive win.
    /// </summary>
    private void OnEnded(RTTournaments.Tournament tournament, int position, long winAmount)
    {
        User user = UserManager.Instance.User;

        if (tournament == CurrentTournament)
        {
            UpdatePlaceDisplay(user, tournament);
            // The grace period seconds go to SetResults as its next value.
            SetResults(position, winAmount, tournament.Info.GracePeriodSeconds);

            if (WinnersPanel != null)
            {
                WinnersPanel.ShowWinners(tournament.Leaders, position, tournament.PlayerScore, winAmount);
            }
        }

        if (winAmount > 0)
        {
            // Fail-safe for BUG:645 - Log any victory payouts bigger> than 100,000,000 credits
            if (winAmount > 100000000)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("winAmount", winAmount);
                StatsManager.Instance.LogEvent("Tournament_rt_grant_ignored", dict);
                return;
            }
            
            // Credits are added locally and tracked as inflow, then the win is logged and the slot
            // machine's credit readout, if one exists, is redrawn with the new total.
            user.Credits += winAmount;
            UserManager.Instance.TrackInflow("rtTournament", winAmount);

            Dictionary<string, object> logDict = new Dictionary<string, object>();
            logDict.Add("tournamentId", tournament.Info.Id);
            logDict.Add("totalPrizePool", tournament.PrizeTotal);
            logDict.Add("playerScore", tournament.PlayerScore);
            logDict.Add("playerRank", position + 1);
            logDict.Add("playerWinnings", winAmount);
            logDict.Add("tournamentDuration", tournament.Info.DurationSeconds);

            // The machine key is added only when a machine was spun this session.
            if (!string.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession))
            {
                logDict.Add("machine", UserManager.Instance.LastMachineSpunInSession);
            }

            StatsManager.Instance.LogEvent("Tournament_rt_won", logDict);

            UILogic logic = (UILogic)FindObjectOfType(typeof(UILogic));
            if (logic != null && logic.CurrentSlotMachineUI != null)
            {
                logic.CurrentSlotMachineUI.UpdateCredits(user.Credits, false, false);
            }
        }
    }

    private void OnDisconnected()
    {
        // Clearing the current tournament lets the next OnNewTournaments choose one again and
        // stops the refresh in Update.
        ToggleScreen(SCREEN_CONNECTING);
        SetCurrentTournament(null);
    }

    private void Update()
    {
        if (CurrentTournament != null)
        {
            TryUpdateInterval();
        }

        // Spinner: every 0.3 seconds the icon turns a further -30 degrees, and 12 steps make a
        // full turn, so the count wraps from 12 to 0. Time beyond 0.3 is dropped on reset, not
        // carried over.
        if (ConnectingScreen.activeSelf)
        {
            LoadingIconTurnDeltaTime += Time.deltaTime;
            if (LoadingIconTurnDeltaTime >= 0.3)
            {
                LoadingIconTurnDeltaTime = 0f;
                LoadingIconTurnCount++;
                if (LoadingIconTurnCount >= 12)
                {
                    LoadingIconTurnCount = 0;
                }
                LoadingIcon.transform.localRotation = Quaternion.Euler(0, 0, -30 * LoadingIconTurnCount);
            }
        }
    }

    /// <summary>
    /// Removes the handlers added in Start so the manager no longer calls into this destroyed
    /// window.
    /// </summary>
    private void OnDestroy()
    {
        RTTournamentManager mgr = RTTournamentManager.Instance;
        if (mgr != null)
        {
            mgr.OnDisconnected -= OnDisconnected;
            mgr.OnTournamentEnded -= OnEnded;
            mgr.OnTournamentUpdated -= OnUpdated;
            mgr.OnTournamentStarted -= OnStarted;
            mgr.OnNewTournaments -= OnNewTournaments;
        }
    }

    // Client API
    public void ToggleScreen (string screen)
    {
        LadderScreen.SetActive(false);
        ResultScreen.SetActive(false);
        ConnectingScreen.SetActive(false);
        CannotConnectScreen.SetActive(false);

        if (WinnersPanel != null)
        {
            WinnersPanel.gameObject.SetActive(false);
        }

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
            CloseWindow(true);
        }
        else
        {
            OpenWindow(true);
        }
    }

    /// <summary>
    /// Sets Open, slides the panel over 0.5 s and moves the vertical bar away in 0.2 s, or snaps
    /// both when animate is false. It clears the hide flag so Start reopens the panel next time,
    /// and shifts the slot machine to its tournament layout.
    /// </summary>
    public void OpenWindow(bool animate = true)
    {
        Open = true;
        if (animate)
        {
            HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", OpenPosition));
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

        User user = UserManager.Instance.User;
        user.UnsetFlag("HideTournamentLeaderboard");

        GameLogic logic = (GameLogic)FindObjectOfType(typeof(GameLogic));
        if (logic != null) logic.ShiftSlotMachine("tournament", animate);
    }

    /// <summary>
    /// Mirror of OpenWindow, except the tab icons and vertical bar wait until the 0.5 s slide
    /// completes; the hide flag is set so Start keeps the panel closed next time.
    /// </summary>
    public void CloseWindow(bool animate = true)
    {
        Open = false;
        if (animate)
        {
            HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", ClosePosition).OnComplete(delegate {
                OpenTabOpenIcon.SetActive(true);
                OpenTabCloseIcon.SetActive(false);
                HOTween.To(VerticalBar.transform, 0.5f, new TweenParms().Prop("localPosition", VBarOpenPosition));
            }));
        }
        else
        {
            OpenTabOpenIcon.SetActive(true);
            OpenTabCloseIcon.SetActive(false);
            transform.localPosition = ClosePosition;
            VerticalBar.transform.localPosition = VBarOpenPosition;
        }

        User user = UserManager.Instance.User;
        user.SetFlag("HideTournamentLeaderboard");

        GameLogic logic = (GameLogic)FindObjectOfType(typeof(GameLogic));
        if (logic != null) logic.ShiftSlotMachine("default", animate);
    }

    /// <summary>
    /// Uses WindowScreen.Open as the state. Opening turns on dialog modal mode and hooks the modal
    /// background so a click there toggles the window closed; closing removes that hook, so each
    /// open adds one handler and each close removes it.
    /// </summary>
    public void ToggleWindowScreen()
    {
        UILogic logic = (UILogic)FindObjectOfType(typeof(UILogic));
        if (WindowScreen.Open)
        {
            logic.Modal = ModalMode.Off;
            HOTween.To(WindowScreen.transform, 0.2f, new TweenParms().Prop("localPosition", WindowScreenClosePosition));
            WindowScreen.Open = false;
            logic.ModalBG.GetComponent<tk2dUIItem>().OnClick -= ToggleWindowScreen;
        }
        else
        {
            logic.Modal = ModalMode.Dialog;
            HOTween.To(WindowScreen.transform, 0.2f, new TweenParms().Prop("localPosition", WindowScreenOpenPosition));
            WindowScreen.Open = true;
            logic.ModalBG.GetComponent<tk2dUIItem>().OnClick += ToggleWindowScreen;
        }
    }

    /// <summary>
    /// Fills the details card and slides it in under dialog modal mode; a click on the modal
    /// background calls CloseDetailsScreen, which removes that hook. The card shares
    /// WindowScreen.Open as its open flag.
    /// </summary>
    public void OpenDetailsScreen(TournamentPlayer player, int rank, int points)
    {
        UILogic logic = (UILogic)FindObjectOfType(typeof(UILogic));
        DetailsCard.SetInfo(player, rank, points);
        logic.Modal = ModalMode.Dialog;
        HOTween.To(DetailsCard.transform, 0.2f, new TweenParms().Prop("localPosition", DetailsScreenOpenPosition));
        WindowScreen.Open = true;
        logic.ModalBG.GetComponent<tk2dUIItem>().OnClick += CloseDetailsScreen;
    }

    public void CloseDetailsScreen()
    {
        UILogic logic = (UILogic)FindObjectOfType(typeof(UILogic));
        logic.Modal = ModalMode.Off;
        HOTween.To(DetailsCard.transform, 0.2f, new TweenParms().Prop("localPosition", DetailsScreenClosePosition));
        WindowScreen.Open = false;
        logic.ModalBG.GetComponent<tk2dUIItem>().OnClick -= CloseDetailsScreen;
    }

    /// <summary>
    /// Stores the tournament; null only clears it and leaves the display as it was. Otherwise the
    /// length is cached for UpdateTimer and the display is redrawn.
    /// </summary>
    private void SetCurrentTournament(RTTournaments.Tournament tournament)
    {
        CurrentTournament = tournament;
        if (tournament == null) return;
        TournamentTime = tournament.Info.DurationSeconds;

        UpdatePlaceDisplay(UserManager.Instance.User, tournament);
        if (TitleText != null)
        {
            // Bet range title with the max bet grouped: MinBet 100 and MaxBet 25000 give
            // 100-25,000 under a culture that groups with commas.
            TitleText.text = string.Format("{0}-{1:#,###0}", tournament.Info.MinBet, tournament.Info.MaxBet);
        }
    }

    public void ShowCannotConnectScreen ()
    {
        ToggleScreen(SCREEN_CANNOT_CONNECT);
    }

    private void RetryTournamentRequest()
    {
    }

    /// <summary>
    /// rank is zero-based; -1 leaves caption, rank and prize untouched while next is still written.
    /// Example: rank 7 shows index 5's caption and Ordinal of 8, and ranks 50 and up get an empty
    /// caption. A prize of 0 or less hides the prize label and value; 1500 shows as 1,500.
    /// </summary>
    public void SetResults(int rank, long prize, int next)
    {
        if (rank > -1)
        {
            string result = string.Empty;
            if (rank < 5)
            {
                result = ResultStrings[rank];
            }
            else if (rank < 10)
            {
                result = ResultStrings[5];
            }
            else if (rank < 20)
            {
                result = ResultStrings[6];
            }
            else if (rank < 50)
            {
                result = ResultStrings[ResultStrings.Length - 1];
            }
            ResultText.text = result;
            RankValue.text = Extensions.Ordinal(rank + 1);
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

    private static Dictionary<string, int> abn;

    /// <summary>
    /// Throttles redraws to one per second of wall-clock time, measured in UTC against LastUpdate.
    /// </summary>
    private void TryUpdateInterval()
    {
        DateTime now = DateTime.UtcNow;
        if (now - LastUpdate >= TimeSpan.FromSeconds(1))
        {
            LastUpdate = now;
            UpdatePlaceDisplay(UserManager.Instance.User, CurrentTournament);
        }
    }

    /// <summary>
    /// Returns true once no time is left; if any timer part is missing it only returns that. The
    /// black bar widens with elapsed time up to 160 units: a 600 s tournament with 150 s left gives
    /// 450 / 600 × 160 = 120.
    /// </summary>
    private bool UpdateTimer(double totalSeconds, TimeSpan tournamentTimeLeft)
    {
        if (TimerBlackBar == null || TimerValue == null || ProgressBar == null)
        {
            return totalSeconds <= 0f;
        }
        TimerBlackBar.dimensions = new Vector2((float)Math.Max((TournamentTime - totalSeconds) / TournamentTime * 160.0, 0.0), 45f);
        bool result = false;
        if (totalSeconds <= 0f)
        {
            TimerValue.text = "Time's Up!";
            TimerValue.color = new Color(255f, 150f, 0f, 255f);
            ProgressBar.SetSprite("Timer-Red");
            result = true;
        }
        // Bands: above a quarter of the length shows mm:ss in green, above 10 s m:ss in yellow, 1
        // to 10 s bare seconds in red, and under 1 s the time's-up text. With 600 s total, green
        // lasts until 150 s remain. Zero or less also reaches the final else, so it ends with the
        // same text.
        if (totalSeconds > TournamentTime / 4.0)
        {
            TimerValue.text = string.Format("{0:00}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
            TimerValue.color = new Color(255f, 255f, 255f, 255f);
            ProgressBar.SetSprite("Timer-Green");
        }
        else if (totalSeconds > 10.0)
        {
            TimerValue.text = string.Format("{0}:{1:00}", tournamentTimeLeft.Minutes, tournamentTimeLeft.Seconds);
            TimerValue.color = new Color(255f, 255f, 0f, 255f);
            ProgressBar.SetSprite("Timer-Yellow");
        }
        else if (totalSeconds >= 1.0)
        {
            TimerValue.text = string.Format("{0}", tournamentTimeLeft.Seconds);
            TimerValue.color = new Color(255f, 0f, 0f, 255f);
            ProgressBar.SetSprite("Timer-Red");
        }
        else
        {
            TimerValue.text = "Time's Up!";
            TimerValue.color = new Color(255f, 150f, 0f, 255f);
            ProgressBar.SetSprite("Timer-Red");
            result = true;
        }
        // The second timer readout copies the first one's text and colour.
        TimerNextValue.text = TimerValue.text;
        TimerNextValue.color = TimerValue.color;
        return result;
    }

    /// <summary>
    /// Redraws prize, timer, player count and subscreens from the tournament. The waiting subscreen
    /// shows while the tournament is not active; the spin-to-rank subscreen shows when it is active
    /// but the player has no position. In either case the ladder cards are hidden.
    /// </summary>
    protected void UpdatePlaceDisplay(User user, RTTournaments.Tournament tournament)
    {
        if (tournament == null)
        {
            return;
        }
        PrizeRewardValue = tournament.PrizeTotal;
        UpdateTimer(tournament.SecondsRemaining, TimeSpan.FromSeconds(tournament.SecondsRemaining));
        if (NextValue != null)
        {
            NextValue.text = tournament.SecondsRemaining.ToString();
        }
        if (PlayerAmount != null)
        {
            PlayerAmount.text = tournament.PlayerCount.ToString();
        }

        bool pendingStart = !tournament.Active;
        if (WaitingSubscreen != null)
        {
            WaitingSubscreen.SetActive(pendingStart);
        }
        if (pendingStart && WaitingSubcreenTime != null)
        {
            WaitingSubcreenTime.text = tournament.SecondsRemaining.ToString();
        }

        bool noRank = (tournament.PlayerPosition < 0) && !pendingStart;
        if (SpinToRankSubscreen != null)
        {
            SpinToRankSubscreen.SetActive(noRank);
            // The minimum bet shown is the first listed tournament's, not necessarily this one's;
            // with no tournaments both labels stay hidden.
            if (MinBetText != null && MinBetAmount != null)
            {
                MinBetAmount.gameObject.SetActive(false);
                MinBetText.gameObject.SetActive(false);

                var tournaments = RTTournamentManager.Instance.GetAllTournaments();
                if (tournaments != null && tournaments.Length > 0)
                {
                    var t = tournaments[0];
                    if (t != null)
                    {
                        MinBetAmount.gameObject.SetActive(true);
                        MinBetText.gameObject.SetActive(true);
                        MinBetAmount.text = t.Info.MinBet + "";
                    }
                }
            }
        }

        bool hideLadder = noRank || pendingStart;

        if (hideLadder)
        {
            HidePlayerCards();
        }
        else
        {
            // If the player is in the top three, the leaders fill the cards with the player in
            // their own slot: position 1 shows Leaders[0] at rank 0, then You, then Leaders[2] at
            // rank 2. Otherwise the player takes the last card and the cards above hold nearby
            // entrants ranked from position - 2.
            List<RTTournaments.TournamentEntrant> playersToShow = tournament.LocalPlayers;
            int localPlayerSlot = 2;
            int currPosition = tournament.PlayerPosition - (PlayerCards.Length - 1);

            if (tournament.PlayerPosition >= 0 && tournament.PlayerPosition < PlayerCards.Length)
            {
                currPosition = 0;
                localPlayerSlot = tournament.PlayerPosition;
                playersToShow = tournament.Leaders;
            }
            else if (playersToShow.Count > PlayerCards.Length - 1)
            {
                // Keeps two entrants starting three from the end: with 5 local entrants that is
                // entries 2 and 3, shown at ranks position - 2 and position - 1.
                playersToShow = playersToShow.GetRange(playersToShow.Count - PlayerCards.Length, PlayerCards.Length - 1);
            }

            for (int i = 0; i < PlayerCards.Length; i++)
            {
                // The player's own card is built from the name You and the manager's FBId instead
                // of from the entrant list; slots past the list's end are hidden.
                if (playersToShow != null && i == localPlayerSlot)
                {
                    PlayerCards[i].gameObject.SetActive(true);
                    var localPlayer = new TournamentPlayer();
                    localPlayer.Name = "You";
                    localPlayer.FacebookId = RTTournamentManager.Instance.FBId;
                    PlayerCards[i].SetInfo(localPlayer, tournament.PlayerPosition, (int)tournament.PlayerScore, true);
                }
                else if (playersToShow == null || i >= playersToShow.Count)
                {
                    PlayerCards[i].gameObject.SetActive(false);
                }
                else
                {
                    var player = playersToShow[i];
                    PlayerCards[i].gameObject.SetActive(true);
                    var tplayer = new TournamentPlayer();
                    tplayer.Name = player.Name;
                    tplayer.FacebookId = player.FBId;
                    PlayerCards[i].SetInfo(tplayer, currPosition + i, (int)player.Score, false);
                }
            }
        }
    }

    public bool IsOpen()
    {
        return Open;
    }

    private void HidePlayerCards()
    {
        foreach (var card in PlayerCards)
        {
            card.gameObject.SetActive(false);
        }
    }
}
