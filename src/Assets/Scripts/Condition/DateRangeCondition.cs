/*
 * Treats the current local time as valid when it lies between StartDate and EndDate, with both
 * ends included.
 */
using System;

public class DateRangeCondition : Condition
{
    public const string ConfigKey = "DateRange";

    public DateRangeCondition(DateTime startDate, DateTime endDate)
    {
        StartDate = startDate;
        EndDate = endDate;
    }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public override bool IsValid()
    {
        var date = DateTime.Now;
        return (StartDate <= date && date <= EndDate);
    }
}
