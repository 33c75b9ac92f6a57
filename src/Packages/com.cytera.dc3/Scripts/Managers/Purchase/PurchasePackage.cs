/*
 * Represents a purchasable package: its name, store id, current and original price, a modifier,
 * and a module list that supplies grant values, grants and extra stats. Grant hands out the
 * modules' contents and saves the user. LogSuccess marks the package as bought with a purchased_
 * flag and a UTC date, updates tracked purchases, saves, and sends both purchase tracking and a
 * success event; LogFailure sends a failure event. The static helpers read that same flag and date
 * to answer whether, and how long ago, a package was bought.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;
using System;

public class PurchasePackage
{
    public enum PackageModifier
    {
        None,
        Sale,
        SpecialOffer
    }

    /// <summary>
    /// Joined to the package name to form the user flag and date key that LogSuccess writes and the
    /// static checks read; a package named Gold gives purchased_Gold.
    /// </summary>
    public const string PurchasedFlagPrefix = "purchased_";

    protected PackageModuleList m_packageModules;

    public string Name { get; protected set; }
    public string PlatformId { get; protected set; }
    public int Price { get; protected set; }
    /// <summary>
    /// Set by PurchasePackageFactory from the active sale or offer discount; it equals Price when
    /// no discount applies.
    /// </summary>
    public int OriginalPrice { get; protected set; }
    public PackageModifier Modifier { get; protected set; }
    
    /// <summary>
    /// Constructs a purchase package.
    /// </summary>
    /// <param name="name">The name of the package as it should appear in the DataObject dictionary.</param>
    /// <param name="platformId">The platform id as used by android/ios purchase systems.</param>
    /// <param name="price">The price of the package.</param>
    public PurchasePackage(string name, string platformId, int price, int originalPrice, PackageModuleList modules, PackageModifier modifer)
    {
        Name = name;
        PlatformId = platformId;
        Price = price;
        OriginalPrice = originalPrice;

        m_packageModules = modules;

        Modifier = modifer;
    }

    public double GetGrantValue(string resourceName)
    {
        return m_packageModules.GetGrantValue(resourceName);
    }

    /// <summary>
    /// Grants the resources covered by this package.
    /// </summary>
    public void Grant()
    {
        m_packageModules.Grant();

        UserManager.Instance.Save(true);
    }

    /// <summary>
    /// Performs various package purchase operations. Meant to be run after the store has confirmed a purchase.
    /// </summary>
    public void LogSuccess(string source, string detail)
    {
        Debug.Log("Successfully purchased package: " + Name + " (" + PlatformId + ")");

        var purchasedFlag = PurchasedFlagPrefix + Name;
        UserManager.Instance.User.SetFlag(purchasedFlag);
        // The date is stored under the same key as the flag so TimeSincePurchase can measure the
        // cooldown from it.
        UserManager.Instance.User.SetDate(purchasedFlag, System.DateTime.UtcNow);
        UserManager.Instance.UpdateTrackedPurchasePackages(Name);

        UserManager.Instance.Save(true);

        var creditValue = m_packageModules.GetGrantValue("Credits");

        // Log purchase
        StatsManager.Instance.TrackPurchase(creditValue, Price, source, detail);

        // Log the more qualitative stat
        var purchase = new Dictionary<string, object>
        {
            { "packageID", PlatformId },
            { "price", Price.ToString() },
            { "source", source },
            { "detail", detail },
            { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() }
        };

        // Module stats are merged into the event; a key that is already present, such as price or
        // source, keeps its first value and the clash is logged instead.
        Dictionary<string, object> additionalStats = m_packageModules.SendStats();
        foreach (KeyValuePair<string, object> entry in additionalStats)
        {
            if (!purchase.ContainsKey(entry.Key))
            {
                purchase.Add(entry.Key, entry.Value);
            }
            else
            {
                Debug.LogError($"Attempted to replace existing stat (key: {entry.Key}, value: {purchase[entry.Key]}) with new value: {entry.Value}");
            }
        }

        StatsManager.Instance.LogEvent("buyPagePurchaseSuccess", purchase);
    }

    public void LogFailure(string source, string detail, string message)
    {
        Debug.Log("Failed purchase of package: " + Name + " (" + PlatformId + ") because: " + message);

        StatsManager.Instance.LogEvent("buyPagePurchaseFailure", new Dictionary<string, object>
        {
            { "packageID", PlatformId },
            { "message", message },
            { "price", Price.ToString() },
            { "source", source },
            { "detail", detail },
            { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() }
        });
    }

    public static bool HasPurchased(string packageName)
    {
        return UserManager.Instance.User.HasFlag(PurchasedFlagPrefix + packageName);
    }

    /// <summary>
    /// Returns true when the package was never bought, has no stored date, or at least
    /// cooldownInHours have passed; for example, a purchase 30 hours ago with a 24-hour cooldown
    /// gives 30 &gt;= 24, so true.
    /// </summary>
    public static bool TimeSincePurchase(string packageName, float cooldownInHours)
    {
        var purchasedFlag = PurchasedFlagPrefix + packageName;
        if (!UserManager.Instance.User.HasFlag(purchasedFlag))
            return true;

        var lastPurchaseTime = UserManager.Instance.User.GetDate(purchasedFlag);
        if (lastPurchaseTime == null)
            return true;

        return (DateTime.UtcNow - lastPurchaseTime.Value).TotalHours >= cooldownInHours;
    }

    /// <summary>
    /// Returns true when at least purchasesToDelay purchases have happened since this package was
    /// last bought. If it was never bought, the package is registered for tracking so that later
    /// purchases get counted, and the method returns true.
    /// </summary>
    public static bool PurchasesSincePurchase(string packageName, int purchasesToDelay)
    {
        if (UserManager.Instance.User.HasFlag(PurchasedFlagPrefix + packageName))
            return UserManager.Instance.PurchasesSincePurchase(packageName) >= purchasesToDelay;

        // We need to register this package as a package we care about number of purchases until offer times
        UserManager.Instance.RegisterTrackedPurchase(packageName);
        return true;
    }

    public List<Resource> CalculateAllResourcesGranted()
    {
        return m_packageModules.CalculateResourceGrants();
    }
}
