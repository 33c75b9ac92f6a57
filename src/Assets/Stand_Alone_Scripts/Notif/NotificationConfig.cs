/*
 * Turns the remote config's notification list into the NotificationConfig objects that
 * IncentiveManager schedules from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A notification the remote config schedules when its trigger fires ("Notifications": ID, Trigger,
/// Conditions, Delay in hours, Title, Subtitle).
/// </summary>
public class NotificationConfig
{
	public int ID { get; private set; }
	public Trigger Trigger { get; private set; }
	public List<Condition> Conditions { get; private set; }
	public TimeSpan Delay { get; private set; }
	public string Title { get; private set; }
	public string Subtitle { get; private set; }

	public static List<NotificationConfig> ParseNotificationConfigs(List<object> config)
	{
		var configs = new List<NotificationConfig>();
		foreach (object entry in config)
		{
			var properties = entry as Dictionary<string, object>;
			// ID, Trigger, Delay, Title and Subtitle are read by indexer, so a missing key throws
			// KeyNotFoundException and stops the whole parse. Conditions is optional.
			string title = properties["Title"] as string;
			// Delay is read as hours with the invariant culture, so "1.5" means 90 minutes on any
			// device locale. The title labels messages from condition parsing.
			configs.Add(new NotificationConfig {
				ID = Convert.ToInt32(properties["ID"]),
				Trigger = Trigger.ParseTrigger(properties["Trigger"]),
				Conditions = properties.ContainsKey("Conditions") ? Condition.ParseConditions(properties["Conditions"] as List<object>, "notification " + title) : new List<Condition>(),
				Delay = TimeSpan.FromHours(Convert.ToDouble(properties["Delay"], CultureInfo.InvariantCulture)),
				Title = title,
				Subtitle = properties["Subtitle"] as string
			});
		}
		return configs;
	}
}
