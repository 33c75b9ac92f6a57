/*
 * Builds the lobby scene and registers the prefab factories the lobby loads. Register reads the
 * "Bundles" text resource once and registers one lobby-card factory per bundle name, then the
 * fly-up text, the experience badge and four carousel banners. Build follows one pattern
 * throughout: it creates a GameObject inactive, adds components and fills the fields it knows,
 * passes every component to EngineHost.Wire, and only then activates the object. As a result,
 * Unity's Awake and OnEnable run on wired fields. After the lobby logic is wired, the map,
 * ProgressPrefabs and EngagementPrefabs add their objects, and EngagementPrefabs reads fields that
 * wiring has filled.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

// The lobby scene ("LobbyLoader"): LobbyOrthoLogic with the components that find it on its object
// (HighRollerLobbyLogic, VIPLobbyLogic, PurchaseUILogic), the feature buttons, the daily bonus panel and the
// map, and the prefabs the lobby loads: the machines' lobby cards and the carousel banners.
public static class LobbyScene
{
	public static void Register()
	{
		EngineHost.RegisterScene("LobbyLoader", Build);
		// each machine of the bundles data has its card "LobbyCards/<Name>LobbyCard"
		foreach (JToken bundle in JObject.Parse(Resources.Load<TextAsset>("Bundles").text)["Bundles"])
		{
			string name = (string)bundle["Name"];
			// name is declared inside the loop body, so each lambda keeps its own bundle name; a
			// bundle named X registers "LobbyCards/XLobbyCard".
			EngineHost.RegisterPrefab("LobbyCards/" + name + "LobbyCard", () => LobbyCardPrefab(name));
		}
		EngineHost.RegisterPrefab("Lobby/FlyupText", FlyupTextPrefab);
		EngineHost.RegisterPrefab("DialogPrefabs/ExpBadge", () => new GameObject("ExpBadge").AddComponent<ExpBadge>().gameObject);
		EngineHost.RegisterPrefab("CarouselPrefabs/MachineBanner", () => Banner<MachineCarouselLogic>("MachineBanner").gameObject);
		EngineHost.RegisterPrefab("CarouselPrefabs/ChallengeBanner", () => Banner<ChallengesCarouselLogic>("ChallengeBanner").gameObject);
		EngineHost.RegisterPrefab("CarouselPrefabs/PurchaseBanner", () => Banner<PurchaseCarouselLogic>("PurchaseBanner").gameObject);
		EngineHost.RegisterPrefab("CarouselPrefabs/SaleBanner", () => Banner<SaleLobbyLogic>("SaleBanner").gameObject);
	}

	static void Build()
	{
		Scenes.CreateCamera().gameObject.AddComponent<tk2dCamera>();

		// Starting inactive delays the components' Awake until WireAndActivate has wired them.
		GameObject lobby = Inactive("LobbyOrthoLogic");
		LobbyOrthoLogic logic = lobby.AddComponent<LobbyOrthoLogic>();
		HighRollerLobbyLogic highRoller = lobby.AddComponent<HighRollerLobbyLogic>();
		highRoller.HighRollerButton = Child<tk2dUIItem>(lobby, "HighRollerButton");
		Child<tk2dSlicedSprite>(highRoller.HighRollerButton.gameObject, "Background");
		lobby.AddComponent<VIPLobbyLogic>();
		lobby.AddComponent<PurchaseUILogic>();
		// Wiring fills PurchaseButtonLong and VIPCardButton, which the next lines use, so it must
		// come first.
		WireAndActivate(lobby);
		PurchaseUILogic purchase = lobby.GetComponent<PurchaseUILogic>();
		// Object.Destroy only takes effect at the end of the frame, so the field is also nulled to
		// drop the reference at once.
		Object.Destroy(purchase.PurchaseButtonLong.gameObject);
		purchase.PurchaseButtonLong = null;
		// the VIP button opens the VIP dialogs
		VIPLobbyLogic vip = lobby.GetComponent<VIPLobbyLogic>();
		// A click sends VIPCardButtonClick to the lobby object, which carries VIPLobbyLogic.
		vip.VIPCardButton.sendMessageTarget = lobby;
		vip.VIPCardButton.SendMessageOnClickMethodName = "VIPCardButtonClick";

		// This loads through the "Lobby/FlyupText" path that Register adds, so Register must run
		// before the scene is built.
		logic.FlyupTextPrefab = Resources.Load<FlyupText>("Lobby/FlyupText");
		new GameObject("XPAttach").transform.SetParent(logic.LevelView.transform, false);

		// the cards scroll sideways inside the lobby's scroll area
		logic.ScrollArea.contentContainer = logic.PageContainer.gameObject;
		logic.ScrollArea.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
		// With a 96-unit visible length and 16-unit cards, six cards show at a time (96 / 16 = 6).
		logic.ScrollArea.VisibleAreaLength = 96f;
		logic.LobbyPagePrefab.SingleCardWidth = 16f;
		logic.LobbyPagePrefab.SingleCardHeight = 16f;
		Object.Destroy(logic.Carousel.InitialBanner);
		// Nulling the field stops later code from reaching the destroyed banner.
		logic.Carousel.InitialBanner = null;
		logic.Carousel.ScrollArea.scrollAxes = tk2dUIScrollableArea.Axes.XAxis;
		// Setting the page size to the banner spacing makes one page step move exactly one banner.
		logic.Carousel.ScrollArea.PageSize = logic.Carousel.Spacing;

		GameObject dailyBonus = Inactive("DailyBonus");
		DailyBonusLobbyLogic bonus = dailyBonus.AddComponent<DailyBonusLobbyLogic>();
		bonus.CollectButton = Child<tk2dUIItem>(dailyBonus, "CollectButton");
		Child<tk2dSlicedSprite>(bonus.CollectButton.gameObject, "Background");
		Child<tk2dTextMesh>(bonus.CollectButton.gameObject, "Timer");
		bonus.FlyupTextPrefab = Resources.Load<FlyupText>("Lobby/FlyupText");
		bonus.CoinEmitter = MachineScenes.Emitter(dailyBonus.transform, "CoinEmitter");
		// Coins from the daily bonus fly to the lobby's credit display.
		bonus.CoinEmitter.Target = logic.CreditView.gameObject;
		WireAndActivate(dailyBonus);

		EngineHost.CreateRoot<PiggyBankLobbyLogic>("PiggyBank");
		EngineHost.CreateRoot<RocketCardLobbyLogic>("RocketCards");

		GameObject weekly = Inactive("WeeklyLeaders");
		WeeklyLeadersLobbyLogic leaders = weekly.AddComponent<WeeklyLeadersLobbyLogic>();
		leaders.WeeklyLeadersTimer = Child<CountdownTimer>(weekly, "WeeklyLeadersTimer");
		// The timer writes its countdown into this child text mesh.
		leaders.WeeklyLeadersTimer.Text = Child<tk2dTextMesh>(leaders.WeeklyLeadersTimer.gameObject, "Text");
		WireAndActivate(weekly);
		BuildMap();
		ProgressPrefabs.LobbyObjects();
		// This reads lobby.RateAppPostBonusUI and lobby.MenuButtonSM, which wiring filled earlier
		// in Build.
		EngagementPrefabs.LobbyObjects(logic);
	}

	// The map: one map button per area, each area holding the card of a machine.
	static void BuildMap()
	{
		GameObject map = Inactive("Map");
		MapManager manager = map.AddComponent<MapManager>();
		// machines and levels are parallel arrays, so ClassicSevens pairs with level 1 and
		// TempleGates with level 3.
		string[] machines = { "ClassicSevens", "TempleGates" };
		int[] levels = { 1, 3 };
		manager.MapButtons = new MapButton[machines.Length];
		manager.ActionButtons = new MapButton[machines.Length];
		for (int i = 0; i < machines.Length; i++)
		{
			tk2dUIItem item = Child<tk2dUIItem>(map, "MapButton" + (i + 1));
			manager.MapButtons[i] = item.gameObject.AddComponent<MapButton>();
			// The click is sent to the button's own object, where MapButton receives RaiseClicked.
			item.sendMessageTarget = item.gameObject;
			item.SendMessageOnClickMethodName = "RaiseClicked";

			GameObject area = new GameObject("Area" + (i + 1));
			area.transform.SetParent(map.transform, false);
			manager.ActionButtons[i] = area.AddComponent<MapButton>();
			MapCard card = Child<MapCard>(area, machines[i] + "MapCard");
			GameObject cardObject = card.gameObject;
			card.MachineName = machines[i];
			card.MachineLevel = levels[i];
			card.LoadType = "Local";
			card.DownloadProgressBar = Child<LoadingBar>(cardObject, "DownloadProgressBar");
			card.ButtonLevelVFX = Child<ActiveOnLevelScript>(cardObject, "ButtonLevelVFX");
			// WireAndActivate only wires components on the object it is given, so each card on a
			// child object is wired here.
			EngineHost.Wire(card);
		}
		WireAndActivate(map);
	}

	static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static void WireAndActivate(GameObject go)
	{
		// GetComponents covers only this object, never its children.
		foreach (Component c in go.GetComponents<Component>())
		{
			EngineHost.Wire(c);
		}
		go.SetActive(true);
	}

	// A machine's card: the card is its own button; its tags, lock and download bar start hidden.
	static GameObject LobbyCardPrefab(string machine)
	{
		GameObject root = new GameObject(machine + "LobbyCard");
		LobbyCard card = root.AddComponent<LobbyCard>();
		card.Button = root.AddComponent<tk2dUIItem>();
		card.FlipIfLocked = true;
		// Only the image starts visible, with an empty sprite name; the tags, the locks and the
		// download bar start hidden.
		card.Image = Sprite(root, "Image", "", true);
		card.LockIcon = Sprite(root, "LockIcon", "lobby_lock", false).gameObject;
		card.NewTag = Sprite(root, "NewTag", "lobby_new", false).gameObject;
		card.FeaturedTag = Sprite(root, "FeaturedTag", "lobby_featured", false).gameObject;
		card.ProgressiveTag = Sprite(root, "ProgressiveTag", "lobby_progressive", false).gameObject;
		card.HighRollerTag = Sprite(root, "HighRollerTag", "lobby_highroller", false).gameObject;
		card.VIPLockFront = Sprite(root, "VIPLockFront", "lobby_vip_lock", false).gameObject;
		card.VIPLockBack = Sprite(root, "VIPLockBack", "", false).gameObject;
		card.DownloadProgressBar = Child<LoadingBar>(root, "DownloadProgressBar");
		card.DownloadProgressBar.gameObject.SetActive(false);
		return root;
	}

	// A fly-up text: the text mesh it finds in its children.
	static GameObject FlyupTextPrefab()
	{
		GameObject root = new GameObject("FlyupText");
		// The text child must exist before FlyupText is added, because the root is active and
		// AddComponent runs Awake immediately.
		Child<tk2dTextMesh>(root, "Text");
		root.AddComponent<FlyupText>();
		return root;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		// Parenting with false keeps local values at their defaults rather than preserving the
		// world position.
		return go.AddComponent<T>();
	}

	static tk2dSprite Sprite(GameObject parent, string name, string sprite, bool active)
	{
		tk2dSprite s = Child<tk2dSprite>(parent, name);
		s.SetSprite(sprite);
		// Because SetActive hides the child object itself, the parent stays visible.
		s.gameObject.SetActive(active);
		return s;
	}

	// A carousel banner: a button with a collider (the carousel enables the one in front) and its logic.
	static T Banner<T>(string name) where T : MonoBehaviour
	{
		GameObject root = new GameObject(name);
		root.AddComponent<BoxCollider>();
		tk2dUIItem button = root.AddComponent<tk2dUIItem>();
		Sprite(root, "Image", "", true);
		T logic = root.AddComponent<T>();
		// Only SaleLobbyLogic and ChallengesCarouselLogic get the banner's button; the other
		// banner types receive no button field.
		if (logic is SaleLobbyLogic sale)
		{
			sale.SaleButton = button;
		}
		if (logic is ChallengesCarouselLogic challenge)
		{
			challenge.Button = button;
		}
		return logic;
	}
}
