/// <summary>
/// Data object for a piggy-bank module, carrying only its type string.
/// </summary>
public class PiggyBankDataObject : IModuleDataObject
{
    public const string Type = "PiggyBank";

    // Empty constructor
    public PiggyBankDataObject() 
    {
    }
}
