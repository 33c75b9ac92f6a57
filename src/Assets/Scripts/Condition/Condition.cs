/*
 * Turns config entries into Condition objects and checks them. ParseConditions looks up each
 * entry's "Type" in Parsers, whose factories read arguments through the Int/Long/Double/Bool/Date
 * helpers. Those helpers decide the default for each missing key. Unknown types are logged and
 * skipped, so a list can come back shorter than its config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// A rule that must hold for an event, sale, offer, package, mission or challenge to apply.
/// Config entries are objects whose "Type" is a subclass's ConfigKey; the other keys are its arguments.
/// </summary>
public abstract class Condition
{
    public abstract bool IsValid();

    /// <summary>
    /// An empty list is valid, since All holds for no elements.
    /// </summary>
    public static bool AreConditionsValid(IEnumerable<Condition> conditions)
    {
        return conditions.All(c => c.IsValid());
    }

    /// <summary>
    /// Keys read with d[...] directly are required: a missing one throws KeyNotFoundException out
    /// of ParseConditions. Keys read through the helpers fall back to defaults instead. A repeated
    /// ConfigKey would throw when the class is first used.
    /// </summary>
    static readonly Dictionary<string, Func<Dictionary<string, object>, Condition>> Parsers = new Dictionary<string, Func<Dictionary<string, object>, Condition>>
    {
        { DateRangeCondition.ConfigKey, d => new DateRangeCondition(Date(d, "StartDate"), Date(d, "EndDate")) },
        { DayOfTheWeekCondition.ConfigKey, d => new DayOfTheWeekCondition(((List<object>)d["Days"]).Select(o => o.ToString())) },
        { ExperimentCondition.ConfigKey, d => new ExperimentCondition(d["ExperimentName"] as string,
            new HashSet<int>(((List<object>)d["ExperimentVariants"]).Select(o => Convert.ToInt32(o))), Bool(d, "NetworkExperiment")) },
        { HasPurchasedCondition.ConfigKey, d => new HasPurchasedCondition(d["PackageName"] as string, Bool(d, "Purchased")) },
        { IsPayerCondition.ConfigKey, d => new IsPayerCondition(Bool(d, "Value")) },
        { LastPurchaseCondition.ConfigKey, d => new LastPurchaseCondition(Int(d, "MinDays"), Int(d, "MaxDays")) },
        { MinGameVersionCondition.ConfigKey, d => new MinGameVersionCondition(d["MinGameVersion"] as string) },
        { PlatformCondition.ConfigKey, d => new PlatformCondition(d["Platform"] as string) },
        { PlayerCreditsCondition.ConfigKey, d => new PlayerCreditsCondition(Long(d, "MinCredits"), Long(d, "MaxCredits")) },
        { PlayerLevelCondition.ConfigKey, d => new PlayerLevelCondition(Int(d, "MinLevel"), Int(d, "MaxLevel")) },
        { PlayerSessionStartCreditsCondition.ConfigKey, d => new PlayerSessionStartCreditsCondition(Long(d, "MinCredits"), Long(d, "MaxCredits")) },
        { PlayerStageCondition.ConfigKey, d => new PlayerStageCondition(Int(d, "MinStage"), Int(d, "MaxStage")) },
        { PurchaseCooldownCondition.ConfigKey, d => new PurchaseCooldownCondition((float)Double(d, "DaysDelay"), (float)Double(d, "HoursDelay"),
            Int(d, "PurchasesToDelay"), d.ContainsKey("PackageName") ? d["PackageName"] as string : null) },
        { SymbolCondition.ConfigKey, d => new SymbolCondition(d["Symbol"] as string, Int(d, "Count")) },
        { TenureCondition.ConfigKey, d => new TenureCondition(Int(d, "MinDays"), Int(d, "MaxDays")) },
        { VIPTierCondition.ConfigKey, d => new VIPTierCondition(Int(d, "VIP")) },
        { CooldownCondition.ConfigKey, d => new CooldownCondition(Double(d, "Hours"), Bool(d, "UseLocalTime")) },
    };

    /// <summary>
    /// Builds the conditions of a config list; owner names the event/mission/challenge in error messages.
    /// A missing upper bound is -1 (no bound), as the subclasses expect.
    /// </summary>
    public static List<Condition> ParseConditions(List<object> config, string owner = null)
    {
        var conditions = new List<Condition>();
        foreach (object entry in config)
        {
            var properties = entry as Dictionary<string, object>;
            // An entry that is not a dictionary, or has no string "Type", yields null and is
            // reported as unknown.
            string type = properties != null && properties.ContainsKey("Type") ? properties["Type"] as string : null;
            if (type == null || !Parsers.ContainsKey(type))
            {
                Debug.LogError(string.Format("Unknown condition type '{0}' in {1}", type, owner ?? "config"));
                continue;
            }
            // Conditions keep the order of the config list.
            conditions.Add(Parsers[type](properties));
        }
        return conditions;
    }

    static int Int(Dictionary<string, object> d, string key)
    {
        // A missing key whose name starts with "Max" gives -1, and any other gives 0. For example,
        // a PlayerLevel entry with only MinLevel 10 becomes (10, -1).
        return d.ContainsKey(key) ? Convert.ToInt32(d[key]) : (key.StartsWith("Max") ? -1 : 0);
    }

    static long Long(Dictionary<string, object> d, string key)
    {
        return d.ContainsKey(key) ? Convert.ToInt64(d[key]) : (key.StartsWith("Max") ? -1 : 0);
    }

    static double Double(Dictionary<string, object> d, string key)
    {
        // Invariant culture makes a string value such as "1.5" parse the same on every device
        // locale; a missing key gives 0.
        return d.ContainsKey(key) ? Convert.ToDouble(d[key], CultureInfo.InvariantCulture) : 0;
    }

    static bool Bool(Dictionary<string, object> d, string key)
    {
        // A missing key reads as false.
        return d.ContainsKey(key) && Convert.ToBoolean(d[key]);
    }

    static DateTime Date(Dictionary<string, object> d, string key)
    {
        // Unlike the other helpers this has no default: the key must be present.
        return Convert.ToDateTime(d[key], CultureInfo.InvariantCulture);
    }
}
