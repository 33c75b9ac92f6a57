/*
 * Schedules a welcome-back notification for 20:00 local time on the following day and shows the
 * next bonus amount in its text. It fires the notification and rewards a single collect token. The
 * incentive never expires.
 */
using System;
using System.Collections.Generic;
using Engine;

public class WelcomeBackBonusIncentive : NotifIncentive
{
	public WelcomeBackBonusIncentive()
	{
	}
	
	public Incentive Init(int nextBonusAmount)
	{
        ForcedNotifID = 2001;
		CreationTime = DateTime.UtcNow;

        double hoursFromNow = 0;
        // Both branches work out to 44 minus the current local hour, so the target lands at 20:00
        // local tomorrow. At 10:00 the offset is 34 h; at 22:00 it is 22 h.
        if (DateTime.Now.TimeOfDay.TotalHours < 20)
            hoursFromNow = (44 - DateTime.Now.TimeOfDay.TotalHours);
        else
            hoursFromNow = (24 - (DateTime.Now.TimeOfDay.TotalHours - 20));
        // The offset is measured on the local clock but added to UtcNow. That gives the same
        // instant, stored as UTC.
        TargetTime = DateTime.UtcNow + TimeSpan.FromHours(hoursFromNow);
		ExpireTime = DateTime.MaxValue;

		Notif = new Notif { CreationTime = CreationTime,
							TargetTime = TargetTime,
							Title = string.Format(GameStrings.WelcomeBackBonusIncentiveTitle, nextBonusAmount),
							Subtitle = GameStrings.WelcomeBackBonusIncentiveSubtitle,
							TitleAndSub = string.Format(GameStrings.WelcomeBackBonusIncentiveTitleAndSub, nextBonusAmount),
                            ForcedID = ForcedNotifID };
		Notif.Fire();

		Reward = new List<Resource> { new Resource { Name = "WelcomeBackBonusNotifCollect", Count = 1 } };
		return this;
	}

	public override Incentive DeepCopy()
	{
		// The new object takes the base fields plus a copied Notif and Reward list; a null Reward
		// stays null.
		return new WelcomeBackBonusIncentive { Collected = Collected,
												Reward = Reward == null ? null : Reward.DeepCopy(),
												CreationTime = CreationTime,
                                                TargetTime = TargetTime,
                                                ExpireTime = ExpireTime,
												Notif = Notif.DeepCopy() };
	}
}
