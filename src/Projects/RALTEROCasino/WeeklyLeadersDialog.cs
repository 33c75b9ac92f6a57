/*
 * Shows the weekly tournament leaderboard. Init stores the data and picks between a
 * not-yet-started state (next-tournament page with a countdown to the start and a placeholder
 * prize pool) and a running state (top three cards, jackpot, countdown to the stop time).
 * TogglePages then chooses between a VIP upsell page for tier 0 users and the neighbours page,
 * fills the prize labels, and may switch to the info page instead. Update ticks whichever timers
 * are active. The buttons move between the info, VIP and neighbours pages, open the become-member
 * flow, or close the dialog.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class WeeklyLeadersDialog : DialogView
{
    public tk2dUIItem CloseButton;
    public tk2dUIItem InfoButton;

    public Transform VIPPage;
    public Transform InfoPage;
    public Transform NextTournamentPage;
    public Transform Top3;

    public CountdownTimer NextTournamentTimer;

    public tk2dUIItem BuyButton;
    public tk2dUIItem InfoOKButton;

    public Action OnPurchaseClose;
    public Action OnPurchaseComplete;
    /// <summary>
    /// Set in TogglePages to the first VIPPage package, and only for tier 0 users.
    /// </summary>
    private PurchasePackage Offer;

    public Transform NeighborsPage;
    public LeadersPlayerCard[] TopRanks;
    public tk2dTextMesh PrizePool;
    public CountdownTimer Timer;

    /// <summary>
    /// When assigned, each top-three card that is not the player's gets this as its fallback icon
    /// collection.
    /// </summary>
    public tk2dSpriteCollectionData FakeCardCollectionData;

    /// <summary>
    /// Set by Init; TogglePages, PopulateInfo and PopulateNeighbors all read it, so they need Init
    /// to have run first.
    /// </summary>
    private RTTournaments.WeeklyLeaderboardData LeadersData;

    public tk2dTextMesh[] TopPrizes;
    public tk2dTextMesh[] InfoPrizeRanges;

    public LeadersPlayerCard[] Neighbors;
    
    #region UIButtons

    /// <summary>
    /// Each button is optional and is only hooked if assigned.
    /// </summary>
    void Awake()
    {
        if (BuyButton != null)
        {
            BuyButton.OnClick += new Action(OkButton_OnClick);
        }
        if (CloseButton != null)
        {
            CloseButton.OnClick += new Action(CloseButton_OnClick);
        }
        if (InfoButton != null)
        {
            InfoButton.OnClick += new Action(InfoButton_OnClick);
        }
        if (InfoOKButton != null)
        {
            InfoOKButton.OnClick += new Action(InfoOKButton_OnClick);
        }
    }

    /// <summary>
    /// Leaves the info page and returns to the VIP page for tier 0 users, or to the neighbours page
    /// for everyone else.
    /// </summary>
    private void InfoOKButton_OnClick()
    {
        if (InfoPage != null && InfoPage.gameObject != null)
        {
            InfoPage.gameObject.SetActive(false);
        }
        if (VIPUserEx.CalculateVIPTier(UserManager.Instance.User) == 0)
        {
            if (VIPPage != null && VIPPage.gameObject != null)
            {
                VIPPage.gameObject.SetActive(true);
            }
            if (NeighborsPage != null && NeighborsPage.gameObject != null)
            {
                NeighborsPage.gameObject.SetActive(false);
            }
        }
        else
        {
            if (VIPPage != null && VIPPage.gameObject != null)
            {
                VIPPage.gameObject.SetActive(false);
            }
            if (NeighborsPage != null && NeighborsPage.gameObject != null)
            {
                NeighborsPage.gameObject.SetActive(true);
            }
        }
    }

    void CloseButton_OnClick()
    {
        Close();
    }
    #endregion

    void Update()
    {
        // Each timer ticks only while its own GameObject is activeSelf, and Init deactivates Timer
        // before a tournament starts.
        if (Timer != null && Timer.gameObject != null && Timer.gameObject.activeSelf)
        {
            Timer.UpdateTimer();
        }
        if (NextTournamentTimer != null && NextTournamentTimer.gameObject != null && NextTournamentTimer.gameObject.activeSelf)
        {
            NextTournamentTimer.UpdateTimer();
        }
    }

    public void Init(RTTournaments.WeeklyLeaderboardData data)
    {
        this.LeadersData = data;
        // Compared with UtcNow, so StartTime is treated as UTC; a start in the future means the
        // tournament has not begun.
        if (LeadersData.Current.StartTime > DateTime.UtcNow)
        {
            TogglePages(false);

            if (NextTournamentTimer != null && NextTournamentTimer.gameObject != null)
            {
                NextTournamentTimer.SetEnd(LeadersData.Current.StartTime);
            }
            if (PrizePool != null)
            {
                PrizePool.text = "----";
            }
            if (Timer != null && Timer.gameObject != null)
            {
                Timer.gameObject.SetActive(false);
            }
        }
        else
        {
            TogglePages(true);

            var leaders = LeadersData.Current.Leaders;
            // Always three slots: slots past the end of Leaders are hidden, e.g. two leaders
            // leaves slot 2 hidden, so TopRanks must hold at least three entries.
            for (int i = 0; i < 3; i++)
            {
                if (i < leaders.Length)
                {
                    Engine.TournamentPlayer p = new Engine.TournamentPlayer()
                    {
                        FacebookId = leaders[i].FBId,
                        Name = leaders[i].Name
                    };
                    if (TopRanks[i] != null && TopRanks[i].gameObject != null)
                    {
                        TopRanks[i].gameObject.SetActive(true);
                        // PlayerRank is compared with the zero-based slot index; the player's own
                        // card reads You only when there is no FBId.
                        if (LeadersData.Current.PlayerRank == i)
                        {
                            if (string.IsNullOrEmpty(RTTournamentManager.Instance.FBId))
                            {
                                p.Name = "You";
                            }
                        }
                        else
                        {
                            if (FakeCardCollectionData != null)
                            {
                                // Other players keep the card's current profile collection as
                                // default and gain the fake collection as fallback.
                                TopRanks[i].DefaultIconCollection = TopRanks[i].ProfilePic.Collection;
                                TopRanks[i].FallbackFakePlayerIconCollection = FakeCardCollectionData;
                            }
                        }
                        TopRanks[i].SetInfo(p, i, leaders[i].VIPLevel, leaders[i].Score);
                    }
                }
                else
                {
                    if (TopRanks[i] != null && TopRanks[i].gameObject != null)
                    {
                        TopRanks[i].gameObject.SetActive(false);
                    }
                }
            }
            if (PrizePool != null)
            {
                PrizePool.text = string.Format("{0:n0}", LeadersData.Current.JackpotPrize);
            }

            if (Timer != null)
            {
                // While running, the countdown targets the stop time rather than the start time.
                Timer.SetEnd(LeadersData.Current.StopTime);
            }
        }

        StatsManager.Instance.LogEvent("weeklyleaderDialogView", new Dictionary<string, object>() { { "source", "LeadersDialog" } }, false);
    }

    /// <summary>
    /// Later steps override earlier ones. First the pages follow activeTournament, then the VIP
    /// tier overrides the VIP and neighbours pages, then the info page may take over. Results: not
    /// started gives the next-tournament page plus the VIP page for tier 0; running at tier 0 gives
    /// the VIP page; running at a higher tier with PlayerRank -1 gives only the info page;
    /// otherwise it gives the neighbours page.
    /// </summary>
    void TogglePages(bool activeTournament)
    {
        if (NextTournamentPage != null && NextTournamentPage.gameObject != null)
        {
            NextTournamentPage.gameObject.SetActive(!activeTournament);
        }
        if (NeighborsPage != null && NeighborsPage.gameObject != null)
        {
            NeighborsPage.gameObject.SetActive(activeTournament);
        }
        if (Top3 != null && Top3.gameObject != null)
        {
            Top3.gameObject.SetActive(activeTournament);
        }
        if (Timer != null && Timer.gameObject != null)
        {
            Timer.gameObject.SetActive(activeTournament);
        }
        
        if (VIPUserEx.CalculateVIPTier(UserManager.Instance.User) == 0)
        {
            if (VIPPage != null && VIPPage.gameObject != null)
            {
                VIPPage.gameObject.SetActive(true);
            }
            if (NeighborsPage != null && NeighborsPage.gameObject != null)
            {
                NeighborsPage.gameObject.SetActive(false);
            }
            // Takes the first package returned for VIPPage with argument 1.
            Offer = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage", 1)[0];
        }
        else
        {
            if (VIPPage != null && VIPPage.gameObject != null)
            {
                VIPPage.gameObject.SetActive(false);
            }
            if (NeighborsPage != null && NeighborsPage.gameObject != null)
            {
                NeighborsPage.gameObject.SetActive(activeTournament);
            }
            // Every neighbour row follows activeTournament here; PopulateNeighbors then hides rows
            // past the number of local players.
            foreach (var n in Neighbors)
            {
                if (n != null && n.gameObject != null)
                {
                    n.gameObject.SetActive(activeTournament);
                }
            }
            if (activeTournament)
            {
                PopulateNeighbors();
            }
        }
        PopulateInfo();
        if (!activeTournament)
        {
            if (InfoPage != null && InfoPage.gameObject != null)
            {
                InfoPage.gameObject.SetActive(false);
            }
        }
        else
        {
            // A PlayerRank of -1 for a VIP user replaces both the VIP and neighbours pages with
            // the info page.
            if (LeadersData.Current.PlayerRank == -1 && VIPUserEx.CalculateVIPTier(UserManager.Instance.User) > 0)
            {
                if (InfoPage != null && InfoPage.gameObject != null)
                {
                    InfoPage.gameObject.SetActive(true);
                }
                if (VIPPage != null && VIPPage.gameObject != null)
                {
                    VIPPage.gameObject.SetActive(false);
                }
                if (NeighborsPage != null && NeighborsPage.gameObject != null)
                {
                    NeighborsPage.gameObject.SetActive(false);
                }
            }
            else
            {
                if (InfoPage != null && InfoPage.gameObject != null)
                {
                    InfoPage.gameObject.SetActive(false);
                }
            }
        }
    }

    void PopulateInfo()
    {
        // PositionPayouts is indexed without a bounds check, so it needs at least as many entries
        // as TopPrizes.
        for (int i = 0; i < TopPrizes.Length; i++)
        {
            if (TopPrizes[i] != null)
            {
                TopPrizes[i].text = string.Format("{0:n0}", Convert.ToInt32(LeadersData.Current.PositionPayouts[i]));
            }
        }
        // Range labels past the end of RangePayouts are hidden, e.g. five labels and three payouts
        // hides the last two.
        for (int i = 0; i < InfoPrizeRanges.Length; i++)
        {
            if (InfoPrizeRanges[i] != null)
            {
                if (i < LeadersData.Current.RangePayouts.Length)
                {
                    InfoPrizeRanges[i].text = string.Format("{0:n0}", Convert.ToInt32(LeadersData.Current.RangePayouts[i].PayoutAmount));
                }
                else
                {
                    if (InfoPrizeRanges[i].gameObject != null)
                    {
                        InfoPrizeRanges[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    void PopulateNeighbors()
    {
        var joinedNeighbors = LeadersData.Current.LocalPlayers;
        for (var i = 0; i < Neighbors.Length; i++)
        {
            if (Neighbors[i] != null && Neighbors[i].gameObject != null)
            {
                if (i < joinedNeighbors.Length)
                {
                    Neighbors[i].gameObject.SetActive(true);
                    Engine.TournamentPlayer p = new Engine.TournamentPlayer()
                    {
                        FacebookId = (joinedNeighbors[i] as RTTournaments.TournamentEntrant).FBId,
                        Name = (joinedNeighbors[i] as RTTournaments.TournamentEntrant).Name
                    };

                    // The row whose Rank equals PlayerRank is the player's: its background gains
                    // 0.5 red, and its name reads You when there is no FBId.
                    bool highlight = joinedNeighbors[i].Rank == LeadersData.Current.PlayerRank;
                    if (highlight)
                    {
                        Neighbors[i].BG.color += new Color(0.5f, 0f, 0f);
                        if (string.IsNullOrEmpty(RTTournamentManager.Instance.FBId))
                        {
                            p.Name = "You";
                        }
                    }

                    Neighbors[i].SetInfo(p, joinedNeighbors[i].Rank, (joinedNeighbors[i] as RTTournaments.TournamentEntrant).VIPLevel, (joinedNeighbors[i] as RTTournaments.TournamentEntrant).Score);
                }
                else
                {
                    Neighbors[i].gameObject.SetActive(false);
                }
            }
        }
    }

    void OkButton_OnClick()
    {
        // Opens the become-member dialog on the first lobby controller whose VIP card button is
        // set, then closes this dialog even when none is found.
        var lobbyControllers = UnityEngine.Object.FindObjectsOfType<VIPLobbyLogic>();
        if (lobbyControllers != null)
        {
            foreach (var l in lobbyControllers)
            {
                if (l.VIPCardView.VIPCardButton != null)
                {
                    l.ShowBecomeMemberDialog();
                    break;
                }
            }
        }

        Close();
    }

    void InfoButton_OnClick()
    {
        // Shows the info page alone, hiding both the VIP and neighbours pages.
        if (InfoPage != null && InfoPage.gameObject != null)
        {
            InfoPage.gameObject.SetActive(true);
        }
        if (VIPPage != null && VIPPage.gameObject != null)
        {
            VIPPage.gameObject.SetActive(false);
        }
        if (NeighborsPage != null && NeighborsPage.gameObject != null)
        {
            NeighborsPage.gameObject.SetActive(false);
        }
    }
}
