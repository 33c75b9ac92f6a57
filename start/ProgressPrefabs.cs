/*
 * Registers builders for the mission, challenge, tournament and weekly-leader prefabs, and builds
 * two scene pieces on request: the lobby's mission logic and the persistent UI's tournament panel.
 * Each builder fills the lists and arrays its component reads, using fixed counts through Child,
 * Cards and Button, for example five standing cards or three top ranks. Objects that other objects
 * refer to are loaded with Resources.Load under the names Register gives them, so Register must
 * run first. Some components are passed to EngineHost.Wire, but only after their children exist.
 */
using System.Collections.Generic;
using UnityEngine;

// The prefabs and scene pieces of missions, challenges, tournaments and weekly leaders that blank placeholders
// can't give: lists and arrays the dialogs index, prefabs they instantiate, the tournament panels' tabs.
public static class ProgressPrefabs
{
	public static void Register()
	{
		// Both mission dialogs share MissionDialog, and its constraint requires
		// MissionCompleteDialog to be a MissionSelectDialog.
		EngineHost.RegisterPrefab("MissionSelectDialog", () => MissionDialog<MissionSelectDialog>("MissionSelectDialog").gameObject);
		EngineHost.RegisterPrefab("MissionCompleteDialog", () => MissionDialog<MissionCompleteDialog>("MissionCompleteDialog").gameObject);
		EngineHost.RegisterPrefab("MissionFreePlayDialog", MissionFreePlayDialog);
		EngineHost.RegisterPrefab("LobbyMap/StageCard", StageCard);
		EngineHost.RegisterPrefab("TimedChallengeDialogDaily", TimedChallengeDialogDaily);
		// The player card prefab is a bare object with just that component.
		EngineHost.RegisterPrefab("Tournament/TournamentPlayerCard", () => new GameObject("TournamentPlayerCard", typeof(TournamentPlayerCard)));
		EngineHost.RegisterPrefab("Tournament/YoloTournamentWindow", YoloTournamentWindow);
		EngineHost.RegisterPrefab("LeadersJackpotDialog", LeadersJackpotDialog);
		EngineHost.RegisterPrefab("LeadersSummaryDialog", LeadersSummaryDialog);
		EngineHost.RegisterPrefab("LeadersDialog", LeadersDialog);
	}

	// The lobby's campaign map.
	public static void LobbyObjects()
	{
		// The object stays inactive while its component is added, given its prefab and wired. It
		// is only activated after that, and it has no parent.
		GameObject missions = Inactive("LobbyMissionLogic", null);
		LobbyMissionLogic logic = missions.AddComponent<LobbyMissionLogic>();
		logic.StageCardPrefab = Resources.Load<StageCard>("LobbyMap/StageCard");
		EngineHost.Wire(logic);
		missions.SetActive(true);
	}

	// The persistent UI's tournament panel (machines hide and show it whole: PreFSWheelBonus, ShowMachineUIScript)
	// with the ghost tournament window (a machine activates it) and the live one's prefab.
	public static void TournamentWindows(UILogic ui)
	{
		// The panel is a child of the UI, and the window sits inactive inside it.
		GameObject panel = new GameObject("TournamentPanel");
		panel.transform.SetParent(ui.transform, false);
		GameObject go = Inactive("TournamentWindow", panel.transform);
		TournamentWindow window = go.AddComponent<TournamentWindow>();
		window.TournamentPlayerCardPrefab = Resources.Load<GameObject>("Tournament/TournamentPlayerCard");
		window.WindowScreen = MoreInfoWindow(go.transform);
		// The true argument includes inactive objects. This is needed because the whole window,
		// with its more-info screen, is still inactive here.
		foreach (Component c in go.GetComponentsInChildren<Component>(true))
		{
			EngineHost.Wire(c);
		}
		ui.TournamentWindow = window;
		ui.YoloTournamentWindowPrefab = Resources.Load<YoloTournamentWindow>("Tournament/YoloTournamentWindow");
	}

	static T MissionDialog<T>(string name) where T : MissionSelectDialog
	{
		T dialog = new GameObject(name).AddComponent<T>();
		dialog.MissionSelectWidgetRoot = Child<Transform>(dialog.gameObject, "Widgets");
		// Each dialog gets its own widget, built as a separate root object rather than parented to
		// the dialog.
		dialog.MissionSelectWidgetPrefab = MissionSelectWidget();
		dialog.WidgetMargin = 10;
		return dialog;
	}

	/// <summary>
	/// This builds the same layout as MissionDialog on a MissionFreePlayDialog.
	/// </summary>
	static GameObject MissionFreePlayDialog()
	{
		MissionFreePlayDialog dialog = new GameObject("MissionFreePlayDialog").AddComponent<MissionFreePlayDialog>();
		dialog.MissionSelectWidgetRoot = Child<Transform>(dialog.gameObject, "Widgets");
		dialog.MissionSelectWidgetPrefab = MissionSelectWidget();
		dialog.WidgetMargin = 10;
		return dialog.gameObject;
	}

