/*
 * Settings record for "SpecialOffer" currency packages: currency name, base scale factor, discount
 * override and VIP-inclusion flag.
 */
using System;

public class SpecialOfferCurrencyDataObject : ICurrencyDataObject
{
	public const string Type = "SpecialOffer";

	public SpecialOfferCurrencyDataObject()
	{
	}

	#region ICurrencyDataObject implementation

	public string Currency { get; set; }

	public float BaseScaleFactor { get; set; }

	public float DiscountOverride { get; set; }

	public bool IncludeVIP { get; set; }

	#endregion

}
