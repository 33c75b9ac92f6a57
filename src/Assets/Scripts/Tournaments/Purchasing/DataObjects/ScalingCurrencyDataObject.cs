/*
 * Settings record for "Currency" packages: currency name, base scale factor and VIP-inclusion
 * flag, with no discount override.
 */
using System;

public class ScalingCurrencyDataObject : ICurrencyDataObject
{
	public const string Type = "Currency";
	
	public ScalingCurrencyDataObject()
	{
	}

	#region ICurrencyDataObject implementation

	public string Currency { get; set; }

	public float BaseScaleFactor { get; set; }

	public bool IncludeVIP { get; set; }

	#endregion
}
