/*
 * Drives the tournament info window for one machine. It has three tab pages: current standings
 * with prizes and stats, past results paged through a fixed set of lines, and paged rules. Init
 * stores the machine name and fills the pages, skipping the tournament pages when the user has no
 * tournament on that machine. While Open is true, Update re-reads the current user's tournament
 * every frame and refreshes parts of it on different schedules.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;
using System.Linq;

public class TournamentMoreInfoWindow : MonoBehaviour
{
    public bool Open	{ get; set; }

	public TabSet TabSet;
	public GameObject CurrentPage;
    public List<TournamentStandingCard> TournamentStandingCards;
    public List<TournamentInfoLines> PositionPrizeCards;
	public List<TournamentInfoLines> StatsCards;
	public tk2dTextMesh StatsHeader;
	
	public GameObject HistoryPage;
	public List<TournamentInfoLines> HistoryLines;
	public tk2dUIItem HistoryPreviousBtn;
	public tk2dUIItem HistoryNextBtn;
	
	/// <summary>
	/// Page count for history, recomputed in SetHistoryData; HistoryIndex is the zero-based page
	/// shown.
	/// </summary>
	private int HistoryPages;
	private int HistoryIndex;
	
	public GameObject RulesPage;
    public List<GameObject> RulePages;
	public tk2dUIItem RulesPreviousBtn;
	public tk2dUIItem RulesNextBtn;
	
	public tk2dTextMesh RulesHeader;
	
	/// <summary>
	/// Zero-based index of the visible rule page; it starts at 0.
	/// </summary>
	private int RulesIndex;
	private string MachineName;

    void Awake()
    {
        TabSet.TabClick +=	OnWindowScreenTabClicked;
		HistoryPreviousBtn.OnClick += this.HistoryPageLeft;
		HistoryNextBtn.OnClick += this.HistoryPageRight;
        RulesPreviousBtn.OnClick += this.RulesPageLeft;
        RulesNextBtn.OnClick += this.RulesPageRight;
		
        // Tab 0 is the current page, tab 1 is history and tab 2 is rules, matching
        // WindowScreenChangePage.
        TabSet.EnableTab(TabSet.Tabs[2]);
        TabSet.EnableTab(TabSet.Tabs[1]);
        TabSet.EnableTab(TabSet.Tabs[0]);
    }
	
	// Use this for initialization
	void Start () 
	{
	    // Update does nothing until other code sets Open to true.
	    Open = false;
		
		WindowScreenChangePage(TabSet.Tabs[0]);
	}
	
	// Update is called once per frame
	void Update () 
	{
        if (!Open)
            return;
	
		if(UserManager.Instance.User.HasTournamentForMachine(MachineName))
		{	
			User user = UserManager.Instance.User;
			Tournament tournament = user.GetTournamentForMachine(MachineName);

			// Seconds left in the tournament; this goes negative after the end time.
			double seconds = (tournament.Duration - (DateTime.UtcNow - tournament.StartTime)).TotalSeconds;
			// Refreshes the ladder on every frame within the last 0.2 s of each five-second mark,
			// e.g. 45.9 s left gives 45 % 5 == 0 and a fraction of 0.9.
			if(((int)seconds) % 5 == 0 && Math.Abs(seconds - ((int)seconds)) > .8)
			    SetCurrentLadder();
			
			// Refreshes prizes and stats whenever the tenths digit is 0 or 5, e.g. 45.53 s gives
			// 455, which is divisible by 5; this happens about twice a second.
			if(((int)(seconds * 10f)) % 5 == 0)
			    SetCurrentData();
			
			SetHistoryData();
		}
	}
	
	public void Init(string machineName)
	{
		MachineName = machineName;
		if(UserManager.Instance.User.HasTournamentForMachine(machineName))
		{
		    SetCurrentLadder();
		    SetCurrentData();
		    SetHistoryData();
		}
		
		SetRulesData();
	}
    
    /// <summary>
    /// Cards are filled in ladder order; when the card index reaches the user's place, a "You"
    /// entry is inserted and later cards read the opponent one slot back.
    /// </summary>
    public void SetCurrentLadder()
    {
		User user = UserManager.Instance.User;
		Tournament tournament = user.GetTournamentForMachine(MachineName);
		
        int newIndex = 0;
        int offsetIndex = 0;
		int userPlace = user.GetPlaceInTournament(MachineName);
        
        foreach (TournamentStandingCard card in TournamentStandingCards)
        {
			int points;
			TournamentPlayer player;
			// Example with place 2: card 0 shows Opponents[0], card 1 shows Opponents[1], card 2
			// shows You, and card 3 shows Opponents[2].
			if(newIndex == userPlace) 
			{
				player = new TournamentPlayer();
				player.FacebookId = user.TournamentCollection.UserPlayer.FacebookId;
				player.Name = "You";
				points = (int)tournament.UserCurrentScore;
                offsetIndex = -1;
			}
			else 
			{
				TournamentEntrant entrant = tournament.Opponents[newIndex+offsetIndex];
				player = entrant.Player;
				points = (int)entrant.CurrentScore;
			}

            // The card index is passed as the zero-based rank, so card 0 gets the gold icon.
            card.SetInfo(player, newIndex, points);
			
			newIndex++;
        }
    }
	
	public void SetCurrentData()
	{
		User user = UserManager.Instance.User;
		Tournament tournament = user.GetTournamentForMachine(MachineName);
		
		TournamentConfig config = GameConfig.Instance.GetTournamentConfigForMachine(MachineName);
		
		// The five prize cards are fixed slots: 1st, 2nd, 3rd, places 4–20 and places 21–50.
		this.PositionPrizeCards[0].SetInfo("Rank-Gold", "1", GetRewardString(tournament, config.PercentRewardFirstPlace));
		this.PositionPrizeCards[1].SetInfo("Rank-Silver", "2", GetRewardString(tournament, config.PercentRewardSecondPlace));
		this.PositionPrizeCards[2].SetInfo("Rank-Red", "3", GetRewardString(tournament, config.PercentRewardThirdPlace));
		this.PositionPrizeCards[3].SetInfo("Rank-Yellow", "4-20", GetRewardString(tournament, config.PercentRewardTopTwenty));
		this.PositionPrizeCards[4].SetInfo("Rank-Blue", "21-50", GetRewardString(tournament, config.PercentRewardTopFifty));
		
		List<int> stats = user.TournamentCollection.Stats;
		// The header sums every stats entry, while the cards below show at most the first five and
		// use "0" for missing entries.
		this.StatsHeader.text = "YOUR STATS ("+stats.Sum()+")";
		this.StatsCards[0].SetInfo("Rank-Gold", "Gold Medals", (stats.Count > 0) ? stats[0].ToString() : "0");
		this.StatsCards[1].SetInfo("Rank-Silver", "Silver Medals", (stats.Count > 1) ? stats[1].ToString() : "0");
		this.StatsCards[2].SetInfo("Rank-Red", "Red Ribbons", (stats.Count > 2) ? stats[2].ToString() : "0");
		this.StatsCards[3].SetInfo("Rank-Yellow", "Yellow Ribbons", (stats.Count > 3) ? stats[3].ToString() : "0");
		this.StatsCards[4].SetInfo("Rank-Blue", "Blue Ribbons", (stats.Count > 4) ? stats[4].ToString() : "0");
	}
	
	private static string GetRewardString(Tournament tournament, double percentReward)
	{
		// The pool share is rounded up, e.g. a pool of 1001 at 0.5 gives 500.5 and shows "501".
		return string.Format("{0:#,###0}", Math.Ceiling(tournament.CurrentRewardPool * percentReward));
	}
	
	public void SetHistoryData()
	{
		User user = UserManager.Instance.User;
        int linesPerPage = this.HistoryLines.Count;
        // One page per full set of lines, plus one, e.g. 7 entries with 5 lines gives 2 pages.
        this.HistoryPages = (user.TournamentCollection.History.Count / linesPerPage) + 1;
        int newIndex = 0;
        foreach(TournamentInfoLines line in this.HistoryLines)
        {
            // Position in the whole history, e.g. page 1 with 5 lines starts at entry 5; lines
            // past the end are hidden.
            int historyIndex = this.HistoryIndex * linesPerPage + newIndex;
            if(user.TournamentCollection.History.Count > historyIndex)
            {
                line.gameObject.SetActive(true);
                TournamentStanding standing = user.TournamentCollection.History[historyIndex];
                line.SetInfo(GetRankSymbol(standing.Place), (standing.Place + 1).ToString(), string.Format("{0:#,###0}", standing.Prize), standing.Game, standing.Date.ToShortDateString());
            }
            else
                line.gameObject.SetActive(false);
            
            newIndex++;
        }
        
        UpdateHistoryButtons();
	}
	
	/// <summary>
	/// Maps a zero-based place to an icon name; places of 50 and above get an empty string.
	/// </summary>
	public string GetRankSymbol(int place)
	{
		if(place == 0)
			return "Rank-Gold";
		else if(place == 1)
			return "Rank-Silver";
		else if(place == 2)
			return "Rank-Red";
		else if(place < 20)
			return "Rank-Yellow";
		else if(place < 50)
			return "Rank-Blue";

		return string.Empty;
	}
	
	public void HistoryPageLeft()
	{
		this.HistoryIndex--;
		// The index is clamped at 0, so pressing back on the first page stays there.
		this.HistoryIndex = Math.Max(this.HistoryIndex, 0);
		SetHistoryData();
        UpdateHistoryButtons();
	}
	
	public void HistoryPageRight()
	{
		this.HistoryIndex++;
		// The index is clamped to the last page computed by SetHistoryData.
		this.HistoryIndex = Math.Min(this.HistoryIndex, this.HistoryPages - 1);
        SetHistoryData();
        UpdateHistoryButtons();
	}
	
	public void UpdateHistoryButtons()
	{
        this.HistoryPreviousBtn.gameObject.SetActive(this.HistoryIndex > 0);
        this.HistoryNextBtn.gameObject.SetActive(this.HistoryIndex < this.HistoryPages - 1);
	}
	
	public void SetRulesData()
	{
        int index = 0;
		foreach(GameObject rule in RulePages)
        {
            // Only the rule page matching RulesIndex stays active.
            rule.SetActive(index == this.RulesIndex);
            index++;
        }
        UpdateRulesButtons();
	}
	
	public void RulesPageLeft()
	{
		this.RulesIndex--;
		this.RulesIndex = Math.Max(this.RulesIndex, 0);
		SetRulesData();
        UpdateRulesButtons();
	}
	
	public void RulesPageRight()
	{
		this.RulesIndex++;
		// The index is clamped to the last rule page.
		this.RulesIndex = Math.Min(this.RulesIndex, this.RulePages.Count - 1);
		SetRulesData();
        UpdateRulesButtons();
	}
	
	public void UpdateRulesButtons()
	{   
        this.RulesPreviousBtn.gameObject.SetActive(this.RulesIndex > 0);
        this.RulesNextBtn.gameObject.SetActive(this.RulesIndex < this.RulePages.Count - 1);
	}

	public void OnWindowScreenTabClicked(object sender, TabEventArgs e)
	{
		WindowScreenChangePage(e.Tab);
	}
	
	/// <summary>
	/// Hides all three pages and then shows the one for the clicked tab; a tab that matches none of
	/// them leaves every page hidden.
	/// </summary>
	public void WindowScreenChangePage(Tab tabClicked)
	{
		CurrentPage.SetActive(false);
		HistoryPage.SetActive(false);
		RulesPage.SetActive(false);
		
		if(tabClicked == TabSet.Tabs[0])
		{
			CurrentPage.SetActive(true);
		}
		else if(tabClicked == TabSet.Tabs[1])
		{
			HistoryPage.SetActive(true);
		}
		else if(tabClicked == TabSet.Tabs[2])
		{
			RulesPage.SetActive(true);
		}
	}
}
