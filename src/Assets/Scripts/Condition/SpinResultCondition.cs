using System.Collections.Generic;
using Engine;

/// <summary>
/// A condition on the outcome of one spin: checked after the spin with the result set on it.
/// </summary>
public abstract class SpinResultCondition : Condition
{
    public SpinResult SpinResultObj { get; set; }

    public static bool AreConditionsValid(IEnumerable<SpinResultCondition> conditions, SpinResult result, SlotConfig config)
    {
        foreach (var condition in conditions)
        {
            condition.SpinResultObj = result;
        }
        return AreConditionsValid(conditions);
    }
}