	// A mission (or machine) button: SelectButton's collider gives the widget's width.
	static GameObject MissionSelectWidget()
	{
		MissionSelectWidget widget = new GameObject("MissionSelectWidget").AddComponent<MissionSelectWidget>();
		widget.SelectButton = Child<tk2dUIItem>(widget.gameObject, "SelectButton");
		// The collider is 200 by 260 units.
		widget.SelectButton.gameObject.AddComponent<BoxCollider>().size = new Vector3(200, 260, 1);
		EngineHost.Wire(widget);
		return widget.gameObject;
	}

	// One pin of the campaign map: its state objects follow Stage.StageState (Unknown, Active, Completed).
	static GameObject StageCard()
	{
		// The card is built with tk2dUIItem and BoxCollider already on the object. Each state
		// label shows its own state word and starts hidden. MachineSprites starts empty and
		// SlowReveal is off.
		StageCard card = new GameObject("StageCard", typeof(tk2dUIItem), typeof(BoxCollider)).AddComponent<StageCard>();
		card.Titles = new List<tk2dTextMesh> { Child<tk2dTextMesh>(card.gameObject, "Title") };
		card.StateObjects = new List<GameObject>();
		foreach (string state in new[] { "Locked", "Play", "Completed" })
		{
			tk2dTextMesh label = Child<tk2dTextMesh>(card.gameObject, "State" + state);
			label.text = state;
			label.gameObject.SetActive(false);
			card.StateObjects.Add(label.gameObject);
		}
		card.MachineSprites = new List<tk2dSprite>();
		card.SlowReveal = false;
		return card.gameObject;
	}

	// One row per repeatable challenge of the config.
	static GameObject TimedChallengeDialogDaily()
	{
		TimedChallengeDialogDaily dialog = new GameObject("TimedChallengeDialogDaily").AddComponent<TimedChallengeDialogDaily>();
		dialog.ChallengesGUI = new List<GameObject>();
		dialog.CheckMarks = new List<GameObject>();
		dialog.InfoBtns = new List<tk2dUIItem>();
		dialog.ProgressBars = new List<tk2dSlicedSprite>();
		dialog.RewardValueTexts = new List<tk2dTextMesh>();
		dialog.BarValueTexts = new List<tk2dTextMesh>();
		dialog.Dimmers = new List<GameObject>();
		// Each of the four rows adds one entry to every list, so index i in every list belongs to
		// row Challenge(i + 1).
		for (int i = 0; i < 4; i++)
		{
			GameObject row = Child<Transform>(dialog.gameObject, "Challenge" + (i + 1)).gameObject;
			Child<tk2dTextMesh>(row, "Text");
			dialog.ChallengesGUI.Add(row);
			dialog.CheckMarks.Add(Child<Transform>(row, "CheckMark").gameObject);
			dialog.InfoBtns.Add(Child<tk2dUIItem>(row, "InfoButton"));
			dialog.ProgressBars.Add(Child<tk2dSlicedSprite>(row, "ProgressBar"));
			dialog.RewardValueTexts.Add(Child<tk2dTextMesh>(row, "Reward"));
			dialog.BarValueTexts.Add(Child<tk2dTextMesh>(row, "Progress"));
			dialog.Dimmers.Add(Child<Transform>(row, "Dimmer").gameObject);
		}
		return dialog.gameObject;
	}

	// The live tournament panel: three ladder cards, the winners panel's cards and the more-info tabs.
	static GameObject YoloTournamentWindow()
	{
		YoloTournamentWindow window = new GameObject("YoloTournamentWindow").AddComponent<YoloTournamentWindow>();
		window.WindowScreen = MoreInfoWindow(window.transform);
		// The winners panel has three cards, Winner1 to Winner3.
		YoloTournamentWinners winners = Child<YoloTournamentWinners>(window.gameObject, "WinnersPanel");
		winners.Cards = new YoloTournamentPlayerCard[3];
		for (int i = 0; i < winners.Cards.Length; i++)
		{
			winners.Cards[i] = Child<YoloTournamentPlayerCard>(winners.gameObject, "Winner" + (i + 1));
		}
		window.WinnersPanel = winners;
		window.FakeCardCollectionData = FakePlayers(window.gameObject);
		return window.gameObject;
	}

