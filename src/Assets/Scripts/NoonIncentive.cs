/*
 * Builds an incentive whose credits become collectable at the next local noon and expire twelve
 * hours after that. Init fills in the times, creates and fires the matching Notif and sets the
 * reward, then returns itself. DeepCopy builds a second incentive from the same values, with
 * copied Reward and Notif.
 */
using System;
using System.Collections.Generic;
using Engine;

/// <summary>
/// Credits for opening the game in the afternoon: from the next local noon until midnight.
/// </summary>
public class NoonIncentive : NotifIncentive
{
	public Incentive Init(int rewardAmount)
	{
		ForcedNotifID = 16000;
		CreationTime = DateTime.UtcNow;

		// Local noon today, or noon tomorrow if it is already noon or later. For example, at 13:30
		// the target is 12:00 the next day, and at 09:00 it is 12:00 today. The result is
		// converted to UTC to match CreationTime.
		DateTime noon = DateTime.Now.Date.AddHours(12);
		if (noon <= DateTime.Now)
			noon = noon.AddDays(1);
		TargetTime = noon.ToUniversalTime();
		ExpireTime = TargetTime + TimeSpan.FromHours(12);

		Notif = new Notif { CreationTime = CreationTime,
							TargetTime = TargetTime,
							Title = GameStrings.NoonIncentiveTitle,
							Subtitle = GameStrings.NoonIncentiveSubtitle,
							TitleAndSub = GameStrings.NoonIncentiveTitleAndSub,
							ForcedID = ForcedNotifID };
		Notif.Fire();

		Reward = new List<Resource> { new Resource { Name = "Credits", Count = rewardAmount },
									  new Resource { Name = "NoonNotifCollect", Count = 1 } };
		return this;
	}

	public override Incentive DeepCopy()
	{
		return new NoonIncentive { Collected = Collected,
									Reward = Reward == null ? null : Reward.DeepCopy(),
									CreationTime = CreationTime,
									TargetTime = TargetTime,
									ExpireTime = ExpireTime,
									ForcedNotifID = ForcedNotifID,
									Notif = Notif.DeepCopy() };
	}
}
