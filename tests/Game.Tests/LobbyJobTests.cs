/*
 * Tests of the lobby. Each test boots the game through GameHost.BootToLobby on a fresh data folder
 * and engine, drives the lobby with simulated clicks and EngineHost frame runs, then checks cards,
 * dialogs, scene changes and the user's credits and resources. The Lobby, UI and Cards helpers
 * look up live objects on every access, so they follow a reloaded scene. Several tests first
 * change the user, experiments or bundle config and then call Reload so the lobby rebuilds from
 * that state. The wheel test builds its machine directly, with no scene, and the carousel tests
 * point the game at GameHost.ContentServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Engine.Config;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs B1-B8: the lobby (cards, opening a machine, daily bonus and wheel, carousel, high roller, VIP, map, feature
// buttons), booted as start/ boots it and driven by clicks.
public class LobbyJobTests
{
	/// <summary>
	/// xUnit creates a new instance of the class for each test, so this registration runs before
	/// every test.
	/// </summary>
	public LobbyJobTests()
	{
		EngagementPrefabs.Register();
	}

	/// <summary>
	/// Cards can hold more than one card for the same machine, and this returns the first of them.
	/// First throws if no card has that name.
	/// </summary>
	static LobbyCard Card(string machine)
	{
		return Cards.First(c => c.MachineName == machine);
	}

	// The lobby scene loaded again (as coming back from a machine), its first frames run.
	static void Reload()
	{
		// Tests change the user or config and then reload, because the lobby builds its cards and
		// buttons from that state when the scene loads.
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(5);
	}

	static bool Opened<T>() where T : DialogView
	{
		// Queued dialogs are counted as well as shown ones, so a dialog still waiting behind
		// another one also counts as opened.
		return UI.DialogManager.GetCurrentDialogs().Concat(UI.DialogManager.GetQueuedDialogs()).OfType<T>().Any();
	}

	static LobbyOrthoLogic Lobby
	{
		// This is looked up on each access, so after a Reload it returns the new scene's lobby
		// rather than a destroyed one.
		get { return Object.FindObjectOfType<LobbyOrthoLogic>(); }
	}

	// every card of every page, hidden ones (out of view) included
	static LobbyCard[] Cards
	{
		// The true argument includes inactive objects, so cards on pages out of view are counted.
		get { return Lobby.PageContainer.GetComponentsInChildren<LobbyCard>(true); }
	}

	static UILogic UI
	{
		get { return Object.FindObjectOfType<UILogic>(); }
	}

	static void Click(Component button)
	{
		// Clicks a button reached by reference, where GameHost.Click takes a name or path and
		// requires an active object.
		button.GetComponent<tk2dUIItem>().SimulateClick();
	}

	[Fact]
	public void B1_TheLobbyShowsTheBundlesCardsWithLocksTagsJackpotsAndPages()
	{
		GameHost.BootToLobby();
		LobbyCard[] cards = Cards;
		// The cards follow the bundle config's layouts flattened in order, which is what makes the
		// fixed indices below meaningful.
		Assert.Equal(UserManager.Instance.User.LastBundleConfig.LobbyLayouts.SelectMany(l => l.LobbyItems).Select(i => i.Name), cards.Select(c => c.MachineName));
		LobbyCard classic = cards[0], temple = cards[1], legacy = cards[2], vipTemple = cards.Last();

		Assert.False(classic.LockIcon.activeSelf);
		Assert.Equal("ClassicSevens", classic.Image.ScreenText);
		Assert.True(temple.LockIcon.activeSelf);
		Assert.True(temple.NewTag.activeSelf);
		Assert.False(classic.NewTag.activeSelf);
		// For a level-1 player the Temple Gates card is locked and shows the level that opens it.
		Assert.Equal("3", temple.LevelText.text);
		Assert.NotEqual("", temple.GrandJackpotText.text);
		Assert.True(legacy.LockIcon.activeSelf);
		Assert.True(vipTemple.VIPLockFront.activeSelf);
		Assert.False(vipTemple.LockIcon.activeSelf);
		Assert.Equal("SILVER", vipTemple.VIPTierFront.text);
		Assert.Equal(string.Format("{0:#,###0}", UserManager.Instance.User.Credits), Lobby.CreditView.CreditText.text);
		Assert.Equal("Level 1", Lobby.LevelView.LevelText.text);

		// two pages: next moves one page over, not past the last
		GameHost.Click("LobbyOrthoLogic/NextPageButton");
		EngineHost.RunFrames(10);
		GameHost.Click("LobbyOrthoLogic/NextPageButton");
		EngineHost.RunFrames(10);
		// With two pages, the second Next press changes nothing: the container stays one page over
		// at -96, and Prev brings it back to 0.
		Assert.Equal(-96f, Lobby.PageContainer.position.x, 3);
		GameHost.Click("LobbyOrthoLogic/PrevPageButton");
		EngineHost.RunFrames(10);
		Assert.Equal(0f, Lobby.PageContainer.position.x, 3);
	}

	[Fact]
	public void B2_AnUnlockedCardLoadsItsMachineALockedOneFlipsAndTheLobbyKeepsItsPlace()
	{
		GameHost.BootToLobby();
		GameHost.Click("LegacySevensLobbyCard(Clone)");
		EngineHost.RunFrames(2);
		// A locked card only flips in place; no load starts and the scene stays the lobby.
		Assert.True(Card("LegacySevens").IsFlipped);
		Assert.Equal("LobbyLoader", EngineHost.SceneName);

		GameHost.Click("LobbyOrthoLogic/ScrollRightButton");
		EngineHost.RunFrames(20);
		// The scroll position is kept so it can be compared after coming back from the machine.
		float scrolled = Lobby.PageContainer.position.x;
		Assert.True(scrolled < 0f);
		GameHost.Click("ClassicSevensLobbyCard(Clone)");
		// The LoadTarget exists right after the click, and the machine scene follows within five
		// frames.
		LoadTarget target = Object.FindObjectOfType<LoadTarget>();
		Assert.Equal("ClassicSevens", target.MachineName);
		Assert.Equal("Local", target.LoadType);
		Assert.False(target.IsHighRoller);
		EngineHost.RunFrames(5);
		Assert.Equal("SlotLoader", EngineHost.SceneName);
		Assert.StartsWith("ClassicSevensMachine", Object.FindObjectOfType<SimpleMachineRoot>().name);

		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(5);
		// Reloading the lobby restores the scroll position it had before the machine was opened.
		Assert.Equal(scrolled, Lobby.PageContainer.position.x, 3);
	}

	[Fact]
	public void B3_TheBonusButtonCollectsTheHourlyBonusThenShowsItsCooldown()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		double before = user.Credits;
		Assert.Equal("Ready", Lobby.DailyBonusText.text);

		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		EngineHost.RunFrames(40);
		Assert.True(user.Credits > before);
		// After collecting, the button shows a two-digit, colon, two-digit cooldown instead of
		// "Ready".
		Assert.Matches(@"^\d\d:\d\d$", Lobby.DailyBonusText.text);
		double after = user.Credits;
		// A press during the cooldown pays nothing.
		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		Assert.Equal(after, user.Credits);

		// the other form: the lobby wheel, for a new player on the wheel's side of the E3 split (Config.json)
		GameHost.Start(null);
		GameHost.NewDevice(1);
		GameHost.BootToLobby(false);
		user = UserManager.Instance.User;
		after = user.Credits;
		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		LobbyWheel wheel = Lobby.WheelContainer.GetComponentInChildren<LobbyWheel>();
		// While the wheel is up, the lobby's UI container is hidden; it shows again when the spin
		// has ended.
		Assert.False(Lobby.UIContainer.activeSelf);
		EngineHost.RunFrames(2);
		Click(wheel.SpinButton);
		Assert.False(wheel.IsIdle);
		Assert.True(EngineHost.RunUntil(() => Lobby.UIContainer.activeSelf, 30 * 60));
		Assert.True(wheel.IsIdle);
		// The credits gained must equal one of the configured wheel payouts.
		Assert.Contains(user.Credits - after, GameConfig.Instance.WheelRewardPayouts.Values);
		Assert.Matches(@"^\d\d:\d\d$", Lobby.DailyBonusText.text);

		// the bonus panel's form of the same job: its coins fly to the credit view
		DailyBonusLobbyLogic panel = Object.FindObjectOfType<DailyBonusLobbyLogic>();
		// Moving the last collection a day back makes the bonus ready again, and the 40 frames let
		// the panel notice this.
		user.LastCollection = DateTime.Now.AddDays(-1);
		EngineHost.RunFrames(40);
		double beforePanel = user.Credits;
		GameHost.Click("DailyBonus/CollectButton");
		EngineHost.RunFrames(10);
		// The collect spawns a Doober, the coins that fly to the credit view, before the credits
		// are checked.
		Assert.Contains(Object.FindObjectsOfType<Doober>(), d => d.name == "Doober(Clone)");
		EngineHost.RunFrames(30);
		Assert.True(user.Credits > beforePanel);
		Assert.Matches(@"^\d\d:\d\d$", panel.CollectButton.GetComponentInChildren<tk2dTextMesh>().text);
	}

	[Fact]
	public void B4_TheCarouselShowsTheConfiguredBannersAndEachActsOnClick()
	{
		// The content server is needed for the carousel's configured banners to load.
		GameHost.BootToLobby(server: GameHost.ContentServer);
		EngineHost.RunFrames(30);
		Transform banners = Lobby.Carousel.ScrollArea.contentContainer.transform;
		// Both sides are sorted, so only the set of banners is compared and not their order in the
		// container.
		string[] names = Enumerable.Range(0, banners.childCount).Select(i => banners.GetChild(i).name).OrderBy(n => n).ToArray();
		Assert.Equal(UserManager.Instance.User.LastBundleConfig.LobbyCarouselItems.Select(item => item.CarouselPrefab + "(Clone)").OrderBy(n => n), names);
		Assert.Equal("Temple Gates", banners.Find("MachineBanner(Clone)").GetComponent<MachineCarouselLogic>().NameText.text);

		// the machine banner opens its machine at the player's level 3; it is pressed last, as it leaves the lobby
		User user = UserManager.Instance.User;
		// 460 experience points raise the player to level 3, where the Temple Gates banner can
		// open its machine.
		user.Exp = 460;
		user.CheckLevelUp();
		UI.DialogManager.CloseAllDialogs();

		// one banner at a time is on show and takes a press: the carousel moves on every 12 s (of the game's time,
		// once as many have passed on the wall clock), so the game runs at the wall clock's pace
		List<Transform> pending = Enumerable.Range(0, banners.childCount).Select(i => banners.GetChild(i)).ToList();
		// The loop sleeps 100 ms every three frames so the game's clock keeps pace with the wall
		// clock. A banner counts as on show when its collider is enabled. The machine banner is
		// held back until it is the only one pending, since pressing it leaves the lobby.
		System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
		while (pending.Count > 0 && waited.Elapsed < TimeSpan.FromMinutes(3))
		{
			EngineHost.RunFrames(3);
			System.Threading.Thread.Sleep(100);
			Transform shown = pending.FirstOrDefault(b => b.GetComponent<Collider>().enabled && (b.name != "MachineBanner(Clone)" || pending.Count == 1));
			if (shown == null)
			{
				continue;
			}
			pending.Remove(shown);
			GameHost.Click(shown.name);
			switch (shown.name)
			{
				case "SaleBanner(Clone)":
					Assert.True(Opened<SaleDialog>());
					break;
				case "ChallengeBanner(Clone)":
					Assert.True(Opened<TimedChallengeDialog>());
					break;
				case "PurchaseBanner(Clone)":
					Assert.True(Opened<Assets.Payments.PurchaseExecutor>());
					break;
				case "XPromoBanner(Clone)":
					// The cross-promotion banner opens exactly one URL, recorded by EngineHost
					// instead of being opened.
					Assert.Single(EngineHost.OpenedUrls);
					break;
				default:
					// Only the machine banner reaches this case: it sets a load target for its
					// machine.
					Assert.Equal("TempleGates", Object.FindObjectOfType<LoadTarget>().MachineName);
					break;
			}
			// Closing dialogs after each press keeps one banner's dialog from counting toward the
			// next banner's check.
			UI.DialogManager.CloseAllDialogs();
		}
		// Every banner must have been shown and pressed within the three-minute limit.
		Assert.Empty(pending);
	}

	[Fact]
	public void B5_TheHighRollerButtonShowsTheRequirementThenEntersTheHighRollerMachine()
	{
		GameHost.BootToLobby();
		// The boot may leave lobby dialogs open, and Single below requires the requirement dialog
		// to be the only GenericTextDialog.
		UI.DialogManager.CloseAllDialogs();
		GameHost.Click("LobbyOrthoLogic/HighRollerButton");
		GenericTextDialog requirement = UI.DialogManager.GetCurrentDialogs().OfType<GenericTextDialog>().Single();
		Assert.Equal("You require at least 1,000,000 credits to enter the Penthouse.", requirement.BodyText.text);
		Assert.Null(Object.FindObjectOfType<LoadTarget>());

		UserManager.Instance.User.Credits = 1000000;
		GameHost.Click("LobbyOrthoLogic/HighRollerButton");
		// Once the player has the 1,000,000 credits, the same button loads the high-roller Temple
		// Gates machine within 120 frames.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LoadTarget>() != null, 30 * 4));
		LoadTarget target = Object.FindObjectOfType<LoadTarget>();
		Assert.Equal("TempleGates", target.MachineName);
		Assert.True(target.IsHighRoller);
	}

	[Fact]
	public void B6_AVipCardOpensTheTierDialogAndTheVipBannerSwitchesToTheVipLobby()
	{
		GameHost.BootToLobby();
		UI.DialogManager.CloseAllDialogs();
		GameHost.Click("LegacyMegaWheelLobbyCard(Clone)");
		// A VIP-locked card opens the VIP tier dialog instead of flipping.
		Assert.Equal("500 points to Silver VIP", UI.DialogManager.GetCurrentDialogs().OfType<VIPMemberDialog>().Single().NextTierText.text);
		Assert.False(Card("LegacyMegaWheel").IsFlipped);

		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(2);
		GameHost.Click("LobbyOrthoLogic/VIPCardButton");
		Assert.Equal("BRONZE VIP", UI.DialogManager.GetCurrentDialogs().OfType<VIPMemberDialog>().Single().TierNameText.text);
		GameHost.Click("LobbyOrthoLogic/VIPLoungeButton");
		EngineHost.RunFrames(5);
		// The VIP lounge sets CurrentLobby to -1 while staying in the LobbyLoader scene; Escape
		// returns it to 1.
		Assert.Equal(-1, UserManager.Instance.User.CurrentLobby);
		Assert.Equal("LobbyLoader", EngineHost.SceneName);
		Assert.NotNull(Lobby);

		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames(5);
		Assert.Equal(1, UserManager.Instance.User.CurrentLobby);
	}

	[Fact]
	public void B7_AMapCardPlaysItsMachineAndTheMapButtonsSwitchAreas()
	{
		GameHost.BootToLobby();
		MapManager map = Object.FindObjectOfType<MapManager>();
		// Area 1's button starts active; switching areas swaps which of the two action buttons
		// shows.
		Assert.True(map.ActionButtons[0].gameObject.activeSelf);
		Assert.False(map.ActionButtons[1].gameObject.activeSelf);
		GameHost.Click("Map/MapButton2");
		Assert.False(map.ActionButtons[0].gameObject.activeSelf);
		Assert.True(map.ActionButtons[1].gameObject.activeSelf);

		// At level 1 Temple Gates is locked, so its map card's Play button starts no load.
		GameHost.Click("Map/Area2/TempleGatesMapCard/PlayButton");
		Assert.Null(Object.FindObjectOfType<LoadTarget>());
		GameHost.Click("Map/MapButton1");
		GameHost.Click("Map/Area1/ClassicSevensMapCard/PlayButton");
		Assert.Equal("ClassicSevens", Object.FindObjectOfType<LoadTarget>().MachineName);
		EngineHost.RunFrames(5);
		Assert.Equal("SlotLoader", EngineHost.SceneName);
	}

	[Fact]
	public void B8_EachFeatureButtonOpensItsDialog()
	{
		GameHost.BootToLobby();
		// Starts from no dialogs, checks the dialog is not already open, then clicks; the button
		// name labels a failing assertion.
		Action<string, Func<bool>> opens = (button, opened) =>
		{
			UI.DialogManager.CloseAllDialogs();
			EngineHost.RunFrames(2);
			Assert.False(opened());
			GameHost.Click(button);
			EngineHost.RunFrames(2);
			Assert.True(opened(), button);
		};
		opens("PiggyBank/PiggyBankButton", Opened<PiggyBankCollectDialog>);
		opens("LobbyOrthoLogic/ChallengeButton", Opened<TimedChallengeDialog>);
		// Only one of the two purchase buttons is active, depending on whether a deal is on, and
		// the test clicks whichever one shows.
		opens(Lobby.GetComponent<PurchaseUILogic>().PurchaseButton.gameObject.activeSelf ? "LobbyOrthoLogic/PurchaseButton" : "LobbyOrthoLogic/PurchaseButtonWithDeal", Opened<VIPPurchaseDialog>);
		opens("LobbyOrthoLogic/MenuButtonSM", Opened<MenuDialog>);

		// the rocket cards button is there from level 8
		Assert.Null(EngineHost.Find("RocketCards/RocketCardButton"));
		User user = UserManager.Instance.User;
		user.Exp = GameConfig.Instance.Levels.First(l => l.LevelNum == 8).RequiredExp;
		user.CheckLevelUp();
		// The rocket cards button is created only when the lobby builds, so the level-up needs a
		// Reload.
		Reload();
		opens("RocketCards/RocketCardButton", Opened<RocketCardAlbumDialog>);
	}

	// ---- the rules and branches the jobs rest on ----

	[Fact]
	public void CardLocksFollowLevelVipPointsPurchasesAndEventsAndACardUnlockedSinceTheLastVisitAnimates()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		Assert.True(Card("LegacySevens").CanShowLock());
		// A purchase flag unlocks the card. WasNaturallyUnlocked is then false, because the card
		// was not unlocked by level.
		user.SetFlag(PurchasePackage.PurchasedFlagPrefix + "LegacySevens");
		Reload();
		Assert.False(Card("LegacySevens").CanShowLock());
		Assert.False(Card("LegacySevens").LockIcon.activeSelf);
		Assert.False(Card("LegacySevens").WasNaturallyUnlocked());

		// An event modifier unlocks every Temple Gates card. It is removed again so the later
		// steps see no event unlock.
		UnlockMachinesModifier unlock = new UnlockMachinesModifier("TempleGates");
		GameEventManager.Instance.ActiveEvent.Modifiers.Add(unlock);
		Reload();
		Assert.All(Cards.Where(c => c.MachineName == "TempleGates"), c => Assert.False(c.CanShowLock()));
		GameEventManager.Instance.ActiveEvent.Modifiers.Remove(unlock);

		// VIP points lift the VIP lock, the level lock stays
		user.SetResource("VIPPoints", 500);
		// 500 VIP points lift the Silver VIP lock, but the card's level lock remains.
		Reload();
		LobbyCard vip = Cards.Last();
		Assert.True(vip.CanShowLock());
		Assert.False(vip.VIPLockFront.activeSelf);
		Assert.True(vip.LockIcon.activeSelf);

		// a card shown locked at the last visit and unlocked by level since plays its unlock animation (the last
		// page's card: one page here)
		user.LastBundleConfig.LobbyLayouts.RemoveAt(1);
		user.Exp = 460;
		user.CheckLevelUp();
		Reload();
		LobbyCard temple = Card("TempleGates");
		Assert.False(temple.CanShowLock());
		EngineHost.RunFrames(90);
		Assert.Equal(Vector3.zero, temple.LockIcon.transform.localScale);
		Assert.False(temple.LockIcon.activeSelf);
		Assert.Equal(Vector3.one, Card("LegacySevens").LockIcon.transform.localScale);
	}

	[Fact]
	public void TheFeaturedMachineMovesToColumnThreeFromLevelEightWithItsPointerAndTag()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		// The featured-machine experiment is switched on without a split, but below level 8 no
		// featured card is made.
		UserManager.Instance.Experiments["FeaturedMachine"] = new Experiment { Name = "FeaturedMachine", Type = "NotSplit", Value = 1 };
		user.FeaturedMachines = new List<string> { "TempleGates" };
		Reload();
		Assert.Null(LobbyPage.FeaturedCardSingle);

		user.Exp = GameConfig.Instance.Levels.First(l => l.LevelNum == 8).RequiredExp;
		user.CheckLevelUp();
		Reload();
		LobbyPage page = Lobby.PageContainer.GetComponentsInChildren<LobbyPage>(true).First();
		Assert.DoesNotContain(page.EnabledCards, c => c.MachineName == "TempleGates");
		// The featured card leaves the page's normal cards, and its pointer sits three card widths
		// in, at column three.
		Assert.Equal(3 * page.SingleCardWidth, LobbyPage.FeaturedPointer.transform.localPosition.x);
		Assert.Equal("lobby_hot", LobbyPage.FeaturedPointer.Image.ScreenText);
		Assert.True(LobbyPage.FeaturedCardSingle.gameObject.activeSelf);
		Assert.False(LobbyPage.FeaturedCardSingle.CanShowLock());
		Assert.False(LobbyPage.FeaturedCardTall.gameObject.activeSelf);
		Assert.True(LobbyPage.FeaturedCardTall.FeaturedTag.activeSelf);
	}

	[Fact]
	public void ALockedCardFlipsBackAndTheVipCardOpensTheDialogOfThePlayersTier()
	{
		GameHost.BootToLobby();
		LobbyCard legacy = Card("LegacySevens");
		GameHost.Click("LegacySevensLobbyCard(Clone)");
		// The locked card is flipped after 60 frames and flipped back after 90 more.
		EngineHost.RunFrames(30 * 2);
		Assert.True(legacy.IsFlipped);
		EngineHost.RunFrames(30 * 3);
		Assert.False(legacy.IsFlipped);

		// With this purchase-flow experiment on, the VIP dialog depends on the points: none opens
		// the become-member dialog, 500 the education dialog and 12,500 the member dialog. The
		// helper returns the type of the only dialog shown.
		UserManager.Instance.Experiments["VivaVIPPurchaseFlow"] = new Experiment { Name = "VivaVIPPurchaseFlow", Type = "NotSplit", Value = 1 };
		Func<Action, Type> opens = click =>
		{
			UI.DialogManager.CloseAllDialogs();
			EngineHost.RunFrames(2);
			click();
			return UI.DialogManager.GetCurrentDialogs().Single().GetType();
		};
		VIPLobbyLogic vip = Lobby.GetComponent<VIPLobbyLogic>();
		Assert.Equal(typeof(VIPBecomeMemberDialog), opens(() => Click(Cards.Last())));
		UserManager.Instance.User.SetResource("VIPPoints", 500);
		Assert.Equal(typeof(VIPEducationDialog), opens(vip.VIPCardButtonClick));
		UserManager.Instance.User.SetResource("VIPPoints", 12500);
		Assert.Equal(typeof(VIPMemberDialog), opens(vip.VIPCardButtonClick));
	}

	[Fact]
	public void TheHourlyBonusAddsTheEventBuffAndTheVipShareAndWinPointsOnALowBalance()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		user.SetResource("VIPPoints", 500);
		user.Credits = 0;
		double bonus = user.Level.DailyBonus;
		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		// the active event doubles the bonus and halves the cooldown; a Silver member gets 150% of the base on top
		Assert.Equal(bonus * 2 + Math.Round(bonus * 1.5), user.Credits);
		Assert.Equal(user.Level.WinPointsOnCollect, user.GetResource("WinPoints").Count);
		EngineHost.RunFrames(40);
		Assert.StartsWith("29:", Lobby.DailyBonusText.text);
	}

	[Fact]
	public void TheLobbyWheelPaysItsRewardOnlyOutOfCooldownUnlessARespinIsSaved()
	{
		GameHost.BootToLobby();
		// A fresh User and a single weighted reward per machine make each spin's result certain
		// without the lobby scene.
		User user = new User();
		var payouts = new Dictionary<WheelRewardType, double> { { WheelRewardType.CREDITS_HUGE, 20000 }, { WheelRewardType.XP_SMALL, 100 } };
		Func<WheelRewardType, LobbyDailyBonusWheelMachine> wheel = type =>
			new LobbyDailyBonusWheelMachine(new List<WheelReward> { new WheelReward { RewardType = type, Weight = 1 } }, payouts, null, user);

		// A respin pays nothing but saves one spin, which allows the next spin. The credits spin
		// uses it and pays 20000, after which CanSpin is false and Spin returns null.
		Assert.Equal(0, wheel(WheelRewardType.RESPIN).Spin().CreditGain);
		Assert.Equal(1, user.GetResource(Engine.Machine.LobbyWheelMachine.SpinAmountKey).Count);
		Assert.True(wheel(WheelRewardType.CREDITS_HUGE).CanSpin());
		LobbyWheelResult credits = wheel(WheelRewardType.CREDITS_HUGE).Spin();
		Assert.Equal(20000, credits.CreditGain);
		Assert.Equal(20000, user.Credits);
		Assert.Equal(0, user.GetResource(Engine.Machine.LobbyWheelMachine.SpinAmountKey).Count);
		Assert.False(wheel(WheelRewardType.CREDITS_HUGE).CanSpin());
		Assert.Null(wheel(WheelRewardType.CREDITS_HUGE).Spin());

		// Moving the last collection a day back ends the cooldown. The XP reward then adds 100
		// experience and no credits.
		user.LastCollection = DateTime.Now.AddDays(-1);
		Assert.Equal(0, wheel(WheelRewardType.XP_SMALL).Spin().CreditGain);
		Assert.Equal(100, user.Exp);
		Assert.Equal(20000, user.Credits);
	}

	[Fact]
	public void TheCarouselDropsBannersWhoseExperimentCardSaleOrImageIsMissing()
	{
		GameHost.BootToLobby(server: GameHost.ContentServer);
		string image = "https://cdn.example/ClassicQuest/Carousel/TempleGates.png";
		Func<string, string, int, CarouselType, string, LobbyCarouselItem> item = (prefab, itemName, variant, type, url) => new LobbyCarouselItem
		{
			CarouselPrefab = prefab, ItemName = itemName, Experiment = variant == 0 ? "" : "HighRoller", Variant = variant, CarouselType = type, CarouselImage = url,
		};
		UserManager.Instance.User.LastBundleConfig.LobbyCarouselItems = new List<LobbyCarouselItem>
		{
			item("MachineBanner", "TempleGates", 0, CarouselType.Machine, image),
			item("MachineBanner", "NoSuchMachine", 0, CarouselType.Machine, image),
			item("MachineBanner", "ClassicSevens", 2, CarouselType.Machine, image),
			item("MachineBanner", "ClassicSevens", -1, CarouselType.Machine, image.Replace("TempleGates", "Missing")),
			item("MachineBanner", "LegacySevens", -1, CarouselType.Machine, image),
			item("ChallengeBanner", "", 0, CarouselType.Challenge, ""),
		};
		Reload();
		EngineHost.RunFrames(30);
		// Of the six entries, only the Temple Gates and LegacySevens banners remain, in config
		// order. The unknown machine, the variant-2 entry, the entry with a missing image and the
		// challenge banner are all dropped.
		Assert.Equal(new[] { "TempleGates", "LegacySevens" }, Lobby.Carousel.ScrollArea.contentContainer.GetComponentsInChildren<MachineCarouselLogic>().Select(b => b.machineName));
		Assert.Null(Lobby.Carousel.ScrollArea.contentContainer.GetComponentInChildren<ChallengesCarouselLogic>());
	}

	[Fact]
	public void ARemoteMachineIsDownloadedOnItsCardBeforeItOpensAndAFailedDownloadCanBeTriedAgain()
	{
		GameHost.BootToLobby();
		BundleDescription classic = UserManager.Instance.User.LastBundleConfig.Bundles.First(b => b.Name == "ClassicSevens");
		classic.LoadType = "remote";
		Reload();
		LobbyCard card = Card("ClassicSevens");
		Assert.True(card.RemoteDownloadIcon.activeSelf);
		Click(card);
		// Nothing serves the bundle at the default server address, so the first click leaves the
		// player in the lobby with no load target.
		EngineHost.RunFrames(10);
		Assert.Null(Object.FindObjectOfType<LoadTarget>());
		Assert.Equal("LobbyLoader", EngineHost.SceneName);

		string folder = Path.Combine(GameHost.DataDir, "server");
		// The file's path is the bundle URL's path inside a local folder. Pointing ServerAddress
		// at that folder lets the second click download it; the load is then remote and the
		// download icon is hidden.
		string file = folder + new Uri(AssetBundleManager.GetBundleUrl(classic)).AbsolutePath;
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, new byte[] { 1 });
		EngineHost.ServerAddress = "file://" + folder;
		Click(card);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LoadTarget>() != null, 30));
		Assert.Equal("remote", Object.FindObjectOfType<LoadTarget>().LoadType);
		Assert.False(card.RemoteDownloadIcon.activeSelf);
	}
}
