/// <summary>
/// Data holder for a fixed-currency module: currency name, amount and VIP-inclusion flag.
/// </summary>
public class FixedCurrencyDataObject : IModuleDataObject
{
    public const string Type = "FixedCurrency";

	//Generated data values
	public string Currency {get; set;} 
	public float Amount {get; set;} 
	public bool IncludeVIP {get; set;}


	// Empty constructor
	public FixedCurrencyDataObject() 
	{
	}
}
