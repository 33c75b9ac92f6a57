using System;
using System.Linq;
using System.Reflection;
using Assets.Payments;
using Engine;
using UnityEngine;
using Xunit;

// Jobs F1-F6: buying, out of credits, sales and offers, piggy bank, VIP, rocket cards.
public class EconomyJobTests
{
	static User Player
	{
		get { return UserManager.Instance.User; }
	}

	static UILogic UI
	{
		// Looked up on each use, since the tests load other scenes (machines, the lobby again,
		// reboots).
		get { return UnityEngine.Object.FindObjectOfType<UILogic>(); }
	}

	static void Boot()
	{
		GameHost.BootToLobby();
		CloseDialogs();
	}

	// The lobby opens the sale (and deal) dialogs by itself: close what is open.
	static void CloseDialogs()
	{
		// The cap of 10 stops the loop if a dialog will not close or keeps reopening. The frames
		// between closes let the next queued dialog come up.
		for (int i = 0; i < 10 && UI.DialogManager.GetCurrentDialogs().Count > 0; i++)
		{
			UI.DialogManager.GetCurrentDialogs()[0].Close();
			EngineHost.RunFrames(2);
		}
	}

	static void CloseDialogsUntil<T>() where T : DialogView
	{
		// Unlike CloseDialogs this has no cap. It ends when a T is open or nothing is left open.
		while (Open<T>() == null && UI.DialogManager.GetCurrentDialogs().Count > 0)
		{
			UI.DialogManager.GetCurrentDialogs()[0].Close();
			EngineHost.RunFrames(3);
		}
	}

	static T Open<T>() where T : DialogView
	{
		// If several dialogs of that type are open, the latest one is taken.
		return UI.DialogManager.GetCurrentDialogs().OfType<T>().LastOrDefault();
	}

	static string Sprite(string path)
	{
		GameObject go = EngineHost.Find(path);
		// A missing object gives null, so tests can assert absence. An object without the
		// component throws instead.
		return go == null ? null : go.GetComponent<tk2dBaseSprite>().ScreenText;
	}

	static string Text(string path)
	{
		GameObject go = EngineHost.Find(path);
		return go == null ? null : go.GetComponent<tk2dTextMesh>().text;
	}

