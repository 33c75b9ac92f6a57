/*
 * Drives the whole game through GameHost and EngineHost, as a player would. Each test boots to the
 * lobby, clicks objects by hierarchy path and advances frames, then asserts on UI components, user
 * state, scheduled notifications and the URLs the game opened. Shared helpers re-find the UI after
 * scene reloads and read current and queued dialogs together. CloseDialogsUntil dismisses whatever
 * is in front of the dialog under test. ComeBackLater fakes a new session through a pause and
 * resume. Config and Event build conditions, modifiers and events from single-quoted JSON. Several
 * tests switch EngineHost.ServerAddress partway through to change what content can be downloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

// Jobs G1-G8: game events, incentives and notifications, rate the app and the survey, Facebook friends, toasters,
// cross promotion, remote assets, spin stats.
public class EngagementJobTests
{
	/// <summary>
	/// Looked up again on every access, so it still finds the live UILogic after
	/// Application.LoadLevel replaces the scene.
	/// </summary>
	static UILogic UI
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>(); }
	}

	/// <summary>
	/// Builds a new list each call, current dialogs first and then queued ones, so DoesNotContain
	/// checks mean a dialog is neither showing nor waiting.
	/// </summary>
	static List<DialogView> Dialogs
	{
		get { return UI.DialogManager.GetCurrentDialogs().Concat(UI.DialogManager.GetQueuedDialogs()).ToList(); }
	}

	/// <summary>
	/// Walks from the item up to the root, inserting each name at the front, so the path comes out
	/// root first. For example, a button named SendAllButton under FriendsDialog gives
	/// "/FriendsDialog/SendAllButton".
	/// </summary>
	static void Click(Component item)
	{
		List<string> path = new List<string>();
		for (Transform t = item.transform; t != null; t = t.parent)
		{
			path.Insert(0, t.name);
		}
		GameHost.Click("/" + string.Join("/", path));
	}

	// The player closes the dialogs queued before the one of type T until that one is open (and has started).
	static T CloseDialogsUntil<T>() where T : DialogView
	{
		// Gives up after 20 rounds. A round either returns or runs two frames, so the wait is at
		// most about 40 frames before it throws.
		for (int i = 0; i < 20; i++)
		{
			T wanted = UI.DialogManager.GetCurrentDialogs().OfType<T>().FirstOrDefault();
			// Being among the current dialogs is not enough; the dialog must also be active in the
			// hierarchy.
			if (wanted != null && wanted.gameObject.activeInHierarchy)
			{
				EngineHost.RunFrames(1);
				return wanted;
			}
			DialogView front = UI.DialogManager.GetCurrentDialogs().FirstOrDefault();
			// Closes the front dialog only when the wanted one is not yet current, so a wanted
			// dialog that is current but still inactive is never closed by mistake; the loop just
			// waits more frames.
			if (front != null && wanted == null)
			{
				front.Close();
			}
			EngineHost.RunFrames(2);
		}
		// The message lists every current and queued dialog type, which shows what blocked the
		// wanted one.
		throw new InvalidOperationException(typeof(T).Name + " never opened: " + string.Join(",", Dialogs.Select(d => d.GetType().Name)));
	}

	// The player leaves and comes back after a while: a new session.
	static void ComeBackLater()
	{
		// Moves the end of the last session a day back between pause and resume, so the resume
		// counts as a new session. Two calls in a row give the third session that the rating tests
		// need.
		EngineHost.Pause(true);
		UserManager.Instance.User.Stats.LastPossibleSessionEnd = DateTime.UtcNow.AddDays(-1);
		EngineHost.Pause(false);
	}

	static SimpleMachineRoot EnterClassicSevens()
	{
		GameHost.Click("ClassicSevensLobbyCard(Clone)");
		SimpleMachineRoot root = null;
		// The lambda assigns root as it polls. The wait ends only once the root exists and its
		// Logic is set, within 300 frames; the 30 frames after that let the machine settle before
		// any click.
		Assert.True(EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null && root.Logic != null, 300));
		EngineHost.RunFrames(30);
		return root;
	}

	static List<object> Config(string json)
	{
		// Swaps every single quote for a double quote, so test JSON can be written without
		// escapes; any apostrophe inside a value is swapped too. The top level must be a JSON
		// array, because MiniJSON returns List<object> for arrays and the cast throws on anything
		// else.
		return (List<object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
	}

	static GameEvent Event(string key, string conditions, string modifiers)
	{
		// The key serves as the event's name, as the condition owner and inside the title "<key>
		// starts", which the start notification later carries.
		return new GameEvent(key, null, Color.white, "", key + " starts", "", Condition.ParseConditions(Config(conditions), key), Modifier.ParseModifiers(Config(modifiers)));
	}

	[Fact]
	public void G1_TheActiveEventOpensItsDialogInTheLobbyAndItsModifiersApply()
	{
		// Booting against the content server is what makes the Gold Rush event and its images
		// available.
		GameHost.BootToLobby(server: GameHost.ContentServer);
		User user = UserManager.Instance.User;

		GameEventDialog dialog = CloseDialogsUntil<GameEventDialog>();
		Assert.Equal("Gold Rush is coming soon!", dialog.ComingSoon.text);
		// The pattern accepts any day count, so the check does not depend on today's date.
		Assert.Matches(@"^\d+ Days Remaining$", dialog.TimeRemaining.text);
		Assert.Equal("Image", dialog.EventImage.ScreenText);
		// The seen date recorded here is what later throttles the dialog to once every four hours.
		Assert.True(user.Dates.ContainsKey("Event_GoldRush_DialogSeen"));

		// Gold Rush: XP x2 on every machine, the hourly bonus twice as often and twice as big
		Assert.Equal(2.0, UserManager.Instance.GetExpMultiplier("ClassicSevens"));
		// Halving the minutes makes the bonus twice as often; for example, a configured 60 minutes
		// gives a duration of 30.
		Assert.Equal(GameConfig.Instance.ManagedGameConfig.DailyBonusMinutes * 0.5, user.DailyBonusMinuteDuration);
		// The buff equals the level's rounded bonus, so the payout adds up to twice the base.
		Assert.Equal(Math.Round(user.Level.DailyBonus), user.DailyBonusCreditBuff);

		// its action opens the buy page (PurchaseDialog modifier "Open")
		Click(dialog.ActionButton);
		EngineHost.RunFrames(2);
		// The action both closes the event dialog and queues the paged VIP purchase dialog.
		Assert.DoesNotContain(Dialogs, d => d is GameEventDialog);
		Assert.Single(Dialogs.OfType<VIPPurchaseDialogWithPages>());
	}

	[Fact]
	public void G2_IncentivesScheduleTheirNotificationsAndADueRewardIsCollectedOnceOnReturn()
	{
		// The scheduled list outlives a single boot, so it is cleared first; the checks then see
		// only what this boot scheduled.
		ELANManager.Scheduled.Clear();
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		Func<int[]> scheduled = () => ELANManager.Scheduled.Select(n => n.Id).OrderBy(id => id).ToArray();
		// Six incentive notification ids must be scheduled at boot. 11000 is the day-1 retention
		// incentive's forced id, as used further down.
		Assert.Subset(new HashSet<int>(scheduled()), new HashSet<int> { 11000, 12000, 13000, 14000, 15000, 16000 });
		// The bonus-ready notification (2000) does not exist until the bonus is collected.
		Assert.DoesNotContain(2000, scheduled());
		// the next event's start (Temple Weekend on weekdays; on Saturday and Sunday it is the active one: no next event)
		Assert.Equal(GameEventManager.Instance.NextEvent != null, scheduled().Contains(2002));

		// collecting the hourly bonus schedules the "bonus ready" notification (moved out of the night: before 9:00 or
		// from 22:00 local time it fires at 9:00) and the "welcome back" one (tomorrow 20:00)
		Func<DateTime, DateTime> daytime = t => t.Hour < 9 ? t.Date.AddHours(9) : t.Hour >= 22 ? t.Date.AddDays(1).AddHours(9) : t;
		// The exact moment of the click inside the frames is unknown, so the expected times are
		// bracketed between before the click and after the frames.
		DateTime clicked = DateTime.Now;
		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		EngineHost.RunFrames(40);
		DateTime after = DateTime.Now;
		ELANManager.Notification ready = ELANManager.Scheduled.Single(n => n.Id == 2000);
		// FireTime is turned into local time because the night rule works in local hours; the
		// lower bound allows one second of rounding.
		Assert.InRange(ready.FireTime.ToLocalTime(), daytime(clicked.AddMinutes(user.DailyBonusMinuteDuration)).AddSeconds(-1), daytime(after.AddMinutes(user.DailyBonusMinuteDuration)));
		ELANManager.Notification welcomeBack = ELANManager.Scheduled.Single(n => n.Id == 2001);
		// Welcome back is expected at 20:00 on the day after the click date, with a minute of
		// leeway on each side.
		Assert.InRange(welcomeBack.FireTime.ToLocalTime(), clicked.Date.AddDays(1).AddHours(20).AddMinutes(-1), after.Date.AddDays(1).AddHours(20).AddMinutes(1));
		// The title is formatted with the level's bonus truncated to an int.
		Assert.Equal(string.Format(GameStrings.WelcomeBackBonusIncentiveTitle, (int)user.Level.DailyBonus), welcomeBack.Title);

		// a day later the player comes back: the day-1 retention reward is paid once
		RetentionIncentive day1 = user.PendingIncentives.OfType<RetentionIncentive>().Single(i => i.Notif.ForcedID == 11000);
		// Moving the target time a minute into the past makes the reward due without waiting a
		// real day.
		day1.TargetTime = DateTime.UtcNow.AddMinutes(-1);
		double credits = user.Credits;
		// The resume after a pause is what checks and pays due incentives: 500,000 credits here.
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(credits + 500000, user.Credits);
		// The collect resource counts one payout, and the incentive leaves the pending list.
		Assert.Equal(1, user.GetResource("RetentionD1Collect").Count);
		Assert.DoesNotContain(day1, user.PendingIncentives);
		// A second pause and resume must not pay again, since the incentive is no longer pending.
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(credits + 500000, user.Credits);

		// the menu's jewel shows until the menu is opened, then stays hidden for 5 to 8 days
		NotifJewel jewel = UnityEngine.Object.FindObjectOfType<NotifJewel>();
		Assert.True(jewel.gameObject.activeInHierarchy);
		GameHost.Click("LobbyOrthoLogic/MenuButtonSM");
		// The jewel's own object is switched off (activeSelf), not just hidden by a parent.
		Assert.False(jewel.gameObject.activeSelf);
		// The hide-until date is stored under the jewel's key and must fall between five and eight
		// days from now.
		Assert.InRange(user.Dates[jewel.DateTimeKey], DateTime.UtcNow.AddDays(5), DateTime.UtcNow.AddDays(8));
	}

	[Fact]
	public void G3_ABigWinInTheThirdSessionOffersTheRatingAndFiveStarsPayAndOpenTheStore()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		// Two new sessions make the machine visit the third session, which the rating offer
		// requires.
		ComeBackLater();
		ComeBackLater();
		SimpleMachineRoot root = EnterClassicSevens();

		// Seeding fixes the spin's outcome; the test expects it to pay at least ten times the bet,
		// which is what offers the rating.
		SlotRandom.Seed(35);
		GameHost.Click("SpinButton");
		// Up to 3000 frames are allowed for the reels and the win display to finish before the
		// rating dialog is queued.
		Assert.True(EngineHost.RunUntil(() => Dialogs.OfType<RateAppDialogV2>().Any(), 3000));
		Spin spin = root.MainMachineView.LastSpinResult.Spin;
		Assert.True(spin.GetCreditsAwarded() >= 10 * spin.BetAmount);
		RateAppDialogV2 rate = CloseDialogsUntil<RateAppDialogV2>();
		Assert.Equal("1,000,000 Credits", rate.CreditTextField.text);
		// Opening the rating dialog leaves the RatingSessionDays resource at zero.
		Assert.Equal(0, user.GetResource("RatingSessionDays").Count);

		// Index 4 is the fifth star. Choosing it lights all five stars and turns the submit button
		// green.
		Click(rate.StarButtons[4]);
		Assert.All(rate.StarImages, star => Assert.Equal("rateapp_star_fun", star.ScreenText));
		Assert.Equal("ui_button_chrome_green", rate.SubmitButtonImage.ScreenText);
		double credits = user.Credits;
		Click(rate.SubmitButton);
		EngineHost.RunFrames(2);
		// Submitting pays the 1,000,000 credits shown in the dialog and records LastRatingDate.
		Assert.Equal(credits + 1000000, user.Credits);
		Assert.NotNull(user.GetDate("LastRatingDate"));

		RateAppDialogV2FiveStar review = CloseDialogsUntil<RateAppDialogV2FiveStar>();
		Click(review.AcceptButton);
		EngineHost.RunFrames(2);
		// Accepting the five-star follow-up pays another 2,000,000 (3,000,000 above the snapshot)
		// and opens the store URL from RateAppConfig.
		Assert.Equal(credits + 3000000, user.Credits);
		Assert.Equal(PlatformConstants.GetConfig<RateAppConfig>().Url, EngineHost.OpenedUrls.Last());
		// Once a rating is recorded, even a win of 100 times the bet no longer qualifies to show
		// the dialog.
		Assert.False(RateAppDialogV2.CanShowFromMultiplier(100));
	}

	[Fact]
	public void G4_TheFriendsTabsShowThatNoFriendsPlayYetWhenNotLoggedIn()
	{
		GameHost.BootToLobby();
		MFSDialog friends = UnityEngine.Object.FindObjectOfType<MFSDialog>();
		// The Facebook SDK reports no login, so no friend data is loaded.
		Assert.False(Facebook.Unity.FB.IsLoggedIn);

		// no friends play yet: the panel opens on the suggested (invitable) tab, empty too
		GameHost.Click("FriendsButton");
		EngineHost.RunFrames(2);
		Assert.False(friends.Loading.activeSelf);
		Assert.True(friends.SuggestedToggle.IsOn);
		// On the suggested tab the no-friends message stays hidden. Send all is disabled both
		// ways: its collider is off and its sprite is gray.
		Assert.False(friends.NoFriendsDisplay.activeSelf);
		Assert.False(friends.SendAllButton.GetComponent<Collider>().enabled);
		Assert.Equal("ui_button_chrome_gray", friends.SendAllButton.GetComponentInChildren<tk2dSlicedSprite>().ScreenText);

		GameHost.Click("FriendsDialog/PlayingToggle");
		EngineHost.RunFrames(2);
		Assert.True(friends.PlayingToggle.IsOn);
		// Only the playing tab shows the "No friends playing yet" text.
		Assert.True(friends.NoFriendsDisplay.activeSelf);
		Assert.Equal("No friends playing yet", friends.NoFriendsDisplay.GetComponent<tk2dTextMesh>().text);

		GameHost.Click("FriendsDialog/SuggestedToggle");
		EngineHost.RunFrames(2);
		Assert.True(friends.SuggestedToggle.IsOn);
		Assert.False(friends.NoFriendsDisplay.activeSelf);
		// Back on the suggested tab no friend cells exist, so the list is empty rather than
		// hidden.
		Assert.Empty(friends.GetComponentsInChildren<FBFriendCell>());
	}

	[Fact]
	public void G5_JackpotsOthersWonToastInTheirLegacyMachineOneAfterTheOther()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		// Level 2 is set before the lobby reloads, so the reloaded lobby is built for that level
		// before the legacy machine is entered.
		user.Level = GameConfig.Instance.Levels.First(l => l.LevelNum == 2);
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
		GameHost.Click("LegacySevensLobbyCard(Clone)");
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameLogic>() != null, 300));
		EngineHost.RunFrames(30);
		// No toast is showing on entering, so any toast after that comes from the dates set below.
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<ToasterView>());

		// hours later: other players have won this machine's mini (cap 20,000) and major (cap 200,000) jackpots
		user.SetDate("Jackpot_LegacySevens_MiniJackpot", DateTime.UtcNow.AddSeconds(-16000));
		user.SetDate("Jackpot_LegacySevens_MajorJackpot", DateTime.UtcNow.AddSeconds(-31000));
		user.SetDate("Jackpot_TempleGates_MiniJackpot", DateTime.UtcNow.AddSeconds(-21000));
		EngineHost.RunFrames(1);
		ToasterView mini = UnityEngine.Object.FindObjectsOfType<ToasterView>().Single();
		// The winner pattern is a word, a capital initial and a dot, and the amount is the 20,000
		// cap.
		Assert.Matches(@"^\w+ [A-Z]\. just won the Mini Jackpot: 20,000!$", mini.TitleText.text);
		Assert.Equal(5000, user.GetJackpot("LegacySevens", "MiniJackpot"));

		// a toast stays its 3 seconds (wall clock, as the game times it), then slides out and the next slides in
		System.Diagnostics.Stopwatch shown = System.Diagnostics.Stopwatch.StartNew();
		EngineHost.RunFrames(30);
		// mini == null uses Unity's overloaded equality, which is true once the object is
		// destroyed. The toast may only be gone early if three seconds have passed.
		Assert.True(mini != null || shown.Elapsed.TotalSeconds >= 3);
		if (shown.Elapsed < TimeSpan.FromSeconds(3))
		{
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3) - shown.Elapsed);
		}
		Assert.True(EngineHost.RunUntil(() => mini == null, 30));
		// When the first toast is destroyed, exactly one toast follows: the major one.
		ToasterView major = UnityEngine.Object.FindObjectsOfType<ToasterView>().Single();
		Assert.Matches(@"just won the Major Jackpot: 200,000!$", major.TitleText.text);
		Assert.InRange(user.GetJackpot("TempleGates", "MiniJackpot"), 10000, 10020);
	}

	[Fact]
	public void G6_TheCrossPromotionShowsInTheLobbyDialogCardCarouselAndOutOfCreditsDialog()
	{
		GameHost.BootToLobby(server: GameHost.ContentServer);
		CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
		// The content server's promotion is VegasRoadtrip.
		Assert.Equal("VegasRoadtrip", promo.Id);

		CrossPromoDialog dialog = CloseDialogsUntil<CrossPromoDialog>();
		Assert.Equal("Image", dialog.PromoSprite.ScreenText);
		Assert.True(dialog.PromoSprite.gameObject.activeSelf);

		GameObject card = EngineHost.Find("PageContainer/CrossPromoLobbyCard(Clone)");
		Assert.Equal("Image", card.GetComponent<tk2dSprite>().ScreenText);
		CarouselCrossPromoLogic banner = UnityEngine.Object.FindObjectOfType<CarouselCrossPromoLogic>();
		// The carousel banner holds the very promotion object that the manager returned, not a
		// copy.
		Assert.Same(promo, banner.CrossPromotion);
		Assert.Equal("Image", banner.GetComponentInChildren<tk2dSprite>().ScreenText);

		// (the carousel's banner acts when the carousel shows it: B4)
		Click(dialog.PromoButton);
		GameHost.Click("PageContainer/CrossPromoLobbyCard(Clone)");
		Assert.Equal(new[] { promo.Url, promo.Url }, EngineHost.OpenedUrls);

		// a spin the player cannot afford: the out-of-credits dialog is the one with the promotion
		EnterClassicSevens();
		// 50 credits cannot cover a bet, so the spin click leads to an out-of-credits dialog; it
		// must be the cross-promotion variant.
		UserManager.Instance.User.Credits = 50;
		GameHost.Click("SpinButton");
		OutOfCreditsDialogXPromo outOfCredits = CloseDialogsUntil<OutOfCreditsDialogXPromo>();
		EngineHost.RunFrames(5);
		Assert.Equal("Image", outOfCredits.CrossPromoSprite.ScreenText);
		Assert.True(outOfCredits.CrossPromoSprite.gameObject.activeSelf);
		Click(outOfCredits.CrossPromoSprite);
		// Clicking the sprite opens the same URL a third time, and the dialog then closes.
		Assert.Equal(3, EngineHost.OpenedUrls.Count(u => u == promo.Url));
		EngineHost.RunFrames(5);
		Assert.DoesNotContain(Dialogs, d => d is OutOfCreditsDialogXPromo);
	}

	[Fact]
	public void G7_ARemoteMachineFallsBackOfflineAndPlaysOutOfItsDownloadedBundle()
	{
		// The default server does not serve this bundle, so every download below fails until the
		// server is switched.
		GameHost.BootToLobby();
		GameHost.Click("LobbyOrthoLogic/NextPageButton");
		EngineHost.RunFrames(20);
		LobbyCard card = UnityEngine.Object.FindObjectsOfType<LobbyCard>().Single(c => c.MachineName == "VegasNights");
		BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Single(b => b.Name == "VegasNights");
		// The expected URL puts the content version, the platform and the bundle file name
		// together.
		Assert.Equal("https://cdn.example/ClassicQuest/Content/1.1.0/Android/VegasNights.unity3d", AssetBundleManager.GetBundleUrl(bundle));
		Assert.True(card.RemoteDownloadIcon.activeSelf);

		GameHost.Click("VegasNightsLobbyCard(Clone)");
		Assert.True(card.DownloadProgressBar.gameObject.activeSelf);
		// After the failed download the player stays in the lobby. The progress bar is hidden
		// again, the download icon remains and nothing is loaded.
		EngineHost.RunFrames(30);
		Assert.Equal("LobbyLoader", EngineHost.SceneName);
		Assert.False(card.DownloadProgressBar.gameObject.activeSelf);
		Assert.True(card.RemoteDownloadIcon.activeSelf);
		Assert.False(AssetBundleManager.Instance.IsMachineLoaded("VegasNights"));
		Assert.Null(UnityEngine.Object.FindObjectOfType<LoadTarget>());

		// the machine scene's own download (SlotLoader -> AssetBundleLoader) is retried three times, then it goes back
		GameLogic.JumpToMachine("VegasNights", "Remote", false);
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "SlotLoader", 10));
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 300));
		Assert.Equal(3, RocketAmplitude.Instance.Events.Count(e => e == "MachineLoadRetry"));
		Assert.Contains("MachineLoadFail", RocketAmplitude.Instance.Events);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>());

		// with the content server the card downloads the bundle, the machine comes out of it and plays
		EngineHost.ServerAddress = GameHost.ContentServer;
		GameHost.Click("LobbyOrthoLogic/NextPageButton");
		EngineHost.RunFrames(20);
		GameHost.Click("VegasNightsLobbyCard(Clone)");
		SimpleMachineRoot root = null;
		Assert.True(EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null && root.Logic != null, 300));
		Assert.True(AssetBundleManager.Instance.IsMachineLoaded("VegasNights"));
		Assert.Equal("VegasNights", root.Logic.Config.Name);
		// The bundle has no asset by that name, yet the loaded logic's config still names the
		// machine.
		Assert.Null(SlotLoader.LatestLoader.Bundle.LoadAsset("VegasNights_config_new"));
		EngineHost.RunFrames(30);
		double credits = UserManager.Instance.User.Credits;
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000));
		Spin spin = root.MainMachineView.LastSpinResult.Spin;
		// The balance must move by exactly minus the bet plus the award of the spin that was
		// played.
		Assert.Equal(credits - spin.BetAmount + spin.GetCreditsAwarded(), UserManager.Instance.User.Credits);
	}

	[Fact]
	public void G8_TheHourlySessionEndsWithItsSpinStats()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		GameHost.Click("HourlyBonusLobbyCard(Clone)");
		HourlyBonusMachineRoot root = null;
		Assert.True(EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<HourlyBonusMachineRoot>()) != null && root.Logic != null, 300));
		EngineHost.RunFrames(30);
		// Dialogs shown on entry are closed so that the spin clicks reach the machine.
		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(30);
		HourlyMachineSpecificUI hud = (HourlyMachineSpecificUI)UI.CurrentSlotMachineUI;
		double credits = user.Credits;

		// the spin button opens the 30 second session; its spins are free
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(120);
		// Each seed fixes one spin. Every round clicks twice, five frames apart, then waits until
		// the machine can spin again.
		foreach (int seed in new[] { 8, 11, 13, 14, 15 })
		{
			SlotRandom.Seed(seed);
			GameHost.Click("SpinButton");
			EngineHost.RunFrames(5);
			GameHost.Click("SpinButton");
			Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000));
		}
		// The spins cost nothing, so the balance rises by the awards alone: 1,300.
		Assert.Equal(credits + 1300, user.Credits);

		// the 30 seconds are up (the game's clock): the stats roll up each symbol's winnings and the session's total
		ELANManager.Scheduled.Clear();
		EngineHost.RunFrames(900);
		SpinStatsDialog stats = CloseDialogsUntil<SpinStatsDialog>();
		EngineHost.RunFrames(100);
		SpinStatsContainer[] symbols = stats.GetComponentsInChildren<SpinStatsContainer>();
		// The stats list one container per configured symbol, in config order.
		Assert.Equal(root.Logic.Config.Symbols.Select(sym => sym.Name), symbols.Select(c => c.SymbolName.text));
		// The per-symbol amounts 200 + 500 + 600 add up to the 1,300 total shown.
		Assert.Equal(new[] { "200", "500", "600", "0", "0", "0" }, symbols.Select(c => c.SymbolWinnings.text));
		Assert.Equal("1,300", stats.TotalAmountText.text);
		Assert.Contains(ELANManager.Scheduled, n => n.Id == 2000);

		Click(stats.CollectButton);
		EngineHost.RunFrames(30);
		Assert.DoesNotContain(Dialogs, d => d is SpinStatsDialog);
		// Collecting keeps the player in the machine scene. The spin button is replaced by the
		// unlock button, and the timer restarts at about the bonus duration, allowing one minute
		// under or half a minute over.
		Assert.Equal("SlotLoader", EngineHost.SceneName);
		Assert.False(hud.SpinButton.gameObject.activeSelf);
		Assert.True(hud.UnlockBonusSessionButton.gameObject.activeSelf);
		Assert.InRange(root.SessionTimer.GetTimeRemaining().TotalMinutes, user.DailyBonusMinuteDuration - 1, user.DailyBonusMinuteDuration + 0.5);
	}

	[Fact]
	public void EveryConditionIsBuiltFromItsConfigKeyAndJudgedOnThePlayer()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		// Read before credits change, so the session-start cases compare against the real starting
		// balance.
		double sessionStart = UserManager.Instance.SessionStartingCredits;
		// The setup fixes what the cases test against: 250,000 credits, installed 10 days ago,
		// last purchase 3 days ago, credits_1 bought 2 hours ago and 600 VIP points.
		user.Credits = 250000;
		user.Stats.InstallDate = DateTime.UtcNow.AddDays(-10);
		user.Stats.LastPurchase = DateTime.UtcNow.AddDays(-3);
		user.SetFlag("purchased_credits_1");
		user.SetDate("purchased_credits_1", DateTime.UtcNow.AddHours(-2));
		user.AddVIPPoints(600, "test");
		// Every weekday name except today's, each single-quoted; on a Monday this gives six names
		// from Sunday to Saturday without Monday.
		string otherDays = string.Join(",", Enum.GetNames(typeof(DayOfWeek)).Where(d => d != DateTime.Now.DayOfWeek.ToString()).Select(d => "'" + d + "'"));

		// Each key is a condition's JSON and each value is the expected IsValid result; a
		// duplicate key would throw while building the dictionary. Worked examples: last purchase
		// 3 days ago is within 2 to 5 but below a minimum of 4. Credits_1, bought 2 hours ago,
		// passes a one-hour delay but not a one-day one. A tenure of 10 days is within 7 to 14 but
		// above 3. The session-start maximum equal to the start value passes, as does level 1 with
		// both bounds at 1, so these bounds are inclusive.
		var cases = new Dictionary<string, bool>
		{
			{ "{'Type':'Experiment','ExperimentName':'PiggyBank','ExperimentVariants':[1]}", true },
			{ "{'Type':'Experiment','ExperimentName':'PiggyBank','ExperimentVariants':[0,2]}", false },
			{ "{'Type':'HasPurchased','PackageName':'credits_1','Purchased':true}", true },
			{ "{'Type':'HasPurchased','PackageName':'credits_2','Purchased':true}", false },
			{ "{'Type':'IsPayer','Value':false}", true },
			{ "{'Type':'IsPayer','Value':true}", false },
			{ "{'Type':'LastPurchase','MinDays':2,'MaxDays':5}", true },
			{ "{'Type':'LastPurchase','MinDays':4}", false },
			{ "{'Type':'MinGameVersion','MinGameVersion':'1.0.9'}", true },
			{ "{'Type':'MinGameVersion','MinGameVersion':'1.10.0'}", false },
			{ "{'Type':'MinGameVersion','MinGameVersion':'1.2'}", false },
			{ "{'Type':'MinGameVersion','MinGameVersion':'1.0.9.9'}", true },
			{ "{'Type':'Platform','Platform':'android'}", true },
			{ "{'Type':'Platform','Platform':'ios'}", false },
			{ "{'Type':'PlayerCredits','MinCredits':200000}", true },
			{ "{'Type':'PlayerCredits','MinCredits':0,'MaxCredits':100000}", false },
			{ "{'Type':'PlayerLevel','MinLevel':1,'MaxLevel':1}", true },
			{ "{'Type':'PlayerLevel','MinLevel':2}", false },
			{ "{'Type':'PlayerSessionStartCredits','MaxCredits':" + sessionStart + "}", true },
			{ "{'Type':'PlayerSessionStartCredits','MinCredits':" + (sessionStart + 1) + "}", false },
			{ "{'Type':'PlayerStage','MinStage':1,'MaxStage':1}", true },
			{ "{'Type':'PlayerStage','MinStage':2}", false },
			{ "{'Type':'PurchaseCooldown','PackageName':'credits_1','HoursDelay':1}", true },
			{ "{'Type':'PurchaseCooldown','PackageName':'credits_1','DaysDelay':1}", false },
			{ "{'Type':'Tenure','MinDays':7,'MaxDays':14}", true },
			{ "{'Type':'Tenure','MaxDays':3}", false },
			{ "{'Type':'VIPTier','VIP':1}", true },
			{ "{'Type':'VIPTier','VIP':0}", false },
			{ "{'Type':'DateRange','StartDate':'2000-01-01T00:00:00','EndDate':'2999-01-01T00:00:00'}", true },
			{ "{'Type':'DateRange','StartDate':'2998-01-01T00:00:00','EndDate':'2999-01-01T00:00:00'}", false },
			{ "{'Type':'Cooldown','Hours':24,'UseLocalTime':true}", true },
			{ "{'Type':'DayOfTheWeek','Days':['" + DateTime.Now.DayOfWeek + "']}", true },
			{ "{'Type':'DayOfTheWeek','Days':[" + otherDays + "]}", false },
		};
		foreach (KeyValuePair<string, bool> c in cases)
		{
			// Every case must yield exactly one condition, and the key is passed as the assertion
			// message so a failure names its case.
			Condition condition = Condition.ParseConditions(Config("[" + c.Key + "]"), "test").Single();
			Assert.True(c.Value == condition.IsValid(), c.Key);
		}
		// The 33 cases cover 16 Type names, and each must parse to its own condition class. This
		// call uses the overload without the owner key.
		Assert.Equal(16, cases.Keys.Select(k => Condition.ParseConditions(Config("[" + k + "]")).Single().GetType()).Distinct().Count());

		// an unknown type is left out; a list holds only when each of its conditions does
		Assert.Empty(Condition.ParseConditions(Config("[{'Type':'NoSuchRule'}]"), "test"));
		// The true cases together hold; adding the false ones makes the whole list fail.
		Assert.True(Condition.AreConditionsValid(Condition.ParseConditions(Config("[" + string.Join(",", cases.Where(c => c.Value).Select(c => c.Key)) + "]"))));
		Assert.False(Condition.AreConditionsValid(Condition.ParseConditions(Config("[" + string.Join(",", cases.Keys) + "]"))));

		// The test expects either name in 'Seven:RedSeven' to count toward the three.
		var symbols = Condition.ParseConditions(Config("[{'Type':'Symbol','Symbol':'Seven:RedSeven','Count':3}]")).Cast<SpinResultCondition>().ToList();
		// Builds a result with one winning line whose symbols sit at x positions 0, 1, 2 in row 1.
		Func<string[], SpinResult> result = names => new SpinResult { Winnings = new List<Winning> { new WinningLine {
			Symbols = names.Select((n, x) => new SymbolWithPosition(new Symbol { Name = n }, x, 1)).ToList() } } };
		Assert.True(SpinResultCondition.AreConditionsValid(symbols, result(new[] { "Seven", "RedSeven", "Seven" }), null));
		// A Bar in the middle leaves only two matching symbols, so the count of three fails.
		Assert.False(SpinResultCondition.AreConditionsValid(symbols, result(new[] { "Seven", "Bar", "Seven" }), null));
	}

	[Fact]
	public void ModifiersApplyWhileTheirEventIsTheFirstActiveOneAndOnlyToWhatTheyName()
	{
		GameHost.BootToLobby();
		GameEventManager events = GameEventManager.Instance;
		// Clearing the events first gives a baseline multiplier of 1.
		events.ResetEvents();
		Assert.Equal(1.0, UserManager.Instance.GetExpMultiplier("TempleGates"));

		// Later's date range is in the future, so it can only be the next event.
		events.Events.Add(Event("Later", "[{'Type':'DateRange','StartDate':'2998-01-01T00:00:00','EndDate':'2999-01-01T00:00:00'}]",
			"[{'Type':'BonusXP','Machines':'All','XPMultiplier':5}]"));
		// TempleDays holds at level 1. Its BonusXP names two machines in one comma-separated
		// string, and the unknown modifier is dropped.
		events.Events.Add(Event("TempleDays", "[{'Type':'PlayerLevel','MinLevel':1}]",
			"[{'Type':'BonusXP','Machines':'TempleGates, LegacySevens','XPMultiplier':3},{'Type':'UnlockMachines','Machines':'TempleGates'},{'Type':'NoSuchModifier'}]"));
		// AlsoActive has no conditions and is active too, but it was added after TempleDays, so
		// its x7 never applies.
		events.Events.Add(Event("AlsoActive", "[]", "[{'Type':'BonusXP','Machines':'All','XPMultiplier':7}]"));
		Assert.Equal("TempleDays", events.ActiveEvent.Key);
		Assert.Equal("Later", events.NextEvent.Key);
		Assert.Equal(3.0, UserManager.Instance.GetExpMultiplier("TempleGates"));
		Assert.Equal(3.0, UserManager.Instance.GetExpMultiplier("LegacySevens"));
		Assert.Equal(1.0, UserManager.Instance.GetExpMultiplier("ClassicSevens"));
		// No event sets an hourly bonus modifier, so none is active.
		Assert.Null(Modifier.GetActive<HourlyBonusModifier>());

		// the lobby unlocks the named machine's card above the player's level (TempleGates is level 3, the player 1)
		// and schedules the next event's start notification
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
		LobbyCard[] cards = UnityEngine.Object.FindObjectsOfType<LobbyCard>();
		Assert.False(cards.Single(c => c.MachineName == "TempleGates").LockIcon.activeSelf);
		Assert.True(cards.Single(c => c.MachineName == "LegacySevens").LockIcon.activeSelf);
		Assert.Equal(GameConfig.Instance.ManagedGameConfig.DailyBonusMinutes, UserManager.Instance.User.DailyBonusMinuteDuration);
		ELANManager.Notification start = ELANManager.Scheduled.Single(n => n.Id == 2002);
		Assert.Equal("Later starts", start.Title);
		// The start date from the config is read as local time: 2998-01-01 local, turned into UTC,
		// within two seconds.
		Assert.Equal(new DateTime(2998, 1, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime(), start.FireTime, TimeSpan.FromSeconds(2));
	}

	[Fact]
	public void TheEventDialogWaitsForItsBannerShowsAtMostEveryFourHoursAndItsActionFollowsTheModifier()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		// Without the content server there is no event and so no dialog or seen date.
		Assert.DoesNotContain(Dialogs, d => d is GameEventDialog);
		Assert.False(user.Dates.ContainsKey("Event_GoldRush_DialogSeen"));

		EngineHost.ServerAddress = GameHost.ContentServer;
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
		// A second lobby load within four hours adds no dialog. Backdating the seen date by 4.1
		// hours lets a third load queue another, giving two.
		Assert.Single(Dialogs.OfType<GameEventDialog>());
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
		Assert.Single(Dialogs.OfType<GameEventDialog>());
		user.Dates["Event_GoldRush_DialogSeen"] = DateTime.Now.AddHours(-4.1);
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
		Assert.Equal(2, Dialogs.OfType<GameEventDialog>().Count());

		// an event without the "Open" purchase action: its button only closes the dialog
		GameEventManager.Instance.ResetEvents();
		// The Quiet event's PurchaseDialog modifier has the action None instead of Open.
		GameEventManager.Instance.Events.Add(Event("Quiet", "[]", "[{'Type':'PurchaseDialog','Action':'None'}]"));
		GameEventDialog dialog = CloseDialogsUntil<GameEventDialog>();
		Click(dialog.ActionButton);
		EngineHost.RunFrames(2);
		// After the click no purchase dialog appears, and exactly one event dialog remains among
		// the current and queued dialogs.
		Assert.DoesNotContain(Dialogs, d => d is VIPPurchaseDialogWithPages);
		Assert.Single(Dialogs.OfType<GameEventDialog>());
	}

	[Fact]
	public void InstallIncentivesAreBuiltOnceAndTheJewelStaysHiddenUntilItsDate()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		// At first boot the retention incentives for days 1, 2, 3, 5 and 7 are built, each
		// identified by its second reward's name, plus one noon incentive.
		Assert.Equal(new[] { 1, 2, 3, 5, 7 }.Select(d => "RetentionD" + d + "Collect"),
			user.PendingIncentives.OfType<RetentionIncentive>().Select(i => i.Reward[1].Name));
		Assert.Single(user.PendingIncentives.OfType<NoonIncentive>());
		// Opening the menu stores the jewel's hide date. Save(true) writes it to disk before the
		// reboot.
		GameHost.Click("LobbyOrthoLogic/MenuButtonSM");
		UserManager.Instance.Save(true);

		// Rebooting on the same data keeps five retention incentives, so they are not built twice.
		GameHost.BootToLobby(newDataDir: false);
		user = UserManager.Instance.User;
		Assert.Equal(5, user.PendingIncentives.OfType<RetentionIncentive>().Count());
		// GetComponentsInChildren(true) includes inactive objects; FindObjectOfType would skip the
		// hidden jewel.
		NotifJewel jewel = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>().MenuButtonSM.GetComponentsInChildren<NotifJewel>(true).Single();
		Assert.False(jewel.gameObject.activeSelf);

		// A hide date in the past lets the next lobby load show the jewel again.
		user.Dates[jewel.DateTimeKey] = DateTime.UtcNow.AddMinutes(-1);
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(5);
		Assert.True(UnityEngine.Object.FindObjectOfType<NotifJewel>().gameObject.activeInHierarchy);
	}

	[Fact]
	public void TheLobbyRateButtonFollowsTheBonusCooldownAndLowStarsLeadToSupport()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		LobbyOrthoLogic lobby = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>();
		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		EngineHost.RunFrames(40);
		// In the first session the rate button stays hidden after the bonus.
		Assert.False(lobby.RateAppPostBonusUI.gameObject.activeSelf);

		// in the third session the rate-us button takes the cooling bonus button's place
		ComeBackLater();
		ComeBackLater();
		EngineHost.RunFrames(40);
		Assert.True(lobby.RateAppPostBonusUI.gameObject.activeSelf);
		// In the third session the button shows a two-digit time in the xx:xx form.
		Assert.Matches(@"^\d\d:\d\d$", lobby.RateAppPostBonusUI.GetComponentInChildren<tk2dTextMesh>().text);
		GameHost.Click("LobbyOrthoLogic/RateAppPostBonusUI");
		RateAppDialogV2 rate = CloseDialogsUntil<RateAppDialogV2>();
		// Index 2 is the third star, so exactly the first three show the lit image.
		Click(rate.StarButtons[2]);
		Assert.Equal(new[] { "rateapp_star_fun", "rateapp_star_fun", "rateapp_star_fun", "rateapp_star", "rateapp_star" }, rate.StarImages.Select(i => i.ScreenText));
		double credits = user.Credits;
		Click(rate.SubmitButton);
		RateAppDialogV2LowStar feedback = CloseDialogsUntil<RateAppDialogV2LowStar>();
		// A low rating pays the same 1,000,000 and leads to the low-star dialog instead of the
		// store.
		Assert.Equal(credits + 1000000, user.Credits);
		Click(feedback.SendEmailButton);
		Assert.StartsWith("mailto:" + PlatformConstants.SUPPORT_EMAIL, EngineHost.OpenedUrls.Last());
		EngineHost.RunFrames(40);
		// After the email, the rate button is hidden again.
		Assert.False(lobby.RateAppPostBonusUI.gameObject.activeSelf);
	}

	[Fact]
	public void TheFirstRateFlowInAMachineLeadsToTheStoreOrToSupportElevenDaysApart()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		EnterClassicSevens();
		ComeBackLater();
		ComeBackLater();

		// UILogic.RateAppFlow: nothing in the game calls its TryFire (UILogic.TryRateAppFlow opens the second version)
		user.SetDate("LastRatingDate", DateTime.UtcNow.AddDays(-10.9));
		Assert.False(UI.RateAppFlow.TryFire(50));
		user.SetDate("LastRatingDate", DateTime.UtcNow.AddDays(-12));
		Assert.False(UI.RateAppFlow.TryFire(9));
		Assert.True(UI.RateAppFlow.TryFire(10));
		// Firing the flow leaves RatingSessionDays at zero.
		Assert.Equal(0, user.GetResource("RatingSessionDays").Count);
		Click(CloseDialogsUntil<RateAppDialog>().StarButton[4]);
		Click(CloseDialogsUntil<RateAppRequest>().OKButton);
		Assert.Equal(PlatformConstants.GetConfig<RateAppConfig>().Url, EngineHost.OpenedUrls.Last());
		// Five stars and OK open the store URL and close the flow.
		Assert.False(UI.RateAppFlow.IsOpen);

		// The rating date is backdated again and three new sessions pass before the flow can fire
		// a second time.
		user.SetDate("LastRatingDate", DateTime.UtcNow.AddDays(-12));
		for (int i = 0; i < 3; i++)
		{
			ComeBackLater();
		}
		Assert.True(UI.RateAppFlow.TryFire(10));
		// Index 1 is the second star, which leads to the feedback dialog and a support email.
		Click(CloseDialogsUntil<RateAppDialog>().StarButton[1]);
		Click(CloseDialogsUntil<RateAppFeedback>().OKButton);
		Assert.StartsWith("mailto:" + PlatformConstants.SUPPORT_EMAIL, EngineHost.OpenedUrls.Last());
	}

	[Fact]
	public void TheSurveyIsOffInThisMissionAppAndItsDialogPaysOnceARatingIsChosen()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		SimpleMachineRoot root = EnterClassicSevens();
		string machine = root.Logic.PrimaryMachine.Config.Name;
		// 101 spins on the machine; going back to the lobby still shows no survey.
		user.SetResource(machine + "_SpinCount", 101);
		UI.GotoLobby();
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 600));
		EngineHost.RunFrames(5);
		Assert.DoesNotContain(Dialogs, d => d is NPSDialog);

		// the survey as SimpleMachineRoot.ShowNPSSurvey opens it
		NPSDialog survey = UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog");
		survey.Init(machine, 101);
		UI.DialogManager.Queue(survey);
		survey = CloseDialogsUntil<NPSDialog>();
		double credits = user.Credits;
		// The action pays nothing before a rating is chosen.
		Click(survey.ActionButton);
		Assert.Equal(credits, user.Credits);
		// Picking a rating tab turns the action button yellow; the next click pays the configured
		// reward and counts the machine as rated.
		Click(survey.RadioButtons.Tabs[3]);
		Assert.Equal("ui_button_chrome_yellow", survey.ActionButton.GetComponent<GenericButton>().BackgroundId);
		Click(survey.ActionButton);
		EngineHost.RunFrames(2);
		Assert.Equal(credits + GameConfig.Instance.ManagedGameConfig.NPSSurveyReward, user.Credits);
		Assert.Equal(1, user.GetResource(machine + "_NPSRated").Count);
		Assert.DoesNotContain(Dialogs, d => d is NPSDialog);

		NPSDialog dismissed = UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog");
		dismissed.Init(machine, 101);
		UI.DialogManager.Queue(dismissed);
		Click(CloseDialogsUntil<NPSDialog>().XButton);
		// Dismissing stores the time as seconds since DateTime.MinValue, which must fall in the
		// last minute. Dismissing pays nothing.
		Assert.InRange(user.GetResource("NPSDismissedTime").Count, (DateTime.UtcNow - DateTime.MinValue).TotalSeconds - 60, (DateTime.UtcNow - DateTime.MinValue).TotalSeconds);
		Assert.Equal(credits + GameConfig.Instance.ManagedGameConfig.NPSSurveyReward, user.Credits);
	}

	[Fact]
	public void AToastWithoutDurationWaitsToBeDismissedAndADismissedQueuedOneNeverShows()
	{
		GameHost.BootToLobby();
		Assets.SlotMachineLogic.ToasterManager toaster = UI.Toaster;

		// the VIP toast as LevelUpV2Dialog asks for it on reaching a level that grants VIP points (nothing creates that
		// dialog: the game shows LevelUpV3Dialog)
		User user = UserManager.Instance.User;
		user.Level = GameConfig.Instance.Levels.First(l => l.LevelNum == 5);
		user.AddVIPPoints(GameConfig.Instance.VIPPoints.First(p => p.Level == 5).Points, "levelUp");
		// IgnoreDuration keeps the VIP toast up until it is dismissed.
		Assets.SlotMachineLogic.ToasterConfig vip = UI.ShowVIPToaster(new Assets.SlotMachineLogic.ToasterConfig { IgnoreDuration = true });
		var later = new Assets.SlotMachineLogic.ToasterConfig { Title = "later" };
		var dropped = new Assets.SlotMachineLogic.ToasterConfig { Title = "dropped" };
		// Both top toasts queue behind the VIP toast, and only the VIP toast shows. The cast makes
		// sure it is the VIP view.
		UI.ShowTopToaster(later);
		UI.ShowTopToaster(dropped);
		EngineHost.RunFrames(30);
		VIPToasterView view = UnityEngine.Object.FindObjectsOfType<ToasterView>().Cast<VIPToasterView>().Single();
		// At level 5 with that level's VIP points the toast reads Bronze with 500 to the next
		// tier, at a fixed position.
		Assert.Equal("VIP TIER: Bronze", view.TitleText.text);
		Assert.Equal("NEXT TIER: 500", view.DescriptionText.text);
		Assert.Equal(new Vector3(0f, 157f, 297.2f), view.transform.position);

		// Dismissing the queued toast before it shows drops it. Dismissing the VIP toast lets
		// "later" show and then leave on its own duration.
		toaster.DismissToaster(dropped);
		toaster.DismissToaster(vip);
		Assert.True(EngineHost.RunUntil(() => view == null, 30));
		Assert.Equal("later", UnityEngine.Object.FindObjectsOfType<ToasterView>().Single().TitleText.text);
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<ToasterView>().Length == 0, 30));
	}

	[Fact]
	public void TheCrossPromotionShowsOnlyWhereItHasAPlacement()
	{
		// A unique temporary folder laid out like the content server: two promotions, Later with
		// only a CarouselTall placement and Other with only a LobbyCard placement.
		string folder = Path.Combine(Path.GetTempPath(), "xpromo-" + Guid.NewGuid().ToString("N"));
		string content = Path.Combine(folder, "ClassicQuest", "Content", "1.1.0");
		Directory.CreateDirectory(content);
		File.WriteAllText(Path.Combine(content, "CrossPromotions.txt"),
			"{'Promotions':[{'Id':'Later','Url':'market://later','Placements':{'CarouselTall':'https://cdn.example/ClassicQuest/Banner.png'}}," +
			" {'Id':'Other','Url':'market://other','Placements':{'LobbyCard':'https://cdn.example/ClassicQuest/Card.png'}}]}".Replace('\'', '"'));
		File.Copy(Path.Combine(GameHost.StartFile("Server"), "ClassicQuest", "CrossPromo", "VegasRoadtrip_Banner.png"), Path.Combine(folder, "ClassicQuest", "Banner.png"));
		GameHost.BootToLobby(server: "file://" + folder);

		// Later is the chosen promotion, so no dialog or lobby card appears even though Other has
		// a card placement.
		Assert.Equal("Later", CrossPromotionManager.GetCrossPromotion().Id);
		Assert.DoesNotContain(Dialogs, d => d is CrossPromoDialog);
		Assert.Null(EngineHost.Find("PageContainer/CrossPromoLobbyCard(Clone)"));
		Assert.Equal("Image", UnityEngine.Object.FindObjectOfType<CarouselCrossPromoLogic>().GetComponentInChildren<tk2dSprite>().ScreenText);

		// the out-of-credits dialog without an Ooc placement is the plain one
		UI.DisplayOutOfCreditsDialog();
		EngineHost.RunFrames(2);
		// The exact type is compared, so a subclass would not count.
		Assert.Contains(Dialogs, d => d.GetType() == typeof(OutOfCreditsDialogV2));
		Assert.DoesNotContain(Dialogs, d => d is OutOfCreditsDialogXPromo);
	}

	[Fact]
	public void TheRemoteLoadersNobodyCallsFailOfflineAndLoadWhatTheServerHas()
	{
		GameHost.BootToLobby();
		// The manager is built directly. Both remote loads and the lobby loader run against the
		// default server.
		var assets = new RemoteAssetManager();
		RemoteLobby lobby = assets.LoadLobby(new LobbyConfig { Filename = "Casino.unity3d", Version = 1 });
		RemoteMachine machine = assets.LoadMachine(UserManager.Instance.User.LastBundleConfig.Bundles.Single(b => b.Name == "VegasNights"));
		var done = new List<RemoteAsset>();
		lobby.OnComplete += done.Add;
		machine.OnComplete += done.Add;
		var loader = new LobbyLoader(new LobbyConfig { Filename = "Casino.unity3d", Version = 1 });
		UnityRunner.Instance.StartCoroutine(loader.Load());
		AssetBundleManager.Instance.DownloadNewData();
		EngineHost.RunFrames(10);
		// Sorting puts the lobby first whatever order they finished in; both must report
		// completion even though they failed.
		Assert.Equal(new RemoteAsset[] { lobby, machine }, done.OrderBy(a => a == machine));
		Assert.Null(lobby.LobbyPrefab);
		Assert.Equal("https://cdn.example/ClassicQuest/Content/1.1.0/Android/Lobbies/Casino.unity3d", lobby.Url);
		Assert.NotNull(loader.Request.error);
		Assert.Null(loader.LobbyBG);
		Assert.False(loader.IsCached());
		// The failed lobby load leaves no prefab, background or cache, and writes no game bytes
		// file.
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, PreLobbyLogic.DISK_GAME_BYTES_NAME)));

		// what the content server has loads, the rest still fails
		EngineHost.ServerAddress = GameHost.ContentServer;
		RemoteTexture banner = assets.Load<RemoteTexture>("https://cdn.example/ClassicQuest/Events/GoldRush.png");
		RemoteTexture badge = assets.Load<RemoteTexture>("https://cdn.example/ClassicQuest/ChallengeBadges/SpinSprint");
		// Loading the same URL again returns the same instance.
		Assert.Same(banner, assets.Load<RemoteTexture>(banner.Url));
		EngineHost.RunFrames(10);
		// The banner the content server has loads 512 pixels wide; the badge, which it lacks,
		// still has no texture.
		Assert.Equal(512, banner.Texture.width);
		Assert.Null(badge.Texture);
	}
}
