/// <summary>
/// Passes when the user's level number lies in an inclusive range. A maximum below 1 is replaced by
/// 9999999, which leaves the range open-ended.
/// </summary>
public class PlayerLevelCondition : Condition
{
    public const string ConfigKey = "PlayerLevel";

    public PlayerLevelCondition(int minLevel, int maxLevel)
    {
        MinLevel = minLevel;
        MaxLevel = maxLevel;
        // Example: (5, 0) accepts any level from 5 up.
        if (MaxLevel < 1) MaxLevel = 9999999;
    }

    public int MinLevel { get; private set; }

    public int MaxLevel { get; private set; }

    public override bool IsValid()
    {
        var playerLevel = UserManager.Instance.User.Level.LevelNum;
        return MinLevel <= playerLevel && playerLevel <= MaxLevel;
    }
}
