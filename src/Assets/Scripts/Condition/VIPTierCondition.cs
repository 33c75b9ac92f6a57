/// <summary>
/// Passes only when the user's computed VIP tier exactly equals the configured tier.
/// </summary>
public class VIPTierCondition : Condition
{
    public const string ConfigKey = "VIPTier";

    public VIPTierCondition(int tier)
    {
        VIP = tier;
    }

    public int VIP { get; private set; }

    public override bool IsValid()
    {
        return VIPUserEx.CalculateVIPTier(UserManager.Instance.User) == VIP;
    }
}
