using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

// Jobs G1-G8: game events, incentives and notifications, rate the app and the survey, Facebook friends, toasters,
// cross promotion, remote assets, spin stats.
public class EngagementJobTests : IDisposable
{
	readonly string m_DefaultServer = EngineHost.ServerAddress;

	public EngagementJobTests()
	{
		EngagementPrefabs.Register();
		EconomyPrefabs.Register();
	}

	public void Dispose()
	{
		EngineHost.ServerAddress = m_DefaultServer;
	}

	// The content server on this machine (start/Server): the event banners and the cross promotions.
	static string ServerFolder()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string server = Path.Combine(dir.FullName, "start", "Server");
			if (Directory.Exists(server))
			{
				return "file://" + server;
			}
		}
		throw new DirectoryNotFoundException("start/Server");
	}

	static UILogic UI
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>(); }
	}

	static List<DialogView> Dialogs
	{
		get { return UI.DialogManager.GetCurrentDialogs().Concat(UI.DialogManager.GetQueuedDialogs()).ToList(); }
	}

	static void Click(Component item)
	{
		List<string> path = new List<string>();
		for (Transform t = item.transform; t != null; t = t.parent)
		{
			path.Insert(0, t.name);
		}
		GameHost.Click("/" + string.Join("/", path));
	}

	// The player closes the dialogs the lobby queued before the one of type T until that one is open.
	static T CloseDialogsUntil<T>() where T : DialogView
	{
		for (int i = 0; i < 20; i++)
		{
			T wanted = UI.DialogManager.GetCurrentDialogs().OfType<T>().FirstOrDefault();
			if (wanted != null)
			{
				return wanted;
			}
			DialogView front = UI.DialogManager.GetCurrentDialogs().FirstOrDefault();
			if (front != null)
			{
				front.Close();
			}
			EngineHost.RunFrames(2);
		}
		throw new InvalidOperationException(typeof(T).Name + " never opened: " + string.Join(",", Dialogs.Select(d => d.GetType().Name)));
	}

	[Fact]
	public void G1_TheActiveEventOpensItsDialogInTheLobbyAndItsModifiersApply()
	{
		EngineHost.ServerAddress = ServerFolder();
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;

		GameEventDialog dialog = CloseDialogsUntil<GameEventDialog>();
		Assert.Equal("Gold Rush is coming soon!", dialog.ComingSoon.text);
		Assert.Matches(@"^\d+ Days Remaining$", dialog.TimeRemaining.text);
		Assert.Equal("Image", dialog.EventImage.ScreenText);
		Assert.True(user.Dates.ContainsKey("Event_GoldRush_DialogSeen"));

		// Gold Rush: XP x2 on every machine, the hourly bonus twice as often and twice as big
		Assert.Equal(2.0, UserManager.Instance.GetExpMultiplier("ClassicSevens"));
		Assert.Equal(GameConfig.Instance.ManagedGameConfig.DailyBonusMinutes * 0.5, user.DailyBonusMinuteDuration);
		Assert.Equal(Math.Round(user.Level.DailyBonus), user.DailyBonusCreditBuff);

		// its action opens the buy page (PurchaseDialog modifier "Open")
		Click(dialog.ActionButton);
		EngineHost.RunFrames(2);
		Assert.DoesNotContain(Dialogs, d => d is GameEventDialog);
		Assert.Single(Dialogs.OfType<VIPPurchaseDialogWithPages>());
	}

	[Fact]
	public void G2_IncentivesScheduleTheirNotificationsAndADueRewardIsCollectedOnceOnReturn()
	{
		ELANManager.Scheduled.Clear();
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		Func<int[]> scheduled = () => ELANManager.Scheduled.Select(n => n.Id).OrderBy(id => id).ToArray();
		Assert.Subset(new HashSet<int>(scheduled()), new HashSet<int> { 11000, 12000, 13000, 14000, 15000, 16000, 2002 });
		Assert.DoesNotContain(2000, scheduled());

		// collecting the hourly bonus schedules the "bonus ready" and "welcome back" notifications
		GameHost.Click("LobbyOrthoLogic/DailyBonusButton");
		EngineHost.RunFrames(40);
		ELANManager.Notification ready = ELANManager.Scheduled.Single(n => n.Id == 2000);
		Assert.InRange(ready.FireTime, DateTime.UtcNow.AddMinutes(user.DailyBonusMinuteDuration - 1), DateTime.UtcNow.AddMinutes(user.DailyBonusMinuteDuration + 1));
		Assert.Contains(2001, scheduled());

		// a day later the player comes back: the day-1 retention reward is paid once
		RetentionIncentive day1 = user.PendingIncentives.OfType<RetentionIncentive>().Single(i => i.Notif.ForcedID == 11000);
		day1.TargetTime = DateTime.UtcNow.AddMinutes(-1);
		double credits = user.Credits;
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(credits + 500000, user.Credits);
		Assert.Equal(1, user.GetResource("RetentionD1Collect").Count);
		Assert.DoesNotContain(day1, user.PendingIncentives);
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(credits + 500000, user.Credits);

		// the menu's jewel shows until the menu is opened, then stays hidden for 5 to 8 days
		NotifJewel jewel = UnityEngine.Object.FindObjectOfType<NotifJewel>();
		Assert.True(jewel.gameObject.activeInHierarchy);
		GameHost.Click("LobbyOrthoLogic/MenuButtonSM");
		Assert.False(jewel.gameObject.activeSelf);
		Assert.InRange(user.Dates[jewel.DateTimeKey], DateTime.UtcNow.AddDays(5), DateTime.UtcNow.AddDays(8));
	}

	[Fact]
	public void G4_TheFriendsPanelOpensInItsNotLoggedInState()
	{
		GameHost.BootToLobby();
		MFSDialog friends = UnityEngine.Object.FindObjectOfType<MFSDialog>();
		Assert.False(Facebook.Unity.FB.IsLoggedIn);

		GameHost.Click("FriendsButton");
		EngineHost.RunFrames(2);
		Assert.True(friends.Loading.activeSelf);
		Assert.False(friends.NoFriendsDisplay.activeSelf);
		Assert.False(friends.SendAllButton.GetComponent<Collider>().enabled);
		Assert.Equal("ui_button_chrome_gray", friends.SendAllButton.GetComponentInChildren<tk2dSlicedSprite>().ScreenText);
		Assert.Empty(friends.GetComponentsInChildren<FBFriendCell>());

		// the suggested (invitable) friends tab: Facebook answers nothing either
		GameHost.Click("FriendsDialog/SuggestedToggle");
		EngineHost.RunFrames(2);
		Assert.True(friends.SuggestedToggle.IsOn);
		Assert.False(friends.PlayingToggle.IsOn);
		Assert.Empty(friends.GetComponentsInChildren<FBFriendCell>());
	}

	[Fact]
	public void G6_TheCrossPromotionShowsAsLobbyDialogLobbyCardAndCarouselBanner()
	{
		EngineHost.ServerAddress = ServerFolder();
		GameHost.BootToLobby();
		CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
		Assert.Equal("VegasRoadtrip", promo.Id);

		CrossPromoDialog dialog = CloseDialogsUntil<CrossPromoDialog>();
		Assert.Equal("Image", dialog.PromoSprite.ScreenText);
		Assert.True(dialog.PromoSprite.gameObject.activeSelf);

		GameObject card = EngineHost.Find("PageContainer/CrossPromoLobbyCard(Clone)");
		Assert.Equal("Image", card.GetComponent<tk2dSprite>().ScreenText);
		CarouselCrossPromoLogic banner = UnityEngine.Object.FindObjectOfType<CarouselCrossPromoLogic>();
		Assert.Same(promo, banner.CrossPromotion);
		Assert.Equal("Image", banner.GetComponentInChildren<tk2dSprite>().ScreenText);

		Click(dialog.PromoButton);
		GameHost.Click("PageContainer/CrossPromoLobbyCard(Clone)");
		Click(banner);
		Assert.Equal(new[] { promo.Url, promo.Url, promo.Url }, EngineHost.OpenedUrls);
	}

	static List<object> Config(string json)
	{
		return (List<object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
	}

	static GameEvent Event(string key, string conditions, string modifiers)
	{
		return new GameEvent(key, null, Color.white, "", key + " starts", "", Condition.ParseConditions(Config(conditions), key), Modifier.ParseModifiers(Config(modifiers)));
	}

	[Fact]
	public void EveryConditionIsBuiltFromItsConfigKeyAndJudgedOnThePlayer()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		double sessionStart = UserManager.Instance.SessionStartingCredits;
		user.Credits = 250000;
		user.Stats.InstallDate = DateTime.UtcNow.AddDays(-10);
		user.Stats.LastPurchase = DateTime.UtcNow.AddDays(-3);
		user.SetFlag("purchased_credits_1");
		user.SetDate("purchased_credits_1", DateTime.UtcNow.AddHours(-2));
		user.AddVIPPoints(600, "test");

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
		};
		foreach (KeyValuePair<string, bool> c in cases)
		{
			Condition condition = Condition.ParseConditions(Config("[" + c.Key + "]"), "test").Single();
			Assert.True(c.Value == condition.IsValid(), c.Key);
		}
		Assert.Equal(13, cases.Keys.Select(k => Condition.ParseConditions(Config("[" + k + "]")).Single().GetType()).Distinct().Count());
	}

	[Fact]
	public void ModifiersApplyWhileTheirEventIsTheFirstActiveOneAndOnlyToWhatTheyName()
	{
		GameHost.BootToLobby();
		GameEventManager events = GameEventManager.Instance;
		events.ResetEvents();
		Assert.Equal(1.0, UserManager.Instance.GetExpMultiplier("TempleGates"));

		events.Events.Add(Event("Later", "[{'Type':'DateRange','StartDate':'2998-01-01T00:00:00','EndDate':'2999-01-01T00:00:00'}]",
			"[{'Type':'BonusXP','Machines':'All','XPMultiplier':5}]"));
		events.Events.Add(Event("TempleDays", "[{'Type':'PlayerLevel','MinLevel':1}]",
			"[{'Type':'BonusXP','Machines':'TempleGates, LegacySevens','XPMultiplier':3},{'Type':'UnlockMachines','Machines':'TempleGates'},{'Type':'NoSuchModifier'}]"));
		events.Events.Add(Event("AlsoActive", "[]", "[{'Type':'BonusXP','Machines':'All','XPMultiplier':7}]"));
		Assert.Equal("TempleDays", events.ActiveEvent.Key);
		Assert.Equal("Later", events.NextEvent.Key);
		Assert.Equal(3.0, UserManager.Instance.GetExpMultiplier("TempleGates"));
		Assert.Equal(3.0, UserManager.Instance.GetExpMultiplier("LegacySevens"));
		Assert.Equal(1.0, UserManager.Instance.GetExpMultiplier("ClassicSevens"));
		Assert.Null(Modifier.GetActive<HourlyBonusModifier>());

		// the lobby unlocks the named machine's card above the player's level (TempleGates is level 3, the player 1)
		// and schedules the next event's start notification
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
		LobbyCard[] cards = UnityEngine.Object.FindObjectsOfType<LobbyCard>();
		Assert.All(cards.Where(c => c.MachineName == "TempleGates" && !c.VIPLockFront.activeSelf), c => Assert.False(c.LockIcon.activeSelf));
		Assert.True(cards.Single(c => c.MachineName == "LegacySevens").LockIcon.activeSelf);
		Assert.Equal(GameConfig.Instance.ManagedGameConfig.DailyBonusMinutes, UserManager.Instance.User.DailyBonusMinuteDuration);
		ELANManager.Notification start = ELANManager.Scheduled.Single(n => n.Id == 2002);
		Assert.Equal("Later starts", start.Title);
		Assert.Equal(new DateTime(2998, 1, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime(), start.FireTime, TimeSpan.FromSeconds(2));
	}

	[Fact]
	public void TheEventDialogWaitsForItsBannerShowsAtMostEveryFourHoursAndItsActionFollowsTheModifier()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		Assert.DoesNotContain(Dialogs, d => d is GameEventDialog);
		Assert.False(user.Dates.ContainsKey("Event_GoldRush_DialogSeen"));

		EngineHost.ServerAddress = ServerFolder();
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(10);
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
		GameEventManager.Instance.Events.Add(Event("Quiet", "[]", "[{'Type':'PurchaseDialog','Action':'None'}]"));
		GameEventDialog dialog = CloseDialogsUntil<GameEventDialog>();
		Click(dialog.ActionButton);
		EngineHost.RunFrames(2);
		Assert.DoesNotContain(Dialogs, d => d is VIPPurchaseDialogWithPages);
		Assert.Single(Dialogs.OfType<GameEventDialog>());
	}

	[Fact]
	public void InstallIncentivesAreBuiltOnceAndTheJewelStaysHiddenUntilItsDate()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		Assert.Equal(new[] { 1, 2, 3, 5, 7 }.Select(d => "RetentionD" + d + "Collect"),
			user.PendingIncentives.OfType<RetentionIncentive>().Select(i => i.Reward[1].Name));
		Assert.Single(user.PendingIncentives.OfType<NoonIncentive>());
		GameHost.Click("LobbyOrthoLogic/MenuButtonSM");
		UserManager.Instance.Save(true);

		GameHost.BootToLobby(newDataDir: false);
		user = UserManager.Instance.User;
		Assert.Equal(5, user.PendingIncentives.OfType<RetentionIncentive>().Count());
		NotifJewel jewel = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>().MenuButtonSM.GetComponentsInChildren<NotifJewel>(true).Single();
		Assert.False(jewel.gameObject.activeSelf);

		user.Dates[jewel.DateTimeKey] = DateTime.UtcNow.AddMinutes(-1);
		Application.LoadLevel("LobbyLoader");
		EngineHost.RunFrames(5);
		Assert.True(UnityEngine.Object.FindObjectOfType<NotifJewel>().gameObject.activeInHierarchy);
	}
}
