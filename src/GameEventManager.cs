/*
 * Keeps a lazily created, shared list of game events and answers three questions: which event is
 * running now, which one is upcoming, and how much time the running one has left. Events are
 * checked in list order, so the first match wins. Eligibility now comes from
 * Condition.AreConditionsValid, while future eligibility is judged condition by condition in
 * WillBeEligible.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class GameEventManager
{
	public GameEventManager()
	{
		Events = new List<GameEvent>();
	}

	protected static GameEventManager instance = null;

	public static GameEventManager Instance {
		get { return instance ?? (instance = new GameEventManager ()); }
	}

	public List<GameEvent> Events { get; private set; }

	public void ResetEvents()
	{
		Events = new List<GameEvent> ();
	}

	public GameEvent ActiveEvent
	{
		get
		{
			foreach(var ev in Events)
			{
				if (IsEligible(ev)) 
					return ev;
			}

			return null;
		}
	}

  	public GameEvent NextEvent
    {
        get
        {
            foreach(var ev in Events)
            {
                if (WillBeEligible(ev))
                    return ev;
            }

            return null;
        }
    }


	/// <summary>
	/// Example outputs: 2.5 days left gives "2 Days Remaining", 1.5 days gives "1 Day Remaining",
	/// 23h 5m 9s gives "23:05:09 Remaining" and 45m 3s gives "45:03 Remaining". An eligible event
	/// with no date range has zero time left and yields an empty string.
	/// </summary>
	public string FormatRemainingTime(GameEvent ev)
	{
		if (!IsEligible(ev))
			return "N/A";

		TimeSpan remaining = CalculateTimeRemaining(ev);
			
		if (remaining.TotalSeconds <= 0)
		{
			return string.Empty;
		}
		if (remaining.TotalDays > 1)
		{
			var days = Math.Floor(remaining.TotalDays);
			var day_lit = days == 1 ? "Day" : "Days";
			return string.Format("{0} {1} Remaining", days, day_lit);
		}
		if(remaining.TotalHours > 1)
			return string.Format("{0}:{1:00}:{2:00} Remaining", (int)Math.Floor(remaining.TotalHours), remaining.Minutes, remaining.Seconds);
		else
			return string.Format("{0:00}:{1:00} Remaining",  (int)Math.Floor(remaining.TotalMinutes), remaining.Seconds);
	}

	public TimeSpan CalculateTimeRemaining(GameEvent ev)
	{
		if (!IsEligible(ev))
			return TimeSpan.Zero;

		// Only the first DateRangeCondition counts, and its EndDate is compared with local time.
		var dateCondition = ev.Conditions.OfType<DateRangeCondition>().FirstOrDefault();
		if (dateCondition == null)
			return TimeSpan.Zero;

		return dateCondition.EndDate - DateTime.Now;
	}

	public bool IsEligible(GameEvent ev)
	{
		if (!Condition.AreConditionsValid(ev.Conditions))
			return false;

		return true;
	}

	/// <summary>
	/// Returns true when every other condition holds now, any date range starts later than now, and
	/// any day-of-week condition is not met today. An event with no date conditions whose other
	/// conditions are all valid also counts.
	/// </summary>
	public bool WillBeEligible(GameEvent ev)
	{
		foreach(var condition in ev.Conditions)
		{
			if (!(condition is DateRangeCondition) && !(condition is DayOfTheWeekCondition))
			{
				if (!condition.IsValid())
					return false;
			}
			else if (condition is DateRangeCondition)
			{
				var rangeCondition = condition as DateRangeCondition;
				if (rangeCondition.StartDate <= DateTime.Now)
					return false;
			}
			else if (condition is DayOfTheWeekCondition)
			{
				var dayCondition = condition as DayOfTheWeekCondition;
				if (dayCondition.IsValid())
					return false;
			}
		}

		return true;
	}
}
