/*
 * Tests the credit balance that UserManager recorded at session start against an inclusive range,
 * rather than the user's current credits.
 */
using System;

public class PlayerSessionStartCreditsCondition : Condition
{
    public const string ConfigKey = "PlayerSessionStartCredits";

    public PlayerSessionStartCreditsCondition(long minCredits, long maxCredits)
    {
        MinCredits = minCredits;
        MaxCredits = maxCredits;
        // Any negative maximum, for example -1, lifts the upper bound to Int64.MaxValue, so only
        // the minimum applies.
        if (MaxCredits < 0)
        {
            MaxCredits = Int64.MaxValue;
        }
    }

    public long MinCredits { get; private set; }

    public long MaxCredits { get; private set; }

    public override bool IsValid()
    {
        double credits = UserManager.Instance.SessionStartingCredits;
        return MinCredits <= credits && credits <= MaxCredits;
    }
}
