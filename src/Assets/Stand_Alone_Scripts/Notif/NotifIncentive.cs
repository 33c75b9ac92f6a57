/*
 * Links an incentive to a notification: refreshing fires the attached Notif and clearing cancels
 * it, each before the base Incentive logic runs. A null Notif is skipped.
 */
using Engine;

public class NotifIncentive : Incentive
{
	public Notif Notif;
	public int ForcedNotifID;

	public NotifIncentive()
	{
	}

    public override void Refresh()
    {
        if (Notif != null)
            Notif.Fire();
        base.Refresh();
    }

    public override void Clear()
    {
        if (Notif != null)
            Notif.Cancel();
        base.Clear();
    }

	public override Incentive DeepCopy()
	{
		// Reward and Notif each go through their own DeepCopy when present; a null one stays null
		// in the copy.
		return new NotifIncentive { Collected = Collected,
									Reward = Reward == null ? null : Reward.DeepCopy(),
									CreationTime = CreationTime,
                                    TargetTime = TargetTime,
                                    ExpireTime = ExpireTime,
									Notif = Notif == null ? null : Notif.DeepCopy() };
	}
}
