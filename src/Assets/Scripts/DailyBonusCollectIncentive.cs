/*
 * Builds an incentive that schedules a notification for when the user's daily bonus period ends,
 * fires it straight away, and grants one collect token. DeepCopy clones the incentive into a
 * separate object.
 */
using System;
using System.Collections.Generic;
using Engine;

public class DailyBonusCollectIncentive : NotifIncentive
{
	public DailyBonusCollectIncentive()
	{
	}
	
	/// <summary>
	/// Returns this, so a caller can chain it after the constructor, as in new
	/// DailyBonusCollectIncentive().Init().
	/// </summary>
	public Incentive Init()
	{
        ForcedNotifID = 2000;
		CreationTime = DateTime.UtcNow;
		// The target is now plus the user's daily bonus length in minutes. It is passed through
		// Util.EnsureGoodTiming before the notification copies it.
		TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromMinutes(UserManager.Instance.User.DailyBonusMinuteDuration));
		// MaxValue leaves this incentive with no expiry.
		ExpireTime = DateTime.MaxValue;

		Notif = new Notif { CreationTime = CreationTime,
							TargetTime = TargetTime,
							Title = GameStrings.DailyBonusIncentiveTitle,
							Subtitle = GameStrings.DailyBonusIncentiveSubtitle,
							TitleAndSub = GameStrings.DailyBonusIncentiveTitleAndSub,
                            ForcedID = ForcedNotifID };
		Notif.Fire();

		Reward = new List<Resource> { new Resource { Name = "DailyBonusNotifCollect", Count = 1 } };
		return this;
	}

	public override Incentive DeepCopy()
	{
		return new DailyBonusCollectIncentive { Collected = Collected,
												Reward = Reward == null ? null : Reward.DeepCopy(),
												CreationTime = CreationTime,
                                                TargetTime = TargetTime,
                                                ExpireTime = ExpireTime,
												Notif = Notif.DeepCopy() };
	}
}
