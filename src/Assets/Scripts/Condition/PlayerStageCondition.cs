/// <summary>
/// Passes when the active stage ID lies in an inclusive range. A maximum below 1 is replaced by
/// 9999999, so there is no practical upper limit.
/// </summary>
public class PlayerStageCondition : Condition
{
    public const string ConfigKey = "PlayerStage";

    public PlayerStageCondition(int minStage, int maxStage)
    {
        MinStage = minStage;
        MaxStage = maxStage;
        if (MaxStage < 1) MaxStage = 9999999;
    }

    public int MinStage { get; private set; }

    public int MaxStage { get; private set; }

    public override bool IsValid()
    {
        var activeStage = StageManager.Instance.GetActiveStage();
        // With no active stage the ID counts as 0, so only a MinStage of 0 or less passes.
        var playerStage = activeStage != null ? activeStage.ID : 0;
        return MinStage <= playerStage && playerStage <= MaxStage;
    }
}
