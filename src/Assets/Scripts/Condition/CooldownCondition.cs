/// <summary>
/// The time a challenge runs once the player starts it. ChallengeManager keeps each player's window
/// (ChallengeData.NextCoolTimeDate) and resets it, so the condition itself never blocks eligibility.
/// </summary>
public class CooldownCondition : Condition
{
    public const string ConfigKey = "Cooldown";

    public CooldownCondition(double hours, bool useLocalTime)
    {
        Hours = hours;
        UseLocalTime = useLocalTime;
    }

    public double Hours { get; private set; }

    public bool UseLocalTime { get; private set; }

    public override bool IsValid()
    {
        return true;
    }
}
