/*
 * Holds an event's display data, notification text, conditions and modifiers, all set once by the
 * constructor. It derives a per-event key string and picks a next start date by scanning the
 * conditions in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameEvent
{
	public GameEvent(string key, string imageURL, Color fontColor, string comingSoon, string notifTitle, string notifSubtitle, List<Condition> conditions, List<Modifier> modifiers)
	{
		Key = key;
		ImageURL = imageURL;
		FontColor = fontColor;
		ComingSoon = comingSoon;
		StartNotifTitle = notifTitle;
		StartNotifSubtitle = notifSubtitle;
		Conditions = conditions;
		Modifiers = modifiers;
	}

	public string Key { get; private set; }
	public string ImageURL { get; private set; }
	public Color FontColor { get; private set; }
	public string ComingSoon { get; private set; }
	public string StartNotifTitle { get; private set; }
	public string StartNotifSubtitle { get; private set; }
	public List<Condition> Conditions { get; private set; }
	public List<Modifier> Modifiers { get; private set; }

	public string GetDialogSeenKey()
	{
		// For Key "Halloween" this gives "Event_Halloween_DialogSeen".
		return string.Format("Event_{0}_DialogSeen", Key);
	}

	public DateTime GetNextStartDate()
	{
		// The first date-range or day-of-week condition in list order decides the result, and
		// other condition types are skipped.
		foreach (var c in Conditions)
		{
			if (!(c is DateRangeCondition) && !(c is DayOfTheWeekCondition))
			{
				continue;
			}

			if (c is DateRangeCondition)
			{
				var rangeCondition = c as DateRangeCondition;
				return rangeCondition.StartDate;
			}

			if (c is DayOfTheWeekCondition)
			{
				var dayCondition = c as DayOfTheWeekCondition;
				return dayCondition.GetNextValidDate(DateTime.Now);
			}
		}

		// With no such condition, including an empty list, the current local time is returned.
		return DateTime.Now;
	}
}
