/*
 * Holds a device notification's data. Fire schedules it and Cancel withdraws it through
 * ELANManager, both keyed by ForcedID.
 */
using System;

/// <summary>
/// A local notification of the device, scheduled for TargetTime (UTC) under ForcedID.
/// </summary>
public class Notif
{
	public DateTime CreationTime;
	public DateTime TargetTime;
	public string Title;
	public string Subtitle;
	public string TitleAndSub;
	public int ForcedID;

	public void Fire()
	{
		// The delay is the whole seconds until TargetTime, truncated: 90.7 s gives 90. A target
		// less than a second away, or already past, gives 0 or less and is not sent.
		long delaySeconds = (long)(TargetTime - DateTime.UtcNow).TotalSeconds;
		if (delaySeconds > 0)
		{
			ELANManager.SendNotification(ForcedID, Title, Subtitle, delaySeconds);
		}
	}

	public void Cancel()
	{
		ELANManager.CancelLocalNotification(ForcedID);
	}

	public Notif DeepCopy()
	{
		return new Notif { CreationTime = CreationTime,
							TargetTime = TargetTime,
							Title = Title,
							Subtitle = Subtitle,
							TitleAndSub = TitleAndSub,
							ForcedID = ForcedID };
	}
}
