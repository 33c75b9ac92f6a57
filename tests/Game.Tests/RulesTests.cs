/*
 * Tests two rule sets against the engine's singleton managers: incentive payout and triggered
 * notifications in IncentiveManager, and bet counting in ChallengeManager. Each test builds a
 * fresh User and hands it to the manager before driving it. Config turns the test's single-quoted
 * JSON into the object list MiniJSON yields, which the Parse methods take as RemoteConfig would
 * pass it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Xunit;

/// <summary>The game's rules: incentives, challenges (parsed from config as RemoteConfig passes it).</summary>
public class RulesTests
{
	/// <summary>
	/// Every single quote becomes a double quote, so a quote cannot appear inside a value; the cast
	/// means the text must be a JSON array.
	/// </summary>
	static List<object> Config(string json)
	{
		return (List<object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
	}

	[Fact]
	public void IncentivesPayDueRewardsOnceAndTriggeredNotificationsFollowTheirTrigger()
	{
		var user = new User();
		user.SetFlag("IncentivesCleaned");
		DateTime now = DateTime.UtcNow;
		// Times are hours relative to the captured now, so retention(-1, 23, 500000) became due an
		// hour ago and expires in 23 hours.
		Func<double, double, double, Incentive> retention = (fromHours, toHours, credits) => new RetentionIncentive {
			TargetTime = now.AddHours(fromHours), ExpireTime = now.AddHours(toHours),
			Reward = new List<Resource> { new Resource { Name = "Credits", Count = credits }, new Resource { Name = "RetentionD1Collect", Count = 1 } } };
		// One incentive is due, one expired a day ago, and one is not due for 23 hours; the
		// asserts expect only the first paid and only the third left pending.
		user.PendingIncentives.AddRange(new[] { retention(-1, 23, 500000), retention(-48, -24, 700000), retention(23, 47, 900000) });
		IncentiveManager manager = IncentiveManager.Instance;
		manager.Init(user);

		manager.CheckCleanIncentives();
		List<Incentive> paid = manager.CollectRewards();

		Assert.Single(paid);
		Assert.Equal(500000, user.Credits);
		Assert.Equal(1, user.GetResource("RetentionD1Collect").Count);
		// A second collect pays nothing, so a reward is paid once and then dropped from the
		// pending list.
		Assert.Empty(manager.CollectRewards());
		Assert.Equal(500000, user.Credits);
		Assert.Equal(900000, user.PendingIncentives.Single().Reward[0].Count);

		manager.NotificationConfigs = NotificationConfig.ParseNotificationConfigs(Config(
			"[{'ID':3003,'Trigger':{'Type':'VIPLevelUp','MinTier':2},'Delay':12,'Title':'New tier','Subtitle':'Bigger bonuses'}]"));
		// Tier 1 is below MinTier 2, so nothing is scheduled and the pending list still holds only
		// the future retention incentive.
		manager.ScheduleTriggeredNotifications<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(new VIPLevelUpTriggerParams(1));
		Assert.Single(user.PendingIncentives);
		// Tiers 2 and 3 both meet MinTier, yet only one notification is added, and its target time
		// sits 12 hours out to match Delay 12.
		manager.ScheduleTriggeredNotifications<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(new VIPLevelUpTriggerParams(2));
		manager.ScheduleTriggeredNotifications<VIPLevelUpTrigger, VIPLevelUpTriggerParams>(new VIPLevelUpTriggerParams(3));
		var notification = (NotifIncentive)user.PendingIncentives.Last();
		Assert.Equal(2, user.PendingIncentives.Count);
		Assert.Equal(3003, notification.Notif.ForcedID);
		Assert.InRange(notification.TargetTime, now.AddHours(11.9), now.AddHours(12.1));
	}

	[Fact]
	public void ChallengeCountsOnlyBetsOnItsTargetMachineFromItsMinimumBet()
	{
		var user = new User { Level = new Level { LevelNum = 10 } };
		UserManager.Instance.User = user;
		List<Challenge> challenges = Challenge.ParseChallenges(Config(
			"[{'Key':'SpinSprint','Type':'Spin','Title':'Spin {0} times','Target':'Classic Sevens','ChallengeName':'Spin Sprint'," +
			"  'TargetMachines':['ClassicSevens'],'Goals':[3,5,8],'MinBets':[100,500,1000],'StartProgress':[0,0,0]," +
			"  'Rewards':[{'Name':'Credits','Count':25000},{'Name':'Credits','Count':50000},{'Name':'Credits','Count':90000}]}]"));
		ChallengeManager challengeManager = ChallengeManager.Instance;
		challengeManager.SetChallenges(challenges, true);

		// A bet on another machine does not count, even at the highest minimum bet.
		challengeManager.OnEnterMachine("TempleGates");
		challengeManager.OnBet(1000);
		challengeManager.OnEnterMachine("ClassicSevens");
		// 50 is below the first MinBet of 100, so progress stays 0; the bet of exactly 100 counts,
		// so the minimum is inclusive.
		challengeManager.OnBet(50);
		Assert.Equal(0, challengeManager.GetProgress(user, challenges[0]));
		challengeManager.OnBet(100);
		Assert.Equal(1, challengeManager.GetProgress(user, challenges[0]));
	}
}