	// Current / History / Rules tabs with the prize, stats and history lines they fill.
	static TournamentMoreInfoWindow MoreInfoWindow(Transform parent)
	{
		// The three tabs are kept in Current, History, Rules order. The current page gets five
		// cards each for standings, prizes and stats. The history page gets five lines and the
		// rules page gets three pages.
		TournamentMoreInfoWindow info = Child<TournamentMoreInfoWindow>(parent.gameObject, "WindowScreen");
		info.TabSet = Child<TabSet>(info.gameObject, "TabSet");
		info.TabSet.Tabs = new List<Tab>();
		foreach (string name in new[] { "CurrentTab", "HistoryTab", "RulesTab" })
		{
			info.TabSet.Tabs.Add(Child<Tab>(info.TabSet.gameObject, name));
		}
		info.CurrentPage = Child<Transform>(info.gameObject, "CurrentPage").gameObject;
		info.TournamentStandingCards = Cards<TournamentStandingCard>(info.CurrentPage, "Standing", 5);
		info.PositionPrizeCards = Cards<TournamentInfoLines>(info.CurrentPage, "Prize", 5);
		info.StatsCards = Cards<TournamentInfoLines>(info.CurrentPage, "Stats", 5);
		info.HistoryPage = Child<Transform>(info.gameObject, "HistoryPage").gameObject;
		info.HistoryLines = Cards<TournamentInfoLines>(info.HistoryPage, "History", 5);
		info.RulesPage = Child<Transform>(info.gameObject, "RulesPage").gameObject;
		info.RulePages = new List<GameObject>();
		for (int i = 0; i < 3; i++)
		{
			info.RulePages.Add(Child<Transform>(info.RulesPage, "Rule" + (i + 1)).gameObject);
		}
		return info;
	}

	static GameObject LeadersJackpotDialog()
	{
		LeadersJackpotDialog dialog = new GameObject("LeadersJackpotDialog").AddComponent<LeadersJackpotDialog>();
		dialog.OKButton = Button(dialog.gameObject, "OKButton");
		return dialog.gameObject;
	}

	static GameObject LeadersSummaryDialog()
	{
		LeadersSummaryDialog dialog = new GameObject("LeadersSummaryDialog").AddComponent<LeadersSummaryDialog>();
		dialog.OKButton = Button(dialog.gameObject, "OKButton");
		// Cards builds lists, and ToArray turns them into the arrays these dialogs hold.
		dialog.TopRanks = Cards<LeadersPlayerCard>(dialog.gameObject, "Rank", 3).ToArray();
		dialog.TopPrizes = Cards<tk2dTextMesh>(dialog.gameObject, "TopPrize", 3).ToArray();
		dialog.FakeCardCollectionData = FakePlayers(dialog.gameObject);
		return dialog.gameObject;
	}

	// Top three, the player's neighbours and the prize table.
	static GameObject LeadersDialog()
	{
		WeeklyLeadersDialog dialog = new GameObject("LeadersDialog").AddComponent<WeeklyLeadersDialog>();
		dialog.NeighborsPage = Child<Transform>(dialog.gameObject, "NeighborsPage");
		dialog.Top3 = Child<Transform>(dialog.gameObject, "Top3");
		dialog.TopRanks = Cards<LeadersPlayerCard>(dialog.Top3.gameObject, "Rank", 3).ToArray();
		dialog.Neighbors = Cards<LeadersPlayerCard>(dialog.NeighborsPage.gameObject, "Neighbor", 5).ToArray();
		dialog.InfoPage = Child<Transform>(dialog.gameObject, "InfoPage");
		dialog.TopPrizes = Cards<tk2dTextMesh>(dialog.InfoPage.gameObject, "TopPrize", 3).ToArray();
		// Besides the three top prizes, the info page has two range prize texts.
		dialog.InfoPrizeRanges = Cards<tk2dTextMesh>(dialog.InfoPage.gameObject, "RangePrize", 2).ToArray();
		dialog.FakeCardCollectionData = FakePlayers(dialog.gameObject);
		return dialog.gameObject;
	}

	// The art of players without a Facebook picture.
	static tk2dSpriteCollectionData FakePlayers(GameObject parent)
	{
		tk2dSpriteCollectionData icons = Child<tk2dSpriteCollectionData>(parent, "FakePlayerIcons");
		// Eight definitions are made, named fake_player_1 to fake_player_8, and only their names
		// are set.
		icons.spriteDefinitions = new tk2dSpriteDefinition[8];
		for (int i = 0; i < icons.spriteDefinitions.Length; i++)
		{
			icons.spriteDefinitions[i] = new tk2dSpriteDefinition { name = "fake_player_" + (i + 1) };
		}
		return icons;
	}

	static tk2dUIItem Button(GameObject parent, string name)
	{
		tk2dUIItem item = Child<tk2dUIItem>(parent, name);
		// A button is a tk2dUIItem with a GenericButton whose Content is a "Content" text-mesh
		// child.
		GenericButton button = item.gameObject.AddComponent<GenericButton>();
		button.Content = Child<tk2dTextMesh>(item.gameObject, "Content").gameObject;
		return item;
	}

	/// <summary>
	/// Cards are named with a 1-based index, for example Rank1 to Rank3 for count 3.
	/// </summary>
	static List<T> Cards<T>(GameObject parent, string name, int count) where T : Component
	{
		List<T> cards = new List<T>();
		for (int i = 0; i < count; i++)
		{
			cards.Add(Child<T>(parent, name + (i + 1)));
		}
		return cards;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		// A GameObject always has its Transform, so for T = Transform the existing one is
		// returned. Child<Transform> therefore just makes a plain named child.
		return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
	}

	static GameObject Inactive(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// The object is deactivated before it is parented. With a null parent it stays at the
		// root.
		go.SetActive(false);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}
}
