/*
 * Creates a retention incentive a given number of days ahead. It sets a target time and computes a
 * cancel window spanning the target's local calendar day. It then schedules and fires a
 * notification showing the credit amount, and defines a credit reward plus a day-tagged collect
 * marker. DeepCopy carries the cancel window along with the base fields.
 */
using System;
using System.Collections.Generic;
using Engine;

public class RetentionIncentive : NotifIncentive
{
    public DateTime CancelRangeMin;
    public DateTime CancelRangeMax;

	public RetentionIncentive()
	{
	}
	
	public Incentive Init(double daysFromNow, int rewardAmount, int forcedID)
	{
        ForcedNotifID = forcedID;
		CreationTime = DateTime.UtcNow;

        // daysFromNow is a double, so fractional days such as 0.5 are accepted.
        TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromDays(daysFromNow) );

        var aLocalTime = TargetTime.ToLocalTime();
        // The window runs from the local midnight before the target to the next local midnight,
        // both kept as UTC instants. For example, a target at 15:30 local gives min = target −
        // 15.5 h and max = target + 8.5 h.
        CancelRangeMin = TargetTime - TimeSpan.FromHours(aLocalTime.TimeOfDay.TotalHours);
        CancelRangeMax = TargetTime + TimeSpan.FromHours((24 - aLocalTime.TimeOfDay.TotalHours));

        // The incentive expires one full day after its target.
        ExpireTime = TargetTime + TimeSpan.FromDays(1);

		Notif = new Notif { CreationTime = CreationTime,
							TargetTime = TargetTime,
							Title = string.Format(GameStrings.RetentionIncentiveTitle, rewardAmount),
							Subtitle = string.Format(GameStrings.RetentionIncentiveSubtitle, rewardAmount),
							TitleAndSub = string.Format(GameStrings.RetentionIncentiveTitleAndSub, rewardAmount),
                            ForcedID = ForcedNotifID };
		Notif.Fire();

		Reward = new List<Resource> { new Resource { Name = "Credits", Count = (double)rewardAmount },
									  new Resource { Name = "RetentionD" + daysFromNow + "Collect", Count = 1 } };
		return this;
	}

	public override Incentive DeepCopy()
	{
		return new RetentionIncentive { 
                                        Collected = Collected,
                                        Reward = Reward == null ? null : Reward.DeepCopy(),
                                        CreationTime = CreationTime,
                                        TargetTime = TargetTime,
                                        ExpireTime = ExpireTime,
                                        Notif = Notif.DeepCopy(),
                                        CancelRangeMin = CancelRangeMin,
                                        CancelRangeMax = CancelRangeMax
                                        };
	}
}