	// Opens a machine from its lobby card, as the player does, and closes the dialogs it opens on arrival.
	static SimpleMachineRoot EnterMachine(string name)
	{
		GameHost.Click(name + "LobbyCard(Clone)");
		SimpleMachineRoot root = null;
		// Logic being set marks the machine as set up, not just its root spawned. The wait is
		// capped at 600 frames.
		Assert.True(EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null && root.Logic != null, 600));
		// Its arrival dialogs open over the next frames, so they are waited for before being
		// closed.
		EngineHost.RunFrames(30);
		CloseDialogs();
		return root;
	}

	// One spin from the HUD's button (a second press stops the reels at once), until the machine can spin again.
	static void Spin(SimpleMachineRoot root)
	{
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(3);
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 1500));
		EngineHost.RunFrames(3);
	}

	static void BackToLobby()
	{
		GameHost.Click("ClassicMachineSpecificUI(Clone)/LobbyButton");
		// The lobby is back once the LobbyLoader scene is active.
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 600));
		EngineHost.RunFrames(30);
		CloseDialogs();
	}

	// Plays on as a player whose experience is just short of the level (given as saved state, then the game
	// restarted).
	static void RestartBelowLevel(int level)
	{
		// One experience point short of the level, so the player stays on the level below. For
		// example, 9 leaves the player at level 8.
		Player.Exp = GameConfig.Instance.Levels.First(l => l.LevelNum == level).RequiredExp - 1;
		// The save must come before the reboot, or the restart would load the old experience.
		UserManager.Instance.Save(true);
		GameHost.BootToLobby(false);
		CloseDialogs();
	}

	static int CardsCollected()
	{
		// Single() fails if the configuration ever holds more than one album.
		return RocketCardManager.Instance.Albums.Values.Single().Collections.Sum(c => c.Cards.Count(card => card.HasUserCollected(Player)));
	}

	// F1: the lobby's buy button opens the buy page with the "Config" MainPage packages; the store answers unpaid,
	// so buying ends in the error message; after the test's own SucceedNextPurchase the package grants its credits,
	// the purchase is recorded and celebrated, and the unreachable receipt validator counts it as Unknown.
	[Fact]
	public void F1_BuyCreditsFromTheLobby()
	{
		Boot();
		double credits = Player.Credits;

		GameHost.Click("LobbyOrthoLogic/PurchaseButtonWithDeal");
		EngineHost.RunFrames(5);
		// The first BuyButton click runs without SucceedNextPurchase, so the store answers unpaid
		// and nothing may be granted.
		Assert.Equal("$1", Text("VIPPurchaseDialogWithPages(Clone)/Row6/ButtonDollarText"));
		Assert.Equal("400,000", Text("VIPPurchaseDialogWithPages(Clone)/Row6/CreditText"));
		Assert.Equal("$99", Text("VIPPurchaseDialogWithPages(Clone)/Row1/ButtonDollarText"));

		GameHost.Click("VIPPurchaseDialogWithPages(Clone)/Row6/BuyButton");
		EngineHost.RunFrames(5);
		Assert.Equal(PurchaseMessageDialog.DefaultErrorText, Text("PurchaseExecutor(Clone)/MessageDialog/Text"));
		Assert.Equal(credits, Player.Credits);
		Assert.False(Player.HasFlag("purchased_credits_1"));
		GameHost.Click("PurchaseExecutor(Clone)/MessageDialog/CloseButton");
		EngineHost.RunFrames(5);

		IAP.SucceedNextPurchase();
		// The event count is taken before the paid click, so only that purchase's events are
		// checked.
		int events = RocketAmplitude.Instance.Events.Count;
		GameHost.Click("VIPPurchaseDialogWithPages(Clone)/Row6/BuyButton");
		// The 90 frames give the purchase flow time to grant and open the celebration.
		EngineHost.RunFrames(90);
		Assert.Equal(credits + 400000, Player.Credits);
		Assert.True(Player.HasFlag("purchased_credits_1"));
		Assert.NotNull(Player.Stats.LastPurchase);
		Assert.Equal(199, Player.GetResource("LastPurchase").Count);
		Assert.Equal("+400,000", Text("PurchaseExecutor(Clone)/CelebrationDialog/CreditsText"));
		Assert.Null(EngineHost.Find("VIPPurchaseDialogWithPages(Clone)"));
		string[] logged = RocketAmplitude.Instance.Events.Skip(events).ToArray();
		Assert.Contains("buyPagePurchaseSuccess", logged);
		Assert.Contains("purchase_unsure", logged);
	}

	// F2: a spin the player cannot afford opens the out-of-credits dialog with the two cheapest OutOfCreditsPage
	// packages (more credits first); its buy goes through the purchase flow of F1.
	[Fact]
	public void F2_OutOfCreditsInAMachine()
	{
		Boot();
		EnterMachine("ClassicSevens");
		// 50 credits cannot cover the bet. After buying the 400,000 package the player holds
		// 400,050.
		Player.Credits = 50;
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		Assert.NotNull(Open<OutOfCreditsDialogV2>());
		Assert.Equal("1,100,000", Text("OutOfCreditsDialogV2(Clone)/Slot1Text"));
		Assert.Equal("$4.99", Text("OutOfCreditsDialogV2(Clone)/Slot1Button/Price"));
		Assert.Equal("400,000", Text("OutOfCreditsDialogV2(Clone)/Slot2Text"));

		GameHost.Click("OutOfCreditsDialogV2(Clone)/Slot2Button");
		EngineHost.RunFrames(5);
		Assert.Equal(PurchaseMessageDialog.DefaultErrorText, Text("PurchaseExecutor(Clone)/MessageDialog/Text"));
		GameHost.Click("PurchaseExecutor(Clone)/MessageDialog/CloseButton");
		EngineHost.RunFrames(5);

		IAP.SucceedNextPurchase();
		GameHost.Click("OutOfCreditsDialogV2(Clone)/Slot2Button");
		EngineHost.RunFrames(30);
		Assert.Equal(400050, Player.Credits);
		Assert.Null(EngineHost.Find("OutOfCreditsDialogV2(Clone)"));
	}

	// F3: a new player is in the welcome sale: the lobby opens the sale dialog (its three sale packages and the
	// sale's time left) and starts the special deal (deal button and dialog count down from its 2 hours); an
	// unpaid purchase triggers the BuyPageCancel offer; in a machine the HUD's sale badge shows.
	[Fact]
	public void F3_SaleDealAndTriggeredOffer()
	{
		// No CloseDialogs here: the sale dialog the lobby opens is what is checked.
		GameHost.BootToLobby();

		Assert.Equal("50%", Text("SaleDialogB(Clone)/PercentageDiscount"));
		// The welcome sale lasts 48 hours from first view, so a fresh player reads 47:59:xx.
		Assert.StartsWith("47:59:", Text("SaleDialogB(Clone)/SaleTimer"));
		Assert.Equal("$4.99", Text("SaleDialogB(Clone)/Slot1/BuyButton/Content/Label"));
		Assert.Equal("1,650,000", Text("SaleDialogB(Clone)/Slot1/Credits"));
		Assert.NotNull(EngineHost.Find("LobbyOrthoLogic/DealButton"));
		Assert.StartsWith("1:59:", Text("LobbyOrthoLogic/DealTimer/Text"));

		GameHost.Click("SaleDialogB(Clone)/Slot1/BuyButton");
		EngineHost.RunFrames(5);
		GameHost.Click("PurchaseExecutor(Clone)/MessageDialog/CloseButton");
		GameHost.Click("SaleDialogB(Clone)/CloseButton");
		EngineHost.RunFrames(5);
		SpecialDealDialog deal = Open<SpecialDealDialog>();
		Assert.NotNull(deal);
		Assert.StartsWith("1:59:", Text("SpecialDealDialog(Clone)/Timer/Text"));
		Assert.Equal("$2", Text("SpecialDealDialog(Clone)/NowDollarCost"));
		// Looped, because closing may bring the deal dialog back before the queued offer shows.
		while (Open<SpecialDealDialog>() != null)
		{
			GameHost.Click("SpecialDealDialog(Clone)/CloseButton");
			EngineHost.RunFrames(5);
		}

		SpecialOfferDialog offer = Open<SpecialOfferDialog>();
		Assert.NotNull(offer);
		Assert.Equal("50", Text("SpecialOfferDialog(Clone)/PercentageDiscount"));
		Assert.Equal("$4", Text("SpecialOfferDialog(Clone)/NowDollarCost"));
		CloseDialogs();

		EnterMachine("ClassicSevens");
		Assert.Equal("50 %", Text("ClassicMachineSpecificUI(Clone)/SaleTimer"));
		GameHost.Click("ClassicMachineSpecificUI(Clone)/SaleButton");
		EngineHost.RunFrames(5);
		Assert.Equal("50%", Text("VIPPurchaseDialogWithPages(Clone)/SaleHeaderPercentageDiscount"));
		Assert.Equal("7,800,000", Text("VIPPurchaseDialogWithPages(Clone)/Row3/CreditText"));
	}

	// F4: each bet puts 5% into the piggy bank (experiment PiggyBank); the lobby's pig opens the collect dialog,
	// whose "Break Now" buy runs the piggy_1 package through F1: unpaid nothing moves, paid the bank's credits
	// go to the player and the bank empties.
	[Fact]
	public void F4_PiggyBankFillsAndBreaks()
	{
		Boot();
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		// A fixed seed makes the three spins repeatable.
		SlotRandom.Seed(1);
		for (int i = 0; i < 3; i++)
		{
			Spin(root);
		}
		// Each bet adds 5%. For example, a bet of 1,000 gives 3 × 50 = 150. The doubles are
		// compared exactly, so the bet must give exact products.
		Assert.Equal(3 * Player.BetAmount * 0.05, Player.MoneyInThePiggyBank);
		double bank = Player.MoneyInThePiggyBank;
		BackToLobby();

		GameHost.Click("PiggyBank/PiggyBankButton");
		EngineHost.RunFrames(5);
		Assert.Equal("Break Now for $2.99", Text("PiggyBankCollectDialog(Clone)/OkButton/Content/Label"));
		Assert.Equal(Util.CreditFormat(bank), Text("PiggyBankCollectDialog(Clone)/DescriptionText"));
		GameHost.Click("PiggyBankCollectDialog(Clone)/OkButton");
		EngineHost.RunFrames(5);
		Assert.Equal(PurchaseMessageDialog.DefaultErrorText, Text("PurchaseExecutor(Clone)/MessageDialog/Text"));
		// The unpaid attempt must leave the bank untouched.
		Assert.Equal(bank, Player.MoneyInThePiggyBank);
		GameHost.Click("PurchaseExecutor(Clone)/MessageDialog/CloseButton");
		EngineHost.RunFrames(5);

		double credits = Player.Credits;
		IAP.SucceedNextPurchase();
		GameHost.Click("PiggyBankCollectDialog(Clone)/OkButton");
		EngineHost.RunFrames(30);
		Assert.Equal(credits + bank, Player.Credits);
		Assert.Equal(0, Player.MoneyInThePiggyBank);
		Assert.Equal(1, Player.PiggyBanksPurchased["piggy_1"]);
	}

	// F5: a purchase's VIP points raise the player's tier: the celebration shows the points, the first tier opens
	// the VIP member card and the VIPFirstTime offer, and the lobby's VIP card shows the new tier.
	[Fact]
	public void F5_VIPPointsRaiseTheTier()
	{
		Boot();
		Assert.Equal("BRONZE", Text("LobbyOrthoLogic/VIPCardView/TierNameText"));

		GameHost.Click("LobbyOrthoLogic/PurchaseButtonWithDeal");
		EngineHost.RunFrames(5);
		Assert.Equal("+500 VIP", Text("VIPPurchaseDialogWithPages(Clone)/Row2/VIPPointText"));
		IAP.SucceedNextPurchase();
		GameHost.Click("VIPPurchaseDialogWithPages(Clone)/Row2/BuyButton");
		EngineHost.RunFrames(90);
		// The 500 points of Row2's package reach Silver (tier 1) exactly.
		Assert.Equal(500, VIPUserEx.GetVIPPoints(Player));
		Assert.Equal(1, VIPUserEx.CalculateVIPTier(Player));
		Assert.Equal("+500 VIP", Text("PurchaseExecutor(Clone)/CelebrationDialog/VIPText"));
		Assert.Equal("SILVER", Text("LobbyOrthoLogic/VIPCardView/TierNameText"));

		GameHost.Click("PurchaseExecutor(Clone)/CelebrationDialog/CloseButton");
		EngineHost.RunFrames(10);
		Assert.Equal("75", Text("SpecialOfferDialog(Clone)/PercentageDiscount"));
		GameHost.Click("SpecialOfferDialog(Clone)/CloseButton");
		EngineHost.RunFrames(10);
		Assert.Equal("SILVER VIP", Text("VIPMemberDialog(Clone)/TierNameText"));
		// Gold is 2,000 points beyond Silver's 500.
		Assert.Equal("2,000 points to Gold VIP", Text("VIPMemberDialog(Clone)/NextTierText"));
		Assert.NotNull(EngineHost.Find("VIPMemberDialog(Clone)/IntroRoot"));

		// the lobby's VIP button opens the member card again
		CloseDialogs();
		GameHost.Click("LobbyOrthoLogic/VIPCardButton");
		EngineHost.RunFrames(5);
		Assert.Equal("2,000 points to Gold VIP", Text("VIPMemberDialog(Clone)/NextTierText"));
	}

	// F6: from level 8 the lobby's rocket card button opens the album (no card yet; its info button the FTUE
	// panes); a package granting a RocketCardPack drops five distinct cards: the grant dialog opens onto them and
	// the album has them.
	// (The level-up drop is MachineJobTests' level-up test; drops per spin are in RocketCardRewardsAndDropRates.)
	[Fact]
	public void F6_RocketCardsFromAPurchase()
	{
		Boot();
		// The button is absent below level 8.
		Assert.Null(EngineHost.Find("RocketCards/RocketCardButton"));
		RestartBelowLevel(9);

		GameHost.Click("RocketCards/RocketCardButton");
		EngineHost.RunFrames(5);
		Assert.Equal("sevens_cover", Sprite("RocketCard_Album(Clone)/CollectionImage"));
		Assert.Equal("Cherry Seven", Text("RocketCard_Album(Clone)/RocketCard1/Title"));
		Assert.Equal(0, CardsCollected());
		GameHost.Click("RocketCard_Album(Clone)/InfoButton");
		EngineHost.RunFrames(5);
		Assert.NotNull(EngineHost.Find("RocketCard_FTUE(Clone)/Pane1"));
		GameHost.Click("RocketCard_FTUE(Clone)/RightButton");
		Assert.NotNull(EngineHost.Find("RocketCard_FTUE(Clone)/Pane2"));
		Assert.Null(EngineHost.Find("RocketCard_FTUE(Clone)/Pane1"));
		CloseDialogs();

		GameHost.Click("LobbyOrthoLogic/PurchaseButtonWithDeal");
		EngineHost.RunFrames(5);
		Assert.Equal("+1 Fortune Packs!", Text("VIPPurchaseDialogWithPages(Clone)/Row2/RocketCardRewardText"));
		IAP.SucceedNextPurchase();
		GameHost.Click("VIPPurchaseDialogWithPages(Clone)/Row2/BuyButton");
		EngineHost.RunFrames(30);
		Assert.Equal(5, CardsCollected());
		CloseDialogsUntil<RocketCardGrantDialog>();
		EngineHost.RunFrames(5);
		// Pane2 (the cards) shows only after Pane1's OpenButton.
		Assert.Null(EngineHost.Find("RocketCard_GrantCards(Clone)/Pane2"));
		GameHost.Click("RocketCard_GrantCards(Clone)/Pane1/OpenButton");
		EngineHost.RunFrames(5);
		// Missing titles give null and are left out of the count, so all five cards must be found
		// and distinct.
		string[] titles = Enumerable.Range(1, 5).Select(i => Text("RocketCard_GrantCards(Clone)/Pane2/RocketCard" + i + "/Title")).ToArray();
		Assert.Equal(5, titles.Distinct().Count(t => t != null));
		GameHost.Click("RocketCard_GrantCards(Clone)/Pane2/AlbumButton");
		EngineHost.RunFrames(5);
		Assert.NotNull(Open<RocketCardAlbumDialog>());
	}

	// A purchase the store charged while the game ended before its answer arrived (the store's purchase screen
	// paused the game, which saved the purchase record) is consumed and granted at the next start.
	[Fact]
	public void LeftoverPurchaseIsGrantedAtTheNextStart()
	{
		Boot();
		double credits = Player.Credits;
		IAP.SucceedNextPurchase();
		// This is a paid purchase whose result is never processed. The pause makes the game save
		// the purchase record before the reboot.
		PlatformConstants.PurchaseManager.Purchase(PlatformConstants.PurchaseManager.GetPackageByName("credits_1"), "test");
		EngineHost.Pause(true);

		GameHost.BootToLobby(false);
		Assert.Equal(credits + 400000, Player.Credits);
		// credits_1 grants 20 VIP points.
		Assert.Equal(20, VIPUserEx.GetVIPPoints(Player));
		Assert.Empty(IAP.androidPurchasedItems);
		Assert.Empty(Player.PotentiallyUnconsumedSkus);

		// A second start must not grant the same purchase again.
		GameHost.BootToLobby(false);
		Assert.Equal(credits + 400000, Player.Credits);
	}

	// The receipt validator (pointed at this machine) decides: the product id back = Real, anything else = Fake
	// (the player is marked); with StrictPurchaseGranting on for such a player only a Real answer grants, and it
	// grants the package verified, not an unpaid one tried before it (sale_1 here: the store answers unpaid).
	[Fact]
	public void ReceiptVerificationAndStrictGranting()
	{
		Boot();
		string answer = null;
		string address = EngineHost.ServerAddress;
		using (var server = new System.Net.HttpListener())
		{
			// A random port lowers the chance of colliding with a port already in use.
			int port = new System.Random().Next(20000, 40000);
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			// The game's server calls go to this listener until the finally block restores the
			// address.
			EngineHost.ServerAddress = "http://127.0.0.1:" + port;
			System.Threading.Tasks.Task.Run(() =>
			{
				while (server.IsListening)
				{
					System.Net.HttpListenerContext context;
					// Stop makes GetContext throw, which ends the loop.
					try { context = server.GetContext(); } catch { return; }
					string form = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
					string product = Uri.UnescapeDataString(form.Split('&').First(f => f.StartsWith("product=")).Substring(8));
					// With answer null the listener echoes the product id back, which counts as
					// Real. Any set answer counts as Fake.
					byte[] reply = System.Text.Encoding.UTF8.GetBytes(answer ?? product);
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
			});
			try
			{
				Func<string, double> buy = name =>
				{
					double before = Player.Credits;
					// sale_1 gets no SucceedNextPurchase, so the store answers unpaid for it.
					if (name != "sale_1")
					{
						IAP.SucceedNextPurchase();
					}
					PlatformConstants.PurchaseManager.Purchase(PlatformConstants.PurchaseManager.GetPackageByName(name), "test");
					EngineHost.RunFrames(5);
					return Player.Credits - before;
				};

				int events = RocketAmplitude.Instance.Events.Count;
				Assert.Equal(400000, buy("credits_1"));
				Assert.Contains("purchase_verified", RocketAmplitude.Instance.Events.Skip(events));
				Assert.True(Player.Stats.PayerStatusVerified);
				Assert.False(Player.HasFlag("HasEverFailedPurchase"));

				answer = "refused";
				UserManager.Instance.SetExperimentOverrideAdmin("StrictPurchaseGranting", 1);
				// Strict granting applies only to a player already marked. This Fake answer still
				// grants and marks the player.
				Assert.Equal(400000, buy("credits_1"));
				Assert.True(Player.HasFlag("HasEverFailedPurchase"));
				Assert.Contains("purchase_invalid", RocketAmplitude.Instance.Events.Skip(events));

				// Now marked, the Fake answer grants nothing.
				Assert.Equal(0, buy("credits_1"));
				Assert.Equal(0, buy("sale_1"));
				answer = null;
				// The Real answer grants credits_1's 400,000, not sale_1 tried before it.
				Assert.Equal(400000, buy("credits_1"));
			}
			finally
			{
				server.Stop();
				// Restored even on failure, so later tests do not call a stopped listener.
				EngineHost.ServerAddress = address;
			}
		}
	}

	// Open and queued dialogs.
	static DialogView[] Dialogs()
	{
		return UI.DialogManager.GetCurrentDialogs().Concat(UI.DialogManager.GetQueuedDialogs()).ToArray();
	}

	// The offers the open and queued offer dialogs show.
	static SpecialOffer[] Offers()
	{
		// The field is private and read by name: renaming it makes GetField return null and this
		// throws.
		FieldInfo offer = typeof(SpecialOfferDialog).GetField("CurrentOffer", BindingFlags.Instance | BindingFlags.NonPublic);
		return Dialogs().OfType<SpecialOfferDialog>().Select(d => (SpecialOffer)offer.GetValue(d)).ToArray();
	}

	static string[] Page(string page, int expected)
	{
		// expected is the number of packages the page asks for.
		return PlatformConstants.PurchaseManager.GetPackagesForPage(page, expected).Select(p => p.Name).ToArray();
	}

	// Pages keep the entries whose conditions hold (the OOC page offers credits_1 only until it was bought, the
	// main page the sale packages only in the welcome-sale tenure), take the cheapest, or with DeluxeDynamicBuyPage
	// the window around the last purchase; IncludeVIP credits grow with the tier, the base stays.
	[Fact]
	public void BuyPagePackagesFollowConditionsPurchasesAndTier()
	{
		Boot();
		Assert.Equal(new[] { "credits_1", "credits_2" }, Page("OutOfCreditsPage", 2));
		Assert.Equal(new[] { "credits_1", "sale_1", "sale_2", "sale_3", "credits_5", "credits_6" }, Page("MainPage", 6));

		Player.SetFlag("purchased_credits_1");
		// Once credits_1 is bought, the page falls back to the next two cheapest.
		Assert.Equal(new[] { "credits_2", "credits_3" }, Page("OutOfCreditsPage", 2));
		Player.UnsetFlag("purchased_credits_1");
		PlatformConstants.PurchaseManager.LastPurchasedPackage = PlatformConstants.PurchaseManager.GetPackageByName("credits_3");
		UserManager.Instance.SetExperimentOverrideAdmin("DeluxeDynamicBuyPage", 1);
		// With DeluxeDynamicBuyPage the page takes the window around the last purchase (credits_3)
		// instead of the cheapest.
		Assert.Equal(new[] { "credits_2", "credits_3" }, Page("OutOfCreditsPage", 2));

		// 40 days after install the player is past the welcome-sale tenure, so the sale packages
		// leave the main page.
		Player.Stats.InstallDate = DateTime.UtcNow.AddDays(-40);
		Assert.Equal(new[] { "credits_1", "credits_2", "credits_3", "credits_4", "credits_5", "credits_6" }, Page("MainPage", 6));

		PurchasePackage bronze = PlatformConstants.PurchaseManager.GetPackageByName("credits_1");
		VIPUserEx.AddVIPPoints(Player, 500, "test");
		PurchasePackage silver = PlatformConstants.PurchaseManager.GetPackageByName("credits_1");
		// bronze was fetched before the points and keeps 400,000. A lookup gives values for the
		// tier at that time.
		Assert.Equal(400000, bronze.GetGrantValue("Credits"));
		// At Silver, 440,000 is the 400,000 base plus 10%. Base_Credits stays 400,000.
		Assert.Equal(440000, silver.GetGrantValue("Credits"));
		Assert.Equal(400000, silver.GetGrantValue("Base_Credits"));
	}

	// A sale runs for its duration from when the player first saw it, hides for its cooldown, then starts again;
	// it is not offered to a VIP whose tier bonus is larger; the lobby opens its dialog once per lobby cooldown.
	[Fact]
	public void SaleWindowVIPTierAndLobbyCooldown()
	{
		GameHost.BootToLobby();
		Assert.NotNull(Open<SaleDialog>());
		Sale sale = SaleManager.Instance.Sales.Single(x => x.Key == "WelcomeSale");
		Assert.StartsWith("47:59:", SaleManager.Instance.FormatRemainingTime(sale));

		Player.SaleTimestamps["WelcomeSale"] = DateTime.UtcNow.AddHours(-50);
		// 50 hours after first view, the 48-hour sale is over and in its cooldown.
		Assert.False(SaleManager.Instance.IsEligible(sale));
		Assert.Equal("N/A", SaleManager.Instance.FormatRemainingTime(sale));
		Player.SaleTimestamps["WelcomeSale"] = DateTime.UtcNow.AddHours(-73);
		// At 73 hours the cooldown is over. Checking eligibility starts the sale again from now,
		// as the next assert shows.
		Assert.True(SaleManager.Instance.IsEligible(sale));
		Assert.True(DateTime.UtcNow - Player.SaleTimestamps["WelcomeSale"] < TimeSpan.FromMinutes(1));

		VIPUserEx.AddVIPPoints(Player, 12500, "test");
		// At 12,500 points the tier bonus is still smaller than the sale, but at 40,000 it is
		// larger.
		Assert.True(SaleManager.Instance.IsEligible(sale));
		VIPUserEx.AddVIPPoints(Player, 40000 - 12500, "test");
		Assert.False(SaleManager.Instance.IsEligible(sale));

		Player.SetResource("VIPPoints", 0);
		UserManager.Instance.Save(true);
		GameHost.BootToLobby(false);
		// The VIP points are reset so that only the lobby cooldown can keep the dialog shut after
		// the reboot.
		Assert.Null(Open<SaleDialog>());
	}

	// Offers answer their trigger only: the deal is for non-payers, a viewed offer waits for its cooldown, the
	// VIP level-up offer needs its tier, an offer smaller than the player's VIP bonus is not made unless it ignores
	// VIP logic; the thank-you offer doubles the last purchase's credits at its price.
	[Fact]
	public void SpecialOffersFollowTriggerConditionsVIPAndCooldown()
	{
		Boot();
		SpecialOfferManager offers = SpecialOfferManager.Instance;
		Assert.Equal("StarterDeal", offers.GetActiveOffer<SpecialDealTrigger, TriggerParams>(new TriggerParams()).Key);
		Player.Stats.PayerStatus = true;
		// The deal is for non-payers only.
		Assert.Null(offers.GetActiveOffer<SpecialDealTrigger, TriggerParams>(new TriggerParams()));

		SpecialOffer thanks = offers.GetActiveOffer<BuyPageSuccessTrigger, TriggerParams>(new TriggerParams());
		Assert.Equal("ThankYouOffer", thanks.Key);
		PlatformConstants.PurchaseManager.LastPurchasedPackage = PlatformConstants.PurchaseManager.GetPackageByName("credits_2");
		PurchasePackage twice = PlatformConstants.PurchaseManager.GetPackageByName(thanks.PackageName);
		// The thank-you offer doubles credits_2's 1,100,000 at credits_2's price of 499.
		Assert.Equal(2 * 1100000, twice.GetGrantValue("Credits"));
		Assert.Equal(499, twice.Price);
		thanks.LastViewed = DateTime.UtcNow.AddHours(-23);
		// The offer's cooldown ends between 23 and 25 hours after it was viewed.
		Assert.Null(offers.GetActiveOffer<BuyPageSuccessTrigger, TriggerParams>(new TriggerParams()));
		thanks.LastViewed = DateTime.UtcNow.AddHours(-25);
		Assert.NotNull(offers.GetActiveOffer<BuyPageSuccessTrigger, TriggerParams>(new TriggerParams()));

		// Tier 1 has no VIPLevelUp offer. Gold (tier 2) has one.
		Assert.Null(offers.GetActiveOffer<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(new VIPLevelUpTriggerParams(1)));
		Assert.Equal("VIPGoldOffer", offers.GetActiveOffer<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(new VIPLevelUpTriggerParams(2)).Key);

		VIPUserEx.AddVIPPoints(Player, 100000, "test");
		// 100,000 points give a VIP bonus larger than the BuyPageCancel offer.
		Assert.Null(offers.GetActiveOffer<BuyPageCancelTrigger, TriggerParams>(new TriggerParams()));
		Assert.Equal("VIPWelcomeOffer", offers.GetActiveOffer<VIPFirstTimeTrigger, TriggerParams>(new TriggerParams()).Key);
	}

	// Bets feed the bank by the tier of what it holds (5% below 2M, 2% below 5M, 1% below 10M); from 10M it is
	// full: bets add nothing and the pig shows full; without the PiggyBank experiment nothing is added.
	[Fact]
	public void PiggyBankContributionTiersAndFullBank()
	{
		Boot();
		PiggyBankManager bank = PiggyBankManager.Instance;
		Func<double, double, double> bet = (money, amount) =>
		{
			Player.MoneyInThePiggyBank = money;
			bank.OnBet(amount);
			return Player.MoneyInThePiggyBank - money;
		};
		// Each bet is 1,000: 5% gives 50, 2% gives 20, 1% gives 10, and a full bank gives 0.
		Assert.Equal(50, bet(0, 1000));
		Assert.Equal(20, bet(3000000, 1000));
		Assert.Equal(10, bet(7000000, 1000));
		Assert.Equal(0, bet(10000000, 1000));
		Assert.True(bank.IsPiggyBankFull());
		// The pig image is refreshed by hand because the direct call to OnBet does not refresh it.
		UnityEngine.Object.FindObjectOfType<PiggyBankLobbyLogic>().UpdateCurrentPiggyBankImage();
		Assert.Equal("piggy_bank_full", Sprite("PiggyBank/PiggyIcon"));

		UserManager.Instance.SetExperimentOverrideAdmin("PiggyBank", 0);
		Assert.Equal(0, bet(0, 1000));
	}

	// Tiers by points (Silver from 500); the first tier-up opens the member card and the VIPFirstTime offer, a
	// later one the VIPLevelUp offer of its tier and the card again, never the first-time offer; the VIP toaster
	// (only LevelUpV2Dialog opens it, which nothing creates) shows the tier and counts the points up.
	[Fact]
	public void VIPTierUpsOpenTheirDialogsAndOffers()
	{
		Boot();
		Assert.Equal(0, VIPUserEx.CalculateVIPTier(Player));
		VIPUserEx.AddVIPPoints(Player, 499, "test");
		// 499 points are one short of Silver's 500.
		Assert.Equal(0, VIPUserEx.CalculateVIPTier(Player));

		UserManager.Instance.AddVIPPoints(1, "test");
		EngineHost.RunFrames(5);
		Assert.Equal(new[] { "VIPWelcomeOffer" }, Offers().Select(o => o.Key));
		Assert.Equal("SILVER VIP", Dialogs().OfType<VIPMemberDialog>().Single().TierNameText.text);
		CloseDialogs();

		UserManager.Instance.AddVIPPoints(2000, "test");
		EngineHost.RunFrames(5);
		Assert.Equal(2, VIPUserEx.CalculateVIPTier(Player));
		Assert.Equal(new[] { "VIPGoldOffer" }, Offers().Select(o => o.Key));
		Assert.Equal("GOLD VIP", Dialogs().OfType<VIPMemberDialog>().Single().TierNameText.text);
		CloseDialogs();

		// Level 10 is set directly, without the level-up flow, before the toaster is shown.
		Player.Exp = GameConfig.Instance.Levels.First(l => l.LevelNum == 10).RequiredExp;
		Player.UpdateLevel();
		UI.ShowVIPToaster(new Assets.SlotMachineLogic.ToasterConfig { IgnoreDuration = true });
		EngineHost.RunFrames(90);
		VIPToasterView toaster = UnityEngine.Object.FindObjectOfType<VIPToasterView>();
		Assert.Equal("VIP TIER: Gold", toaster.TitleText.text);
		// The toaster shows the 2,500 points held after 500 + 2,000, with Gold's next tier at
		// 12,500.
		Assert.Equal("NEXT TIER: 12,500", toaster.DescriptionText.text);
		Assert.Equal("2,500", toaster.BarValueText.text);
	}

	// Cards need level 8; a completed collection pays its reward once, a completed album its bonus once; drops
	// per spin follow the album's rate for the bet (2% below 1,000, 5% below 10,000, 10% above).
	[Fact]
	public void RocketCardRewardsAndDropRates()
	{
		Boot();
		Resource single = new Resource { Name = "RocketCardIndividual", Count = 1 };
		// Before level 8 a card grant is refused.
		Assert.False(RocketCardManager.Instance.ProcessRocketCardFromResourceGrant(single));
		RestartBelowLevel(9);
		RocketCardManager cards = RocketCardManager.Instance;

		RocketCardAlbum album = cards.Albums.Values.Single();
		Func<double> grant = () =>
		{
			double before = Player.Credits;
			Assert.True(cards.ProcessRocketCardFromResourceGrant(single));
			return Player.Credits - before;
		};
		foreach (RocketCardModel card in album.Collections[0].Cards)
		{
			card.UserCollect(Player);
		}
		// A completed collection pays once: 500,000 the first time, 0 after.
		Assert.Equal(500000, grant());
		Assert.Contains(Dialogs(), d => d is RocketCardCompletionDialog);
		Assert.Equal(0, grant());
		foreach (RocketCardModel card in album.Collections[1].Cards)
		{
			card.UserCollect(Player);
		}
		// Completing the second collection completes the album, which pays 750,000 plus the
		// 5,000,000 album bonus once.
		Assert.Equal(750000 + 5000000, grant());
		Assert.Equal(0, grant());
		UI.DialogManager.CloseAllDialogs();

		Func<int, int> drops = bet =>
		{
			// Seeding by the bet makes each count repeatable.
			UnityEngine.Random.InitState(bet);
			for (int i = 0; i < 400; i++)
			{
				cards.GrantSpinRocketCards(bet);
			}
			int n = Dialogs().Count(d => d is RocketCardGrantDialog);
			UI.DialogManager.CloseAllDialogs();
			EngineHost.RunFrames(2);
			return n;
		};
		int d100 = drops(100), d5000 = drops(5000), d20000 = drops(20000);
		// 400 spins at 2%, 5% and 10% average 8, 20 and 40 drops. The ranges allow for chance.
		Assert.InRange(d100, 3, 16);
		Assert.InRange(d5000, 12, 32);
		Assert.InRange(d20000, 28, 56);
	}

	// The purchase message shows the support button with an error once it has been shown three times before
	// (a purchase shows it twice: waiting, then the error; each purchase has its own executor and message, so
	// a run of failed purchases in the game never reaches it); the button mails support about the package.
	[Fact]
	public void PurchaseErrorOffersSupportFromTheThirdShowing()
	{
		Boot();
		PurchaseMessageDialog message = UnityEngine.Object.Instantiate(Resources.Load<PurchaseMessageDialog>("PurchaseMessageDialog"));
		// This is the first purchase on this message: showings 1 and 2, with no support button.
		message.ShowWaiting();
		message.ShowError("clq_credits_1");
		EngineHost.RunFrames(2);
		Assert.False(message.CustomerSupportButton.gameObject.activeSelf);
		Assert.Equal(PurchaseMessageDialog.DefaultErrorText, message.Text.text);

		message.ShowWaiting();
		// The error is the fourth showing, after three before it, so the support button appears.
		message.ShowError("clq_credits_1");
		Assert.True(message.CustomerSupportButton.gameObject.activeSelf);
		Assert.Equal(PurchaseMessageDialog.DefaultError2Text, message.Text.text);
		message.CustomerSupportButton.SimulateClick();
		Assert.StartsWith("mailto:" + PlatformConstants.SUPPORT_EMAIL, EngineHost.OpenedUrls.Last());
		Assert.Contains("PaymentFailure", EngineHost.OpenedUrls.Last());
	}
}
