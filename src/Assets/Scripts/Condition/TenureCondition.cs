/*
 * Passes when the whole days since the user's install date fall within an inclusive range. A
 * maximum below 1 means the range is open-ended.
 */
using System;
using System.Collections.Generic;

public class TenureCondition : Condition
{
    public const string ConfigKey = "Tenure";

    public TenureCondition(int minDays, int maxDays)
    {
        MinDays = minDays;
        MaxDays = maxDays;
        if (MaxDays < 1) MaxDays = 9999999;
    }

    public int MinDays { get; private set; }

    public int MaxDays { get; private set; }

    public override bool IsValid()
    {
        // Fractional days round down, so 2.9 days counts as 2. A missing install date defaults to
        // now and gives 0.
        var tenureDays = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);
        return MinDays <= tenureDays && tenureDays <= MaxDays;
    }
}
