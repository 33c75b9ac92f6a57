/// <summary>
/// Passes when the user's payer status equals the configured value, so false selects non-payers.
/// </summary>
public class IsPayerCondition : Condition
{
    public const string ConfigKey = "IsPayer";

    public IsPayerCondition(bool val)
    {
        Value = val;
    }

    public bool Value { get; private set; }

    public override bool IsValid()
    {
        return (Value == UserManager.Instance.User.Stats.PayerStatus);
    }
}
