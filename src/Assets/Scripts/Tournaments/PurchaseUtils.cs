using UnityEngine;
using System.Collections.Generic;
using Engine;

public static class PurchaseUtils
{
    public static readonly Dictionary<string, RoundingData> CurrencyRoundingData = new Dictionary<string, RoundingData>();
    public static readonly Dictionary<string, PurchasePackageDataObject> PackageDataObjects = new Dictionary<string, PurchasePackageDataObject>();

	/// <summary>
	/// Scales the VIP points based on the VIP config.
	/// Use this method if caluclating scaling on the fly; 
	/// otherwise, VIP scaling should already be reflected in the
	/// PurchasePackage's prices.
	/// </summary>
	/// <returns>The nominal VIP points to award</returns>
	/// <param name="price">Cost in cents</param>
	public static int ScaleVIP(int price) {
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		
		return (int)Mathf.Round((float)price / 100f) * vipConfig.PointsEarnedPerDollar;
	}

    public struct RoundingData
    {
        public RoundingData(float baseCreditsPerDollar, float roundCreditsFactor) : this()
        {
            BaseCreditsPerDollar = baseCreditsPerDollar;
            RoundCreditsFactor = roundCreditsFactor;
        }

        public float BaseCreditsPerDollar { get; private set; }
        public float RoundCreditsFactor { get; private set; }
    }

    public static int CalculateOriginalPrice(string currencyName, float credits)
    {
        // we'll need to invert this expression... (price / 100f * baseRate);

        float price = credits / CurrencyRoundingData[currencyName].BaseCreditsPerDollar;

        // first we round the dollars to an integral amount
        float roundedPrice = Mathf.Round(price);

        // then, we'll subtract a cent
        float basePrice = (float)(roundedPrice - 0.01f);

        price = (int)(basePrice * 100f);
        return (int)price;
    }

    public static int CalculateOriginalPrice(int price, float discount)
    {
        float originalPrice = Mathf.Round(price / 100f * (1f + discount));
        originalPrice =(float)( originalPrice - 0.01f);
        return (int)(originalPrice * 100);
    }

    /// <summary>
    /// Calculate the actual currency amount granted for a purchase package's price, given scaling
    /// </summary>
    /// <returns>The currency quantity.</returns>
    /// <param name="currency">Currency.</param>
    /// <param name="price">Price.</param>
    /// <param name="baseScaleFactor">Base scale factor.</param>
    public static float CalculateCurrencyQuantity(string currency, float price, float baseScaleFactor, bool addVipScaling)
    {
        if (!CurrencyRoundingData.ContainsKey(currency)) {
            return 0f;
        }

        // Apply the package's global scale factor.
        float baseScaledBet = CurrencyRoundingData[currency].BaseCreditsPerDollar * (price / 100f) * (1f + baseScaleFactor);

        if (!addVipScaling) {
            return baseScaledBet;
        }
        else {
            VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();

            VIPTier tier = vipConfig.Tiers[VIPUserEx.CalculateVIPTier(UserManager.Instance.User, vipConfig.Tiers)];

            return baseScaledBet * (1f + tier.CreditBonusPercent);
        }     
    }

    /// <summary>
    /// Rounds the actual grant in the purchase, so when we grant credits the number grantded
    /// will match the price the user paid
    /// </summary>
    /// <returns>The currency grant.</returns>
    /// <param name="currency">Currency.</param>
    /// <param name="grantAmount">Grant amount.</param>
    public static float RoundCurrencyGrant(string currency, float grantAmount)
    {
        // Make sure we're getting an even number, when rounded to the closest 5 (or RoundCreditsFactor)

        if (!CurrencyRoundingData.ContainsKey(currency)) {
            return grantAmount;
        }

        RoundingData data = CurrencyRoundingData[currency];

        // if our grant is large, our grant granularity needs to be larger as well
        if (grantAmount > 500 * data.RoundCreditsFactor)
        {
            return Mathf.Round(Mathf.Ceil(grantAmount) / (5 * data.RoundCreditsFactor)) * (5 * data.RoundCreditsFactor);
        }
        else if (grantAmount > 5 * data.RoundCreditsFactor)
        {
            return Mathf.Round(Mathf.Ceil(grantAmount) / data.RoundCreditsFactor) * data.RoundCreditsFactor;
        }
        else
        {
            // but hey, if it's quite low to begin with allow them to specify small bonuses
            return Mathf.Round(grantAmount);
        }
    }

    /// <summary>
    /// Converts the package cost from server number to String. Converts cent to dollar and also round the number to two decimals
    /// So for example, a cost of 450 will be returned as $4.50
    /// </summary>
    /// <returns>The price converted to dollar.</returns>
    public static string SimplePriceFormat(float packageCost, bool showCents = true)
    {
        float price;
        if (showCents)
        {
            return "$" + string.Format("{0:0.00}", packageCost / 100f);
        }
        else
        {
            price = Mathf.Round(packageCost / 100f);
        }
        return ("$" + price);
    }

}
