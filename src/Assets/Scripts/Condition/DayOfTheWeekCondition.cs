/*
 * Restricts a condition to a set of weekdays, parsed case-insensitively from strings in the
 * constructor. IsValid checks today's local weekday, and GetNextValidDate picks the earliest
 * upcoming date across all configured days.
 */
using System;
using System.Collections.Generic;

public class DayOfTheWeekCondition : Condition
{
    public const string ConfigKey = "DayOfTheWeek";

    public DayOfTheWeekCondition(IEnumerable<string> days)
    {
        this.Days = new HashSet<DayOfWeek>();
        foreach (string day in days)
        {
            // Enum.Parse with ignoreCase true accepts "monday" or "MONDAY". An unrecognized name
            // throws, and duplicate names collapse in the set.
            this.Days.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), day, true));
        }
    }

    public HashSet<DayOfWeek> Days { get; private set; }

    public override bool IsValid()
    {
        var day = DateTime.Now.DayOfWeek;
        return (Days.Contains(day));
    }

    public DateTime GetNextValidDate(DateTime startDate)
    {
        var dates = new List<DateTime>();
        foreach (var day in Days)
        {
            dates.Add(Util.GetNextWeekday(startDate, day));
        }

        dates.Sort((DateTime d1, DateTime d2) =>
        {
            return d1.CompareTo(d2);
        });

        // At least one day must be configured; with none, dates is empty and indexing it throws.
        return dates[0].Date;
    }
}
