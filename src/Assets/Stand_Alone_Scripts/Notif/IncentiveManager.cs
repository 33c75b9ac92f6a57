/*
 * Manages User.PendingIncentives for the user passed to Init, which must be called before any
 * other instance method. Each creation method first flushes the matching incentives, calling Clear
 * on each and removing it, then adds fresh ones. Notification incentives fire their Notif as they
 * are added. CollectRewards pays due rewards once and drops them. Config-driven notifications come
 * from NotificationConfigs, selected by trigger type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Keeps the player's pending incentives (User.PendingIncentives): creates them, pays the due ones once,
/// renews or withdraws their notifications, and schedules the notifications of the remote config.
/// </summary>
public class IncentiveManager
{
	/// <summary>
	/// Fixed notification IDs. A pending incentive carrying one of them is replaced, not
	/// duplicated, when its notification is scheduled again.
	/// </summary>
	const int EventStartNotifID = 2002;
	const int SaleNotifID = 2003;
	/// <summary>
	/// A user flag marking that the one-time full cleanup in CheckCleanIncentives has run.
	/// </summary>
	const string CleanedFlag = "IncentivesCleaned";

	/// <summary>The deferred deep link the install came from (set by StatsManager).</summary>
	public static string DefferedAppLink;

	protected static IncentiveManager instance = null;
	public static IncentiveManager Instance
	{
		// Created lazily on first access and then reused.
		get { return instance ?? (instance = new IncentiveManager()); }
	}

	public List<NotificationConfig> NotificationConfigs = new List<NotificationConfig>();

	User user;

	public void Init(User user)
	{
		this.user = user;
	}

	public void BuildInstallIncentives()
	{
		foreach (Incentive incentive in PlatformConstants.RetentionIncentives)
		{
			// Copies are stored, so the player's incentives can be collected or changed without
			// touching the shared templates in PlatformConstants.
			user.PendingIncentives.Add(incentive.DeepCopy());
		}
		user.PendingIncentives.Add(PlatformConstants.AfterNoonIncentive.DeepCopy());
	}

	public void FlushAndCreateDailyBonusIncentive()
	{
		// Both kinds are removed before adding, so repeated calls keep one of each instead of
		// stacking them. The welcome-back bonus is sized from the level's daily bonus.
		Flush(i => i is DailyBonusCollectIncentive || i is WelcomeBackBonusIncentive);
		user.PendingIncentives.Add(new DailyBonusCollectIncentive().Init());
		user.PendingIncentives.Add(new WelcomeBackBonusIncentive().Init((int)user.Level.DailyBonus));
	}

	/// <summary>A notification for the start of the next game event that has a start message.</summary>
	public void FlushAndCreateEventStartIncentive()
	{
		Flush(i => HasNotif(i, EventStartNotifID));
		GameEvent nextEvent = GameEventManager.Instance.NextEvent;
		if (nextEvent == null || string.IsNullOrEmpty(nextEvent.StartNotifTitle))
			return;

		// Only a future start is scheduled, but the old notification is flushed either way.
		DateTime start = nextEvent.GetNextStartDate().ToUniversalTime();
		if (start > DateTime.UtcNow)
		{
			AddNotification(EventStartNotifID, start, nextEvent.StartNotifTitle, nextEvent.StartNotifSubtitle, nextEvent.StartNotifTitle + " " + nextEvent.StartNotifSubtitle);
		}
	}

	/// <summary>A notification for when the active sale comes back after its duration and cooldown.</summary>
	public void FlushAndCreateSaleIncentive()
	{
		Flush(i => HasNotif(i, SaleNotifID));
		Sale sale = SaleManager.Instance.ActiveSale;
		if (sale == null || sale.Duration <= TimeSpan.Zero || !user.SaleTimestamps.ContainsKey(sale.Key))
			return;

		// The next start is the last stored start for the sale key plus Duration plus Cooldown.
		// For example, a sale started at 10:00, lasting 2 h with a 22 h cooldown, gives 10:00 the
		// next day.
		DateTime nextStart = user.SaleTimestamps[sale.Key] + sale.Duration + sale.Cooldown;
		AddNotification(SaleNotifID, nextStart, GameStrings.SaleIncentiveTitle, GameStrings.SaleIncentiveSubtitle, GameStrings.SaleIncentiveTitleAndSub);
	}

	public void ScheduleTriggeredNotifications<TTrigger, TParams>(TParams triggerParams) where TTrigger : Trigger where TParams : TriggerParams
	{
		foreach (NotificationConfig config in NotificationConfigs)
		{
			// A config is used only if its trigger is of the requested type, accepts these params,
			// and Condition.AreConditionsValid passes.
			if (!(config.Trigger is TTrigger) || !config.Trigger.IsValid(triggerParams) || !Condition.AreConditionsValid(config.Conditions))
				continue;

			// Each match replaces any pending notification with the same ID, with the new one
			// delayed from now by the config's Delay.
			Flush(i => HasNotif(i, config.ID));
			AddNotification(config.ID, DateTime.UtcNow + config.Delay, config.Title, config.Subtitle, config.Title + " " + config.Subtitle);
		}
	}

	/// <summary>Pays every incentive due now (TargetTime reached, ExpireTime not) and drops it from the pending list.</summary>
	public List<Incentive> CollectRewards()
	{
		DateTime now = DateTime.UtcNow;
		// An incentive is due when it is uncollected, its target has been reached and it has not
		// expired. The window is half-open, so an incentive whose ExpireTime equals now is
		// skipped.
		List<Incentive> due = user.PendingIncentives.Where(i => !i.Collected && i.TargetTime <= now && now < i.ExpireTime).ToList();
		foreach (Incentive incentive in due)
		{
			// Marked before paying, and RemoveAll below drops every collected entry, so no
			// incentive pays twice.
			incentive.Collected = true;
			if (incentive.Reward != null)
			{
				foreach (Resource reward in incentive.Reward)
				{
					user.UpdateResource(reward);
				}
			}
		}
		user.PendingIncentives.RemoveAll(i => i.Collected);
		return due;
	}

	public void RefreshIncentives()
	{
		foreach (Incentive incentive in user.PendingIncentives)
		{
			incentive.Refresh();
		}
	}

	/// <summary>Withdraws expired incentives, and once all incentives of a player saved before the flag existed.</summary>
	public void CheckCleanIncentives()
	{
		DateTime now = DateTime.UtcNow;
		bool cleanAll = !user.HasFlag(CleanedFlag);
		// Without the flag, every incentive is flushed once. After that, only incentives whose
		// ExpireTime has passed are flushed.
		Flush(i => cleanAll || i.ExpireTime <= now);
		user.SetFlag(CleanedFlag);
	}

	public void CheckAppLink()
	{
		if (string.IsNullOrEmpty(DefferedAppLink))
			return;

		StatsManager.Instance.LogEvent("deferredAppLinkOpened", new Dictionary<string, object> { { "link", DefferedAppLink } });
		// Cleared after logging, so one link is logged only once per process.
		DefferedAppLink = null;
	}

	void Flush(Predicate<Incentive> match)
	{
		foreach (Incentive incentive in user.PendingIncentives.FindAll(match))
		{
			// Clear runs on each match before removal, so the notifications are withdrawn along
			// with the entries.
			incentive.Clear();
		}
		user.PendingIncentives.RemoveAll(match);
	}

	static bool HasNotif(Incentive incentive, int id)
	{
		var notifIncentive = incentive as NotifIncentive;
		// Only NotifIncentive entries that hold a Notif can match an ID.
		return notifIncentive != null && notifIncentive.Notif != null && notifIncentive.Notif.ForcedID == id;
	}

	void AddNotification(int id, DateTime target, string title, string subtitle, string titleAndSub)
	{
		// ExpireTime MaxValue keeps the entry until it is flushed by its ID, because
		// CheckCleanIncentives drops only expired entries once its flag is set.
		var incentive = new NotifIncentive { ForcedNotifID = id,
											CreationTime = DateTime.UtcNow,
											TargetTime = target,
											ExpireTime = DateTime.MaxValue,
											Notif = new Notif { CreationTime = DateTime.UtcNow,
																TargetTime = target,
																Title = title,
																Subtitle = subtitle,
																TitleAndSub = titleAndSub,
																ForcedID = id } };
		// The device notification is scheduled now. If the target is already past, nothing is
		// scheduled, but the entry is still added.
		incentive.Notif.Fire();
		user.PendingIncentives.Add(incentive);
	}
}
