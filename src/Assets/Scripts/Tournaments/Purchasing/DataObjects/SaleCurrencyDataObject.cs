/*
 * Settings record for "Sale" currency packages: currency name, base scale factor, discount
 * override and VIP-inclusion flag.
 */
using System;

public class SaleCurrencyDataObject : ICurrencyDataObject
{
	public const string Type = "Sale";

	#region ICurrencyDataObject implementation

	public string Currency { get; set; }

	public float BaseScaleFactor { get; set; }

	public float DiscountOverride { get; set; }

	public bool IncludeVIP { get; set; }

	#endregion

}
