/*
 * Passes when the user's current credits fall within an inclusive range. A negative maximum means
 * there is no upper limit.
 */
using System;

public class PlayerCreditsCondition : Condition
{
    public const string ConfigKey = "PlayerCredits";

    public PlayerCreditsCondition(long minCredits, long maxCredits)
    {
        MinCredits = minCredits;
        MaxCredits = maxCredits;
        // Example: (1000, -1) becomes 1000 to Int64.MaxValue.
        if (MaxCredits < 0)
        {
            MaxCredits = Int64.MaxValue;
        }
    }

    public long MinCredits { get; private set; }

    public long MaxCredits { get; private set; }

    public override bool IsValid()
    {
        // The comparison runs in double.
        double credits = UserManager.Instance.User.Credits;
        return MinCredits <= credits && credits <= MaxCredits;
    }
}
