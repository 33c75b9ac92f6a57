/*
 * Plays the game end to end through the engine host and also checks the progress rules directly on
 * fresh players. The end-to-end tests boot to the lobby, click scene objects by path, run frames
 * until a condition holds and read tk2d labels. The rule tests parse missions, stages and
 * challenges from JSON and feed them spins built by SpinShowing. Live tournaments are configured
 * through a temporary file named by RT_TOURNAMENTS. Ghost tournaments rely on stored runs and on
 * the real clock. Every test begins with one of the start helpers or GameHost.Start, because the
 * managers it checks are shared singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using MissionApi;
using UnityEngine;
using RTTournaments;
using Xunit;

// Jobs E1-E5: missions and stages, challenges, ghost tournaments, live tournaments, weekly leaders.
public class ProgressJobTests
{
	// Boots to the lobby and closes the dialogs it opens for a new player (sale, special deal).
	static void BootToLobby()
	{
		GameHost.BootToLobby();
		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(5);
	}

	/// <summary>
	/// The UILogic is looked up on every access rather than cached, so it stays current as the
	/// scene moves between the lobby and a machine.
	/// </summary>
	static UILogic UI
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>(); }
	}

	// One spin from the HUD's spin button (the second press stops the reels), until the machine can spin again
	// or has left for the lobby; a Hi-Lo bonus the spin starts is played out with "Hi".
	static void Spin()
	{
		// The root is taken before the spin. The waits below test the scene name first, so
		// root.MainMachineView is no longer read once the scene has left SlotLoader.
		SimpleMachineRoot root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>();
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		// The button is looked up again after five frames. If the HUD no longer has it, the second
		// press is skipped.
		if (EngineHost.Find("SpinButton") != null)
		{
			GameHost.Click("SpinButton");
		}
		// The wait lasts up to 3000 frames, and its result is ignored. A spin that never settles
		// shows up in the caller's later asserts, not here.
		EngineHost.RunUntil(() => EngineHost.SceneName != "SlotLoader" || root.MainMachineView.CanSpin() || EngineHost.Find("HiButton") != null, 3000);
		// At most ten presses, 90 frames apart, so a Hi-Lo bonus that never ends cannot hold the
		// loop forever.
		for (int i = 0; i < 10 && EngineHost.Find("HiButton") != null; i++)
		{
			GameHost.Click("HiButton");
			EngineHost.RunFrames(90);
		}
		// A second wait is needed because the Hi-Lo bonus ends before the machine can spin again.
		EngineHost.RunUntil(() => EngineHost.SceneName != "SlotLoader" || root.MainMachineView.CanSpin(), 3000);
	}

	static string Text(string path)
	{
		return EngineHost.Find(path).GetComponent<tk2dTextMesh>().text;
	}

	[Fact]
	public void MissionChosenOnTheCampaignMapPaysItsStageAndOpensTheNext()
	{
		BootToLobby();
		User user = UserManager.Instance.User;
		// Stage 1 starts playable and stage 2 locked. Clicking the locked stage opens no
		// MissionSelectDialog.
		Assert.Equal("Play", Text("LobbyMissionLogic/StageMap/Stage1/StatePlay"));
		Assert.Equal("Locked", Text("LobbyMissionLogic/StageMap/Stage2/StateLocked"));
		GameHost.Click("LobbyMissionLogic/StageMap/Stage2");
		EngineHost.RunFrames(10);
		Assert.Null(UnityEngine.Object.FindObjectOfType<MissionSelectDialog>());

		GameHost.Click("LobbyMissionLogic/StageMap/Stage1");
		EngineHost.RunFrames(10);
		MissionSelectDialog select = UnityEngine.Object.FindObjectOfType<MissionSelectDialog>();
		// The widgets' icon sprite names give the mission kinds in display order.
		Assert.Equal(new[] { "Spin", "WinCredits" }, select.GetComponentsInChildren<MissionSelectWidget>().Select(w => w.MissionIcon.CurrentSprite.name));
		Assert.Equal("+50,000", select.CreditReward.text);

		// The first widget is Classic Sevens' "Spin 20 times".
		GameHost.Click("SelectButton");
		// RunUntil returns false if the machine root has not appeared within 600 frames, which
		// fails the test.
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>() != null, 600));
		EngineHost.RunFrames(30);
		UI.DialogManager.CloseAllDialogs();
		Mission mission = MissionManager.Instance.ActiveMission;
		Assert.IsType<SpinMission>(mission);
		Assert.Equal("Spin 20 Times!", UI.CurrentSlotMachineUI.GetComponent<MissionMachineSpecificUI>().MissionDescription.text);

		var gains = new List<double>();
		user.OnCreditsChanged += (before, after) => gains.Add(after - before);
		int spins = 0;
		// The loop is capped at 25 spins so a mission that never completes still ends it. The
		// assert that follows requires exactly the goal of 20.
		while (!user.Missions[mission.Key].Completed && spins < 25)
		{
			Spin();
			spins++;
		}
		Assert.Equal(20, spins);
		// Progress divided by goal equals 1 only when progress equals the goal exactly.
		Assert.Equal(1, MissionManager.Instance.GetProgress(user, mission) / mission.Goal);
		Assert.True(user.Stages[1].Completed);
		Assert.False(user.Stages[2].Completed);
		Assert.Equal(5 + 20, user.GetResource("Energy").Count);

		// The HUD's completion effect, then back to the lobby: the map and MissionCompleteDialog show stage 2.
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 600));
		EngineHost.RunFrames(30);
		Assert.Contains(50000.0, gains);
		Assert.Equal("Completed", Text("LobbyMissionLogic/StageMap/Stage1/StateCompleted"));
		Assert.Equal("Play", Text("LobbyMissionLogic/StageMap/Stage2/StatePlay"));
		MissionCompleteDialog complete = UnityEngine.Object.FindObjectOfType<MissionCompleteDialog>();
		Assert.Equal("Prove yourself at the gates.", complete.Description.text);
		Assert.Equal(3, complete.GetComponentsInChildren<MissionSelectWidget>().Length);
	}

	static T Dialog<T>() where T : DialogView
	{
		// SingleOrDefault gives null when no dialog of that type is open and throws if two are
		// open.
		return UI.DialogManager.GetCurrentDialogs().OfType<T>().SingleOrDefault();
	}

	[Fact]
	public void ChallengeShownInTheLobbyProgressesWithSpinsAndItsRewardIsCollected()
	{
		BootToLobby();
		User user = UserManager.Instance.User;
		GameHost.Click("LobbyOrthoLogic/ChallengeButton");
		EngineHost.RunFrames(5);
		TimedChallengeDialog intro = Dialog<TimedChallengeDialog>();
		Assert.Equal("Spin 50 times", intro.ChallengeText.text);
		Assert.Equal("0 / 50", intro.BarValueText.text);
		Assert.Equal("25,000 Credits!", intro.PrizeText.text);
		GameHost.Click("TimedChallengeDialog(Clone)/OkButton");
		EngineHost.RunFrames(5);
		// OK closes the intro dialog and leaves no dialog open.
		Assert.Empty(UI.DialogManager.GetCurrentDialogs());

		EnterFromLobbyCard("ClassicSevens");
		Challenge challenge = ChallengeManager.Instance.ActiveChallenge;
		// The fixed seed makes the spin results repeat from run to run. The loop is capped at 60
		// spins, and the dialog must not appear while progress is still short of 50.
		SlotRandom.Seed(2);
		for (int spins = 0; !ChallengeManager.Instance.IsCompleted(challenge) && spins < 60; spins++)
		{
			Assert.Null(Dialog<TimedChallengeDialog>());
			Spin();
		}
		Assert.Equal(50, ChallengeManager.Instance.GetProgress(user, challenge));

		// The 50th spin completes it: ChallengeOnSpinResultOperation shows it completed, Collect pays the reward once.
		EngineHost.RunFrames(5);
		TimedChallengeDialog done = Dialog<TimedChallengeDialog>();
		Assert.Equal("Collect", done.OKButtonText.text);
		double credits = user.Credits;
		GameHost.Click("TimedChallengeDialog(Clone)/OkButton");
		EngineHost.RunFrames(5);
		// Collect pays the 25,000 once, marks the challenge redeemed, counts it in the stats and
		// replaces the active challenge.
		Assert.Equal(credits + 25000, user.Credits);
		Assert.True(user.Challenges[challenge.Key].Redeemed);
		Assert.Equal(1, user.Stats.ChallengesCompleted);
		Assert.NotSame(challenge, ChallengeManager.Instance.ActiveChallenge);
	}

	// The start with the live tournament setting (RT_TOURNAMENTS, read by start/TournamentService) naming a file
	// of these settings (' for ").
	static void BootToLobbyWithLiveTournaments(string settings = "{'Address': '127.0.0.1'}")
	{
		// A GUID in "N" format (32 hex digits, no hyphens) gives each run its own settings file.
		string file = Path.Combine(Path.GetTempPath(), "rt-tournaments-" + Guid.NewGuid().ToString("N") + ".json");
		// Single quotes become double quotes so the JSON can be written inside C# strings. Any
		// apostrophe inside a value would be turned into a quote as well.
		File.WriteAllText(file, settings.Replace('\'', '"'));
		Environment.SetEnvironmentVariable("RT_TOURNAMENTS", file);
		try
		{
			GameHost.Start();
		}
		finally
		{
			// The variable is cleared in finally, even if the start throws, so later starts in
			// other tests do not read this file.
			Environment.SetEnvironmentVariable("RT_TOURNAMENTS", null);
		}
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 1800));
		EngineHost.RunFrames(30);
		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(5);
	}

	[Fact]
	public void WeeklyLeadersClaimsOfLastWeekReachTheUserOnce()
	{
		// The service's clock two minutes before the week ends; each Sprint round enters two other players.
		BootToLobbyWithLiveTournaments("{'Address': '127.0.0.1', 'Now': '2025-06-08T23:58:00Z', 'WeeklyJackpotPrize': 1000000, 'WeeklyPositionPayouts': [500000, 250000, 100000],"
			+ " 'Tournaments': [{'Id': 'Sprint', 'MinBet': 100, 'MaxBet': 1000, 'DurationSeconds': 60, 'GracePeriodSeconds': 10, 'SecondsUntilStart': 0, 'PrizeTotal': 0, 'PrizeShares': [], 'Entrants': {'Ann': 4, 'Bob': 2}}]}");
		User user = UserManager.Instance.User;
		// "---" is shown before the player has any score this week.
		Assert.Equal("---", Text("WeeklyLeaders/WeeklyLeadersRank"));

		// The player's spins this week; back in the lobby when the next week has begun, last week's board.
		SlotRandom.Seed(1);
		SimpleMachineRoot root = EnterFromLobbyCard("ClassicSevens");
		long won = 0;
		for (int i = 0; i < 6; i++)
		{
			Spin();
			// The credits from every spin are summed. The jackpot dialog later shows this total
			// with "{0:#,###0}", for example 12345 becomes "12,345".
			won += (long)root.MainMachineView.LastSpinResult.Spin.GetCreditsAwarded();
		}
		GameHost.Click("LobbyButton");
		// The wait lasts up to 3600 frames and needs both the lobby and a service clock that has
		// reached Monday, after the two minutes left in the week have passed.
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader" && TournamentServer.Now.DayOfWeek == DayOfWeek.Monday, 3600));
		EngineHost.RunFrames(30);
		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(5);

		double credits = user.Credits;
		GameHost.Click("WeeklyLeaders/WeeklyLeadersButton");
		EngineHost.RunFrames(10);
		LeadersJackpotDialog jackpot = Dialog<LeadersJackpotDialog>();
		Assert.Equal("1,000,000", jackpot.Prize.text);
		Assert.Equal(string.Format("{0:#,###0}", won), jackpot.Rank1.PointsValue.text);
		GameHost.Click("LeadersJackpotDialog(Clone)/OKButton");
		EngineHost.RunFrames(10);
		// The jackpot OK pays the 1,000,000 jackpot. The summary that follows shows first place
		// and its payout of 500,000, the first WeeklyPositionPayouts entry, for 1,500,000 in all.
		Assert.Equal(credits + 1000000, user.Credits);

		LeadersSummaryDialog summary = Dialog<LeadersSummaryDialog>();
		Assert.Equal(new[] { "You", "Ann", "Bob" }, summary.TopRanks.Select(r => r.Name.text));
		Assert.Equal(new[] { "1", "2", "3" }, summary.TopRanks.Select(r => r.RankValue.text));
		Assert.Equal("500,000", summary.Prize.text);
		GameHost.Click("LeadersSummaryDialog(Clone)/OKButton");
		EngineHost.RunFrames(10);
		Assert.Equal(credits + 1500000, user.Credits);
		Assert.NotNull(Dialog<WeeklyLeadersDialog>());
		GameHost.Click("LeadersDialog(Clone)/CloseButton");
		EngineHost.RunFrames(10);
		Assert.Empty(UI.DialogManager.GetCurrentDialogs());

		// Asked again: nothing left to claim, straight to the standings.
		GameHost.Click("WeeklyLeaders/WeeklyLeadersButton");
		EngineHost.RunFrames(10);
		Assert.NotNull(Dialog<WeeklyLeadersDialog>());
		Assert.Equal(credits + 1500000, user.Credits);
	}

	static SimpleMachineRoot EnterFromLobbyCard(string machine)
	{
		GameHost.Click(machine + "LobbyCard(Clone)");
		SimpleMachineRoot root = null;
		// root is assigned inside the condition, so the instance that ended the wait is the one
		// returned.
		Assert.True(EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null, 600));
		EngineHost.RunFrames(30);
		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(5);
		return root;
	}

	[Fact]
	public void LiveTournamentRanksEachSpinAndCreditsThePrizeAtTheEnd()
	{
		BootToLobbyWithLiveTournaments("{'Address': '127.0.0.1', 'Tournaments': [{'Id': 'Sprint', 'MinBet': 100, 'MaxBet': 1000, 'DurationSeconds': 60,"
			+ " 'GracePeriodSeconds': 10, 'SecondsUntilStart': 0, 'PrizeTotal': 100000, 'PrizeShares': [0.5, 0.3, 0.2], 'Entrants': {'Ann': 1000000, 'Bob': 1}}]}");
		User user = UserManager.Instance.User;

		SlotRandom.Seed(1);
		SimpleMachineRoot root = EnterFromLobbyCard("ClassicSevens");
		YoloTournamentWindow window = UnityEngine.Object.FindObjectOfType<YoloTournamentWindow>();
		// The ghost tournament window stays hidden while the live tournament runs.
		Assert.False(UI.TournamentWindow.gameObject.activeInHierarchy);
		long won = 0;
		for (int i = 0; i < 6; i++)
		{
			Spin();
			won += (long)root.MainMachineView.LastSpinResult.Spin.GetCreditsAwarded();
		}
		EngineHost.RunFrames(35);
		// The player's total only has to beat the entrant with a score of 1 to rank between the
		// two others.
		Assert.True(won > 1);
		Assert.Equal(new[] { "Ann", "You", "Bob" }, new[] { window.PlayerContainer1, window.PlayerContainer2, window.PlayerContainer3 }.Select(c => c.PlayerName.text));
		Assert.Equal(string.Format("{0:#,###0}", won), window.PlayerContainer2.PointsValue.text);
		Assert.Equal("3", window.PlayerAmount.text);

		// The round ends on the service's clock: second place earns 30% of the prize, shown with the winners.
		double credits = user.Credits;
		Assert.True(EngineHost.RunUntil(() => window.WinnersPanel.gameObject.activeSelf, 60 * 30));
		EngineHost.RunFrames(2);
		// Second place earns 0.3 of 100,000, which is 30,000.
		Assert.Equal(credits + 30000, user.Credits);
		Assert.Equal("2nd", window.RankValue.text);
		Assert.Equal("30,000", window.WinnersPanel.PlayerWinText.text);
		Assert.Equal(new[] { "Ann", "You", "Bob" }, window.WinnersPanel.Cards.Select(c => c.PlayerName.text));
		Assert.Equal(new[] { "#1", "#2", "#3" }, window.WinnersPanel.Cards.Select(c => c.RankValue.text));
	}

	// The ghost tournament's clock is the real one (DateTime.UtcNow): frames run until it has moved on.
	static bool RunUntilRealTime(Func<bool> condition, double seconds)
	{
		// The condition is checked before each frame, with a 2 ms sleep between frames, until it
		// holds or the wall-clock limit passes. It is checked once more at the end, so a condition
		// met on the last frame still returns true.
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition() && clock.Elapsed.TotalSeconds < seconds)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(2);
		}
		return condition();
	}

	[Fact]
	public void GhostTournamentRanksTheSpinsAgainstUploadedRunsAndPaysThePlace()
	{
		// Other players' runs from the Parse data of start/; a newer Game config in the save folder: 3-second tournaments.
		GameHost.Start(null);
		// The copy relies on the exact texts "Version": 3 and "Time": 600. If either is missing,
		// Replace leaves the text unchanged and the 3-second duration assert fails.
		File.WriteAllText(Path.Combine(GameHost.DataDir, "Game.bytes"), Resources.Load<TextAsset>("Game").text.Replace("\"Version\": 3", "\"Version\": 4").Replace("\"Time\": 600", "\"Time\": 3"));
		Environment.SetEnvironmentVariable("PARSE_DATA", GameHost.StartFile("parse-data.json"));
		try
		{
			GameHost.BootToLobby(false);
		}
		finally
		{
			// PARSE_DATA is cleared in finally, so it only affects this boot.
			Environment.SetEnvironmentVariable("PARSE_DATA", null);
		}
		UI.DialogManager.CloseAllDialogs();
		User user = UserManager.Instance.User;
		Assert.True(PersistedLogicManager.Instance.TournamentManger.Ready);
		// Booting created a TournamentPlayer record for this user.
		Assert.Contains(Parse.ParseServer.Find("TournamentPlayer"), p => (string)p["gameUserId"] == user.UserID);

		// Both Unity's Random and SlotRandom are seeded, so the opponents picked and the spin
		// results repeat.
		UnityEngine.Random.InitState(1);
		SlotRandom.Seed(1);
		EnterFromLobbyCard("ClassicSevens");
		TournamentWindow window = UI.TournamentWindow;
		Assert.True(window.gameObject.activeInHierarchy);
		Engine.Tournament tournament = user.GetTournamentForMachine("Global500");
		// Names are sorted before comparing, so the opponents' order in the tournament does not
		// matter.
		Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dee", "Eve" }, tournament.Opponents.Select(o => o.Player.Name).OrderBy(n => n));
		Assert.Equal(TimeSpan.FromSeconds(3), tournament.Duration);
		Assert.Equal(50000, tournament.TotalRewardPool);
		var places = new List<int>();
		for (int i = 0; i < 6; i++)
		{
			Spin();
			places.Add(user.GetPlaceInTournament("Global500"));
		}
		// Last of six before a win; the spin that wins 100 passes the runs' first points (150, 80, 40, 20, 10).
		Assert.Equal(100, tournament.UserCurrentScore);
		// Places count from 0, so 5 is last among five opponents plus the player.
		Assert.Equal(5, places[0]);
		Assert.True(places.Last() < 5);

		// The end: third behind the runs' final 1,500 and 600, the place's share of the pool paid and shown.
		double credits = user.Credits;
		// The tournament lasts 3 seconds of real time, so up to 10 seconds of real frames are
		// allowed for the results dialog.
		Assert.True(RunUntilRealTime(() => Dialog<TournamentResultsDialog>() != null, 10));
		TournamentStanding standing = user.TournamentCollection.History.Single();
		// Place 2 counts from 0 and is shown as "3rd". Stats is keyed by the same stored place.
		Assert.Equal(2, standing.Place);
		Assert.True(standing.Prize > 0);
		Assert.Equal(credits + standing.Prize, user.Credits);
		Assert.Equal("3rd", Dialog<TournamentResultsDialog>().RankValue.text);
		Assert.Equal(string.Format("{0:#,###0}", standing.Prize), window.PrizeValue.text);
		Assert.Equal(1, user.TournamentCollection.Stats[2]);
		GameHost.Click("TournamentResults(Clone)/CloseButton");
		EngineHost.RunFrames(5);

		// The more-info window of the next tournament: current standings, then the history and rules tabs.
		GameHost.Click("TournamentWindow/CloseButton");
		EngineHost.RunFrames(10);
		Assert.True(window.WindowScreen.CurrentPage.activeInHierarchy);
		Assert.Equal("1", window.WindowScreen.PositionPrizeCards[0].Text1.text);
		GameHost.Click("TournamentWindow/WindowScreen/TabSet/HistoryTab/Button");
		EngineHost.RunFrames(2);
		Assert.True(window.WindowScreen.HistoryPage.activeInHierarchy);
		// The history line shows the place counted from 1, the prize formatted with grouping, and
		// the tournament name.
		Assert.Equal(new[] { "3", string.Format("{0:#,###0}", standing.Prize), "Global500" },
			new[] { window.WindowScreen.HistoryLines[0].Text1.text, window.WindowScreen.HistoryLines[0].Text2.text, window.WindowScreen.HistoryLines[0].Text3.text });
		GameHost.Click("TournamentWindow/WindowScreen/TabSet/RulesTab/Button");
		EngineHost.RunFrames(2);
		Assert.True(window.WindowScreen.RulesPage.activeInHierarchy);
	}

	// ---- The rules these jobs rest on ----

	static List<object> Json(string json)
	{
		// The cast expects a JSON array at the top level. Any other shape throws
		// InvalidCastException.
		return (List<object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
	}

	// A fresh engine and player (level 1) with the game's config, no scene.
	static User NewPlayer()
	{
		// The player is registered as UserManager's user and starts at level 1.
		GameHost.Start();
		GameConfig.Instance.LoadConfig(new System.IO.MemoryStream(Resources.Load<TextAsset>("Game").bytes));
		User user = new User();
		user.EnsureSetup(null);
		UserManager.Instance.User = user;
		return user;
	}

	static SlotConfig TempleGates()
	{
		return new SlotConfig(new System.IO.MemoryStream(Resources.Load<TextAsset>("TempleGates_config").bytes));
	}

	/// <summary>
	/// Each string[] in the grid becomes one reel, each line becomes a WinningLine, and a credits
	/// Winning is added last. The bet is always 100, so 500 credits is a win of 5 bets.
	/// </summary>
	static Engine.Spin SpinShowing(string[][] grid, double credits, params SymbolWithPosition[][] lines)
	{
		var symbols = new MachineSymbols();
		foreach (string[] reel in grid)
		{
			var column = new ReelSymbols();
			column.AddRange(reel.Select(n => new Symbol { Name = n }));
			symbols.Add(column);
		}
		var winnings = lines.Select(l => (Winning)new WinningLine { Symbols = l.ToList() }).ToList();
		winnings.Add(new Winning { Award = new Resource { Name = "Credits", Count = credits } });
		return new Engine.Spin { BetAmount = 100, Result = new SpinResult { MachineSymbols = symbols, Winnings = winnings } };
	}

	static SymbolWithPosition Cell(string name, int x, int y)
	{
		// x is the reel and y the row in SpinShowing's grid.
		return new SymbolWithPosition(new Symbol { Name = name }, x, y);
	}

	[Fact]
	public void EachMissionKindCountsOnlyItsOwnProgressAndEndsAtItsLimit()
	{
		User user = NewPlayer();
		Stage stage = Stage.ParseStages(Json(
			"[{'ID':7,'Title':'T','Description':'D','Type':'Hard','PathData':[{'Coords':[1,2],'IsCard':true}],'Missions':[" +
			" {'Type':'MaxBet','Machine':'ClassicSevens','Bets':[500,100,1000],'Goal':2,'SpinLimit':3}," +
			" {'Type':'WinCredits','Machine':'TempleGates','Bets':[100],'Goal':500,'During':'FreeSpin'}," +
			" {'Type':'CollectSymbols','Machine':'TempleGates','Bets':[100],'Goal':10,'Symbol':'Idol','OnlyOnWin':true}," +
			" {'Type':'Spin','Machine':'TempleGates','Bets':[100],'Goal':5,'Conditions':[{'Type':'PlayerLevel','MinLevel':99}]}]}]"))[0];
		// Bets come back sorted ascending, whatever their JSON order.
		Assert.Equal(new[] { 100.0, 500, 1000 }, stage.Missions[0].Bets.Select(b => b.BetAmount));
		// The fourth mission needs player level 99, so a new level-1 player has only three
		// eligible missions.
		Assert.Equal(3, stage.GetEligibleMissions().Count);
		MissionManager missions = MissionManager.Instance;
		SlotConfig temple = TempleGates();

		// Max bet: only bets at the top of the mission's bets, only on its machine; three spins end it.
		Mission maxBet = stage.Missions[0];
		missions.StartMission(maxBet);
		missions.OnBet(500, "ClassicSevens", false, false);
		missions.OnBet(1000, "TempleGates", false, false);
		missions.OnBet(1000, "ClassicSevens", false, false);
		// Only 1000 on ClassicSevens counts, because 500 is not the top bet and the TempleGates
		// bet is on another machine. The other-machine bet also uses none of the spin limit: two
		// of three spins have been used, so the mission is not yet ready to fail.
		Assert.Equal(1, missions.GetProgress(user, maxBet));
		Assert.False(missions.IsReadyToFail(user, maxBet));
		missions.OnBet(500, "ClassicSevens", false, false);
		// The third spin on the machine ends the limit with progress 1 of goal 2, so the mission
		// fails. Starting it again resets progress to 0.
		Assert.True(missions.IsFailed(user, maxBet));
		missions.StartMission(maxBet);
		Assert.Equal(0, missions.GetProgress(user, maxBet));

		// Free-spin winnings: nothing in the base game, up to the goal in free spins.
		Mission freeSpinWins = stage.Missions[1];
		missions.StartMission(freeSpinWins);
		string[][] noIdols = { new[] { "A", "K", "Q" } };
		missions.OnSpinResult(SpinShowing(noIdols, 300), temple, null, false);
		Assert.Equal(0, missions.GetProgress(user, freeSpinWins));
		missions.OnSpinResult(SpinShowing(noIdols, 300), temple, null, true);
		missions.OnSpinResult(SpinShowing(noIdols, 300), temple, null, true);
		// The base-game 300 is ignored. The two free-spin wins add to 600, but progress stops at
		// the goal of 500.
		Assert.Equal(500, missions.GetProgress(user, freeSpinWins));
		Assert.True(missions.IsReadyToComplete(user, freeSpinWins));

		// Symbols: on winning lines each cell once; otherwise every Idol on the reels but the disabled cells.
		string[][] idols = { new[] { "Idol", "Idol", "A" }, new[] { "Idol", "K", "Idol" }, new[] { "Q", "Idol", "J" } };
		SymbolWithPosition[] line1 = { Cell("Idol", 0, 1), Cell("Idol", 1, 0), Cell("Wild", 2, 0) };
		SymbolWithPosition[] line2 = { Cell("Idol", 0, 1), Cell("Idol", 1, 2), Cell("Idol", 2, 1) };
		Mission onWins = stage.Missions[2];
		missions.StartMission(onWins);
		missions.OnSpinResult(SpinShowing(idols, 50, line1, line2), temple, null, false);
		// The distinct Idol cells on the two lines are (0,1), (1,0), (1,2) and (2,1), which makes
		// 4. The shared (0,1) counts once and the Wild counts not at all.
		Assert.Equal(4, missions.GetProgress(user, onWins));
		Mission onReels = Stage.ParseStages(Json(
			"[{'ID':8,'Title':'T','Description':'D','Type':'Hard','PathData':[],'Missions':[" +
			" {'Type':'CollectSymbols','Machine':'TempleGates','Bets':[100],'Goal':10,'Symbol':'Idol'}]}]"))[0].Missions[0];
		missions.StartMission(onReels);
		temple.Paylines[0].DisabledMask = MachineMask.Create(5, 3);
		temple.Paylines[0].DisabledMask[1][2] = true;
		missions.OnSpinResult(SpinShowing(idols, 0), temple, null, false);
		// The grid holds 5 Idols. The cell at reel 1, row 2 is disabled in payline 0's 5x3 mask,
		// which leaves 4.
		Assert.Equal(4, missions.GetProgress(user, onReels));
	}

	[Fact]
	public void StagesOpenInOrderAndOnlyACompletedMissionPaysItsStage()
	{
		User user = NewPlayer();
		StageManager stages = StageManager.Instance;
		stages.SetStages(Stage.ParseStages(Json(
			"[{'ID':3,'Title':'C','Description':'','Type':'MachineUnlock','PathData':[],'Missions':[{'Type':'Spin','Machine':'TempleGates','Bets':[100],'Goal':1}]}," +
			" {'ID':1,'Title':'A','Description':'','Type':'Basic','PathData':[],'Rewards':[{'Name':'Credits','Count':5000},{'Name':'Energy','Count':3}]," +
			"  'Missions':[{'Type':'Spin','Machine':'ClassicSevens','Bets':[100],'Goal':2}]}," +
			" {'ID':2,'Title':'B','Description':'','Type':'Hard','PathData':[],'Rewards':[{'Name':'Credits','Count':9000}]," +
			"  'Missions':[{'Type':'Spin','Machine':'ClassicSevens','Bets':[100],'Goal':1}]}]")));
		// Stages are ordered by ID whatever their JSON order, and the lowest ID is the active one.
		// A stage not yet reached is in state Unknown.
		Assert.Equal(new[] { 1, 2, 3 }, stages.Stages.Select(st => st.ID));
		Assert.Equal(1, stages.GetActiveStage().ID);
		Assert.Equal(Stage.StageState.Unknown, stages.GetCurrentState(stages.StagesByID[2]));

		MissionManager missions = MissionManager.Instance;
		Mission first = stages.StagesByID[1].Missions[0];
		missions.StartMission(first);
		missions.OnBet(100, "ClassicSevens", false, false);
		double credits = user.Credits;
		missions.CompleteActiveMission();
		Assert.Equal(Stage.StageState.Active, stages.GetCurrentState(stages.StagesByID[1]));
		// After one of the goal's two spins, completing does not finish the mission. The stage
		// stays Active and pays nothing.
		Assert.Equal(credits, user.Credits);

		missions.OnBet(100, "ClassicSevens", false, false);
		missions.CompleteActiveMission();
		Assert.Equal(Stage.StageState.Completed, stages.GetCurrentState(stages.StagesByID[1]));
		// The second spin reaches the goal. Stage 1 completes, pays its 5000 credits and 3 Energy,
		// and stage 2 becomes active.
		Assert.Equal(credits + 5000, user.Credits);
		Assert.Equal(3, user.GetResource("Energy").Count);
		Assert.Same(first, missions.LastCompletedMission);
		Assert.Equal(2, stages.GetActiveStage().ID);

		// Skipping ahead completes the stages before the target without their rewards.
		stages.SkipToStage(3, false);
		Assert.Equal(Stage.StageState.Completed, stages.GetCurrentState(stages.StagesByID[2]));
		Assert.Equal(3, stages.GetActiveStage().ID);
		Assert.Equal(credits + 5000, user.Credits);
	}

	static Challenge ParseChallenge(string json)
	{
		// The object is wrapped in an array for Json. Single throws unless exactly one challenge
		// is parsed.
		return Challenge.ParseChallenges(Json("[" + json + "]")).Single();
	}

	[Fact]
	public void SpinResultsFeedBigWinStreakAndWinningsChallengesByTheirOwnRules()
	{
		User user = NewPlayer();
		ChallengeManager challenges = ChallengeManager.Instance;
		SlotConfig temple = TempleGates();
		challenges.OnEnterMachine("TempleGates");
		Func<double, Engine.Spin> win = credits => SpinShowing(new string[0][], credits);
		Func<Challenge, double> progress = ch => challenges.GetProgress(user, ch);
		string common = "'Title':'{0}','Target':'All Games','ChallengeName':'C','TargetMachines':['All'],'Goals':[3],'Rewards':[{'Name':'Credits','Count':1}]";

		// A big win is a win of at least the challenge's threshold in bets, else the machine's.
		Challenge ownThreshold = ParseChallenge("{'Key':'Big','Type':'BigWin','BigWinThreshold':5," + common + "}");
		Challenge machineThreshold = ParseChallenge("{'Key':'Big2','Type':'BigWin'," + common + "}");
		foreach (Challenge ch in new[] { ownThreshold, machineThreshold })
		{
			challenges.SetChallenges(new List<Challenge> { ch }, true);
			challenges.OnBet(100);
			challenges.OnSpinResult(win(499), temple);
			challenges.OnSpinResult(win(500), temple);
			challenges.OnSpinResult(win(temple.BigWinThreshold * 100), temple);
		}
		// The own threshold is 5 bets of 100, so 499 misses while 500 and the machine-threshold
		// win both count, giving 2. With the machine's threshold only the last win counts, giving
		// 1.
		Assert.Equal(2, progress(ownThreshold));
		Assert.Equal(1, progress(machineThreshold));

		// A streak counts once it is long enough, and starts again after it counts.
		Challenge winStreak = ParseChallenge("{'Key':'Hot','Type':'WinStreak','StreakLength':2," + common + "}");
		challenges.SetChallenges(new List<Challenge> { winStreak }, true);
		foreach (double credits in new[] { 0.0, 10, 10, 10, 0, 10 })
		{
			challenges.OnSpinResult(win(credits), temple);
		}
		// With length 2, the wins 10,10 count once and the streak restarts. Then 10, a loss and 10
		// never reach 2 again, so the total is 1.
		Assert.Equal(1, progress(winStreak));
		Challenge loseStreak = ParseChallenge("{'Key':'Cold','Type':'LoseStreak','StreakLength':2," + common + "}");
		challenges.SetChallenges(new List<Challenge> { loseStreak }, true);
		foreach (double credits in new[] { 0.0, 0, 0, 0, 0 })
		{
			challenges.OnSpinResult(win(credits), temple);
		}
		// Five losses make two full pairs and one loss left over, so the total is 2.
		Assert.Equal(2, progress(loseStreak));

		// Winnings add the credits won; the challenge completes at its goal and waits to be redeemed.
		Challenge winnings = ParseChallenge("{'Key':'Rich','Type':'Winnings','Title':'{0}','Target':'All','ChallengeName':'R','Goals':[1000],'Rewards':[{'Name':'Credits','Count':7}]}");
		challenges.SetChallenges(new List<Challenge> { winnings }, true);
		var completed = new List<Challenge>();
		challenges.OnChallengeCompleted += completed.Add;
		challenges.OnSpinResult(win(600.4), temple);
		challenges.OnSpinResult(win(450), temple);
		// 600.4 + 450 gives progress 1050, past the goal of 1000 and without the .4. The
		// completion event fires once, and the challenge stays active until it is redeemed.
		Assert.Equal(1050, progress(winnings));
		Assert.Equal(new[] { winnings }, completed);
		Assert.Same(winnings, challenges.ActiveChallenge);
	}

	[Fact]
	public void DailyChallengesCountBetsHourlyBonusesAndPurchasesAndTheDailyPrizeIsPaidOnce()
	{
		BootToLobby();
		User user = UserManager.Instance.User;
		UserManager.Instance.SetExperimentOverrideAdmin("DailyChallenges", 1);
		ChallengeManager challenges = ChallengeManager.Instance;
		Assert.Equal(new[] { "DailySpins", "DailyWinnings", "DailyHourly", "DailyPurchase" }, challenges.ActiveChallenges.Select(c => c.Key));
		Func<string, double> progress = key => challenges.GetProgress(user, challenges.GetChallenges().Single(c => c.Key == key));

		for (int i = 0; i < 30; i++)
		{
			challenges.OnBet(100, UI);
		}
		for (int i = 0; i < 3; i++)
		{
			challenges.OnCollectHourly();
		}
		// Bets count only for DailySpins and collections only for DailyHourly. DailyWinnings stays
		// at 0 because no spin result is given.
		Assert.Equal(new[] { 30.0, 0, 3, 0 }, new[] { "DailySpins", "DailyWinnings", "DailyHourly", "DailyPurchase" }.Select(progress));
		challenges.UpdatePurchaseChallenge(UI, user, true);
		Assert.Equal(3, challenges.GetCompletedRepeatableChallenges(user));

		// The lobby's challenge button opens the daily list: three done pays the daily prize, once.
		UI.DialogManager.CloseAllDialogs();
		double credits = user.Credits;
		GameHost.Click("LobbyOrthoLogic/ChallengeButton");
		EngineHost.RunFrames(5);
		TimedChallengeDialogDaily daily = Dialog<TimedChallengeDialogDaily>();
		// Spins, hourly and purchase are done and winnings is not. The three done pay
		// DailyChallengePrize when the list opens and set the DailyCompleted flag.
		Assert.Equal(new[] { true, false, true, true }, daily.CheckMarks.Select(c => c.activeSelf));
		Assert.Equal("3/3", daily.DailyTotalBarValue.text);
		Assert.Equal(credits + GameConfig.Instance.ManagedGameConfig.DailyChallengePrize, user.Credits);
		Assert.True(user.HasFlag("DailyCompleted"));
		daily.Close();
		EngineHost.RunFrames(5);
		challenges.OnBet(100, UI);
		GameHost.Click("LobbyOrthoLogic/ChallengeButton");
		EngineHost.RunFrames(5);
		// After the prize is paid, the button does not reopen the daily list and pays nothing
		// more.
		Assert.Null(Dialog<TimedChallengeDialogDaily>());
		Assert.Equal(credits + GameConfig.Instance.ManagedGameConfig.DailyChallengePrize, user.Credits);
	}

	[Fact]
	public void ChallengeDialogV2ShowsTheBadgesAndReopensWithoutPayingTwice()
	{
		BootToLobby();
		User user = UserManager.Instance.User;
		UserManager.Instance.SetExperimentOverrideAdmin("ChallengesV2UI", 1);
		ChallengeManager challenges = ChallengeManager.Instance;
		Challenge sprint = challenges.ActiveChallenge;
		for (int i = 0; i < 50; i++)
		{
			challenges.OnBet(100, UI);
		}
		// The 50 bets complete the sprint. The dialog is opened for completion and counts one
		// badge earned.
		challenges.InitChallengeDialog(UI, sprint, "completion");
		EngineHost.RunFrames(5);
		TimedChallengeDialogV2 dialog = Dialog<TimedChallengeDialogV2>();
		Assert.Equal("'Spin Sprint' Challenge", dialog.ChallengeTitleText.text);
		Assert.Equal("1 Badges Earned", dialog.BadgeEarned.text);

		// "See more" collects the reward and shows the badge book; closing it brings the challenge back.
		double credits = user.Credits;
		GameHost.Click("TimedChallengeDialogV2(Clone)/SeeMoreButton");
		EngineHost.RunFrames(5);
		BadgeUIDialog badges = Dialog<BadgeUIDialog>();
		Assert.Equal(credits + 25000, user.Credits);
		BadgeUIItem badge = badges.ScrollingPanel.GetComponentsInChildren<BadgeUIItem>().Single();
		// The badge's finish date is today's UTC date as MM/dd/yy.
		Assert.Equal(DateTime.UtcNow.ToString("MM/dd/yy"), badge.FinishedDateText.text);
		Assert.False(badges.ComingSoonText.gameObject.activeSelf);
		GameHost.Click("BadgeUIDialog(Clone)/CloseButton");
		EngineHost.RunFrames(5);
		Assert.NotNull(Dialog<TimedChallengeDialogV2>());
		GameHost.Click("TimedChallengeDialogV2(Clone)/OkButton");
		EngineHost.RunFrames(5);
		// OK after "See more" pays nothing more, and the challenge is counted once.
		Assert.Equal(credits + 25000, user.Credits);
		Assert.Equal(1, user.Stats.ChallengesCompleted);
	}

	[Fact]
	public void GhostTournamentPlayerIsCreatedOnceAndOnlyFacebookRunsAreUploaded()
	{
		BootToLobby();
		User user = UserManager.Instance.User;
		TournamentManger manager = PersistedLogicManager.Instance.TournamentManger;
		Func<int> players = () => Parse.ParseServer.Find("TournamentPlayer").Count(p => (string)p["gameUserId"] == user.UserID);
		string name = user.TournamentCollection.UserPlayer.Name;
		Assert.Equal(1, players());
		user.TournamentCollection.UserPlayer = null;
		manager.GetPlayer();
		// With the stored player cleared, GetPlayer gets back the one with the same name and adds
		// no second record.
		Assert.True(EngineHost.RunUntil(() => user.TournamentCollection.UserPlayer != null, 300));
		Assert.Equal(name, user.TournamentCollection.UserPlayer.Name);
		Assert.Equal(1, players());

		// The bet picks the tournament; a run that scored is counted and the next one asked for after the delay.
		Assert.Equal(new[] { "Global500", "Global5000", "Global100000" }, new[] { 500.0, 5000, 5001 }.Select(bet =>
		{
			user.BetAmount = bet;
			return TournamentManger.GenerateTournamentName();
		}));
		user.BetAmount = 100;
		manager.RequestTournament("ClassicSevens");
		EngineHost.RunFrames(5);
		user.RecordSpin("Global500", 100, 250, false);
		int runs = Parse.ParseServer.Find("TournamentRun").Count;
		manager.CompleteTournament("Global500", 30);
		EngineHost.RunFrames(5);
		Assert.Equal(1, user.TournamentCollection.TournamentsPlayed);
		// The run is counted as played but adds no TournamentRun record. The next tournament
		// starts 25 to 30 seconds ahead.
		Assert.Equal(runs, Parse.ParseServer.Find("TournamentRun").Count);
		Assert.InRange((user.GetTournamentForMachine("Global500").StartTime - DateTime.UtcNow).TotalSeconds, 25, 30);
	}

	[Fact]
	public void LiveTournamentScoresOnlyBetsInItsRangeAndIgnoresAnOverlargePrize()
	{
		BootToLobbyWithLiveTournaments();
		User user = UserManager.Instance.User;
		TournamentServer.AddTournament("Whale", 100, 1000, 20, 5, 0, 2000000000, new[] { 1f });
		EngineHost.RunFrames(2);
		YoloTournamentWindow window = UnityEngine.Object.Instantiate(UI.YoloTournamentWindowPrefab);
		window.gameObject.SetActive(true);
		EngineHost.RunFrames(5);
		RTTournamentManager.Instance.TryPostResults(5000, 900);
		RTTournamentManager.Instance.TryPostResults(200, 300);
		EngineHost.RunFrames(5);
		// The bet of 5000 is outside the tournament's bet range, so only the 300 from the bet of
		// 200 is scored.
		Assert.Equal("300", window.PlayerContainer1.PointsValue.text);
		Assert.Equal("1", window.PlayerAmount.text);

		var events = new List<string>();
		// The hook records the name of every logged stats event.
		StatsManager.Instance.LogEventHook = (name, parameters) => events.Add(name);
		double credits = user.Credits;
		Assert.True(EngineHost.RunUntil(() => window.WinnersPanel.gameObject.activeSelf, 30 * 30));
		Assert.Equal("1st", window.RankValue.text);
		Assert.Equal(credits, user.Credits);
		// Finishing first pays nothing from the 2,000,000,000 prize and logs the ignored grant
		// instead.
		Assert.Contains("Tournament_rt_grant_ignored", events);
	}

	[Fact]
	public void AnUnrankedPlayerSeesLastWeeksSummaryOnceAndAnOverlargeJackpotIsNotPaid()
	{
		BootToLobbyWithLiveTournaments();
		User user = UserManager.Instance.User;
		TournamentServer.WeeklyPositionPayouts = new long[] { 500000, 250000, 100000 };
		TournamentServer.ReportScore("p1", "Ann", null, 1, 500, 40000);
		TournamentServer.AdvanceClock(7 * 24 * 3600);
		EngineHost.RunFrames(2);

		GameHost.Click("WeeklyLeaders/WeeklyLeadersButton");
		EngineHost.RunFrames(10);
		LeadersSummaryDialog summary = Dialog<LeadersSummaryDialog>();
		// The player posted no score last week, so the summary shows Unranked with an OK button.
		// Later clicks go straight to the standings.
		Assert.Equal("Unranked", summary.PlayerRank.text);
		Assert.Equal("OK", summary.OKButton.GetComponent<GenericButton>().Content.GetComponent<tk2dTextMesh>().text);
		GameHost.Click("LeadersSummaryDialog(Clone)/OKButton");
		EngineHost.RunFrames(10);
		Assert.NotNull(Dialog<WeeklyLeadersDialog>());
		GameHost.Click("LeadersDialog(Clone)/CloseButton");
		EngineHost.RunFrames(10);
		GameHost.Click("WeeklyLeaders/WeeklyLeadersButton");
		EngineHost.RunFrames(10);
		Assert.NotNull(Dialog<WeeklyLeadersDialog>());
		GameHost.Click("LeadersDialog(Clone)/CloseButton");
		EngineHost.RunFrames(10);

		// Next week the player was first, but a jackpot over 100,000,000 is never credited.
		TournamentServer.WeeklyJackpotPrize = 200000000;
		// The score of 90,000 puts the player first for the week that the clock then ends.
		RTTournamentManager.Instance.TryPostResults(100, 90000);
		TournamentServer.AdvanceClock(7 * 24 * 3600);
		EngineHost.RunFrames(2);
		double credits = user.Credits;
		GameHost.Click("WeeklyLeaders/WeeklyLeadersButton");
		EngineHost.RunFrames(10);
		Assert.NotNull(Dialog<LeadersJackpotDialog>());
		GameHost.Click("LeadersJackpotDialog(Clone)/OKButton");
		EngineHost.RunFrames(10);
		Assert.Equal(credits, user.Credits);
		GameHost.Click("LeadersSummaryDialog(Clone)/OKButton");
		EngineHost.RunFrames(10);
		// The jackpot OK pays nothing, while the summary's first-place payout of 500,000 is still
		// paid.
		Assert.Equal(credits + 500000, user.Credits);
	}

	[Fact]
	public void FreePlayOffersTheUnlockStagesMachinesOnceTheirStageIsReached()
	{
		BootToLobby();
		GameHost.Click("LobbyMissionLogic/FreePlayButton");
		EngineHost.RunFrames(5);
		MissionSelectWidget widget = Dialog<MissionFreePlayDialog>().GetComponentsInChildren<MissionSelectWidget>().Single();
		Assert.Equal("TempleGates_Framed", widget.MachineImage.CurrentSprite.name);
		Assert.True(widget.LockIcon.gameObject.activeSelf);
		GameHost.Click("MissionFreePlayDialog(Clone)/Widgets/MissionSelectWidget(Clone)/SelectButton");
		EngineHost.RunFrames(30);
		// A locked machine's select button keeps the player in the lobby.
		Assert.Equal("LobbyLoader", EngineHost.SceneName);
		GameHost.Click("MissionFreePlayDialog(Clone)/CloseButton");
		EngineHost.RunFrames(5);

		StageManager.Instance.SkipToStage(3, false);
		GameHost.Click("LobbyMissionLogic/FreePlayButton");
		EngineHost.RunFrames(5);
		Assert.False(Dialog<MissionFreePlayDialog>().GetComponentInChildren<MissionSelectWidget>().LockIcon.gameObject.activeSelf);
		GameHost.Click("MissionFreePlayDialog(Clone)/Widgets/MissionSelectWidget(Clone)/SelectButton");
		SimpleMachineRoot root = null;
		Assert.True(EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null, 600));
		Assert.Equal("TempleGates", root.MachineName);
		// After the skip to stage 3 the machine is unlocked. Selecting it enters TempleGates with
		// no mission active.
		Assert.Null(MissionManager.Instance.ActiveMission);
	}
}
