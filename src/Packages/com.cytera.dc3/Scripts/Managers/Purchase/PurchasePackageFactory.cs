/*
 * Turns package names or parsed config objects into PurchasePackage instances. Names containing
 * auto_ are generated from the manager's last purchased or last cancelled package. Other names are
 * looked up in PurchaseUtils.PackageDataObjects, and each module data object is mapped through
 * BuildSwitch, by its exact runtime type, to a live module. Apart from BuildLeftOverPackage, every
 * path ends in the list-based BuildPackage, which adds a VIP points module when none is present
 * and derives the original price from the active sale or the last active special offer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public static class PurchasePackageFactory
{
    /// <summary>
    /// Keys are exact runtime types, so a subclass of a listed type is not matched, and
    /// BuildPackage logs and skips it; the three currency builders also receive the package data
    /// for its price.
    /// </summary>
    private static readonly Dictionary<Type, Func<IModuleDataObject, PurchasePackageDataObject, IPackageModule>> BuildSwitch = 
        new Dictionary<Type, Func<IModuleDataObject, PurchasePackageDataObject, IPackageModule>>
    {
        { typeof(ScalingCurrencyDataObject), (data, packageData) => Build((ScalingCurrencyDataObject)data, packageData) },
        { typeof(SaleCurrencyDataObject), (data, packageData) => Build((SaleCurrencyDataObject)data, packageData) },
        { typeof(SpecialOfferCurrencyDataObject), (data, packageData) => Build((SpecialOfferCurrencyDataObject)data, packageData) },

        { typeof(FixedCurrencyDataObject), (data, packageData) => Build((FixedCurrencyDataObject)data) },
        { typeof(ResourceDataObject), (data, packageData) => Build((ResourceDataObject)data) },
        { typeof(PiggyBankDataObject), (data, packageData) => Build((PiggyBankDataObject)data) },
        { typeof(VIPPointDataObject), (data, packageData) => Build((VIPPointDataObject)data) }
    };

    /// <summary>
    /// Constructs a purchase package given a package name.
    /// </summary>
    public static PurchasePackage BuildPackage(string name, bool addVIPPoints = true)
    {
        if (String.IsNullOrEmpty(name))
            return null;

        // This check runs before the config lookup, so any name containing auto_, in any letter
        // case, is generated even if a config entry has that name.
        if (name.ToLower().Contains("auto_"))
            return GeneratePackage(name, addVIPPoints);

        // Look up config for source
        if (PurchaseUtils.PackageDataObjects.ContainsKey(name))
        {
            var dataObject = PurchaseUtils.PackageDataObjects[name];
            return BuildPackage(dataObject, addVIPPoints);
        }

        return null;
    }

    private static PurchasePackage GeneratePackage(string name, bool addVIPPoints = true)
    {
        // Only these two names are known; any other auto_ name logs an error and yields null.
        switch (name.ToLower())
        {
            case "auto_twiceasnice":
                return BuildTwiceAsNicePackage(name, addVIPPoints);
            case "auto_deluxeabandonment":
                return BuildDeluxeAbandonmentPackage(name, addVIPPoints);
            default:
                Debug.LogError("Unknown generated package name: " + name);
                break;
        }

        return null;
    }

    private static PurchasePackage BuildTwiceAsNicePackage(string name, bool addVIPPoints = true)
    {
        // Yields null when there is no last purchased package, either in memory or stored on the
        // user.
        var originalPackage = PlatformConstants.PurchaseManager.LastPurchasedPackage;
        if (originalPackage == null)
            return null;

        var platformId = originalPackage.PlatformId;
        var price = originalPackage.Price;

        var cashAmount = (float) originalPackage.GetGrantValue("Credits");
        // The original credits are passed as both amount and base, so the offer bonus applies on
        // top of what was last bought; for example, 1000 credits with a 0.5 offer discount gives
        // 1500.
        var modules = new List<IPackageModule> { SpecialOfferScaling("Credits", cashAmount, cashAmount) };

        return BuildPackage(name, platformId, price, modules, addVIPPoints, PurchasePackage.PackageModifier.SpecialOffer);
    }

    private static PurchasePackage BuildDeluxeAbandonmentPackage(string name, bool addVIPPoints = true)
    {
        // Works like the twice-as-nice package, but is based on the last package whose purchase
        // failed, and yields null when none is recorded.
        var originalPackage = PlatformConstants.PurchaseManager.LastCancelledPackage;
        if (originalPackage == null)
            return null;

        var platformId = originalPackage.PlatformId;
        var price = originalPackage.Price;

        var cashAmount = (float) originalPackage.GetGrantValue("Credits");
        var modules = new List<IPackageModule> { SpecialOfferScaling("Credits", cashAmount, cashAmount) };

        return BuildPackage(name, platformId, price, modules, addVIPPoints, PurchasePackage.PackageModifier.SpecialOffer);
    }

    /// <summary>
    /// Rebuilds a package from a plain resource list. Credits become a currency module with equal
    /// amount and base, VIPPoints a VIP module, PiggyBank a piggy bank module, and everything else
    /// is gathered into one resource module. The price is truncated to an int and used as both
    /// price and original price, and no VIP module is added automatically.
    /// </summary>
    public static PurchasePackage BuildLeftOverPackage(string name, string platformId, float price, List<Engine.Resource> resourceGrants)
    {
        var resources = new List<Engine.Resource>();

        var modules = new List<IPackageModule>();

        foreach (var resource in resourceGrants)
        {
            switch(resource.Name)
            {
                case "Credits":
                    modules.Add(new CurrencyModule("Credits", (float)resource.Count, (float)resource.Count));
                break;

                case "VIPPoints":
                    modules.Add(new VIPModule((int)resource.Count));
                break;

                case "PiggyBank":
                    modules.Add(new PiggyBankModule());
                break;

                default:
                    resources.Add(resource);
                break;
            }
        }

        if(resources.Count > 0)
        {
            modules.Add(new ResourceModule(resources));
        }
        
        return new PurchasePackage(name, platformId, (int)price, (int)price, new PackageModuleList(modules), PurchasePackage.PackageModifier.None);
    }

    public static PurchasePackage BuildPackage(PurchasePackageDataObject data, bool addVIPPoints = true)
    {
        var modules = new List<IPackageModule>();

        foreach(var dataObject in data.Modules)
        {
            var dataType = dataObject.GetType();

            // Unknown module types are logged and skipped, and the package is still built from the
            // remaining modules.
            if (!BuildSwitch.ContainsKey(dataType))
            {
                Debug.LogError("Unkown package module type: " + dataType);
                continue;
            }

            modules.Add(BuildSwitch[dataType](dataObject, data));
        }

        return BuildPackage(data.Name, data.PlatformId, data.Price, modules, addVIPPoints ,data.Modifier);
    }

    public static PurchasePackage BuildPackage(string name, string platformId, int price, List<IPackageModule> modules, bool addVIPPoints = true, PurchasePackage.PackageModifier modifier = PurchasePackage.PackageModifier.None)
    {
        // A VIP module scaled from the price is added only when none exists, so an explicit
        // VIPPoints module takes precedence.
        if(!modules.Exists(m => m is VIPModule))
            modules.Add(new VIPModule(PurchaseUtils.ScaleVIP(price)));

        var list = new PackageModuleList(modules);

        int originalPrice = price;
        // The original price is recomputed from the discount only when the modifier matches and a
        // sale or offer is present; otherwise it equals the price, so a None package priced 499
        // keeps 499.
        switch(modifier)
        {
            case PurchasePackage.PackageModifier.Sale:
                if (SaleManager.Instance.ActiveSale != null)
                {
                    originalPrice = PurchaseUtils.CalculateOriginalPrice(price, SaleManager.Instance.ActiveSale.PercentageDiscount);
                }
            break;

            case PurchasePackage.PackageModifier.SpecialOffer:
                if (SpecialOfferManager.Instance.LastActiveOffer != null)
                {
                    originalPrice = PurchaseUtils.CalculateOriginalPrice(price, SpecialOfferManager.Instance.LastActiveOffer.PercentageDiscount);
                }
            break;
        }

        var package = new PurchasePackage(name, platformId, price, originalPrice, list, modifier);

        return package;
    }

    #region Build module variants

    private static IPackageModule Build(ScalingCurrencyDataObject module, PurchasePackageDataObject packageData)
    {
        // The base value leaves out the VIP bonus while the amount may include it, so the module
        // keeps both the granted quantity and the unboosted one.
        var baseValue = PurchaseUtils.CalculateCurrencyQuantity(module.Currency, packageData.Price, module.BaseScaleFactor, false);
        var amount = PurchaseUtils.CalculateCurrencyQuantity(module.Currency, packageData.Price, module.BaseScaleFactor, module.IncludeVIP);

        return new CurrencyModule(module.Currency, amount, baseValue);
    }

    private static IPackageModule Build(SaleCurrencyDataObject module, PurchasePackageDataObject packageData)
    {
        var baseValue = PurchaseUtils.CalculateCurrencyQuantity(module.Currency, packageData.Price, module.BaseScaleFactor, false);
        // An active sale that adds to VIP turns the bonus on even when the config left it off; &&
        // binds tighter than ||.
        var includeVip = module.IncludeVIP || SaleManager.Instance.ActiveSale != null && SaleManager.Instance.ActiveSale.AddsToVIP;
        var amount = PurchaseUtils.CalculateCurrencyQuantity(module.Currency, packageData.Price, module.BaseScaleFactor, includeVip);

        // Multiple the amount by the sale modifier
        if(SaleManager.Instance.ActiveSale != null)
        {
            // For example, an amount of 1000 with a 0.25 sale discount becomes 1250; the base
            // value is not multiplied.
            amount *= (1 + SaleManager.Instance.ActiveSale.PercentageDiscount);
        }

        return new CurrencyModule(module.Currency, amount, baseValue);
    }

    private static IPackageModule Build(SpecialOfferCurrencyDataObject module, PurchasePackageDataObject packageData)
    {
        var baseValue = PurchaseUtils.CalculateCurrencyQuantity(module.Currency, packageData.Price, module.BaseScaleFactor, false);
        var amount = PurchaseUtils.CalculateCurrencyQuantity(module.Currency, packageData.Price, module.BaseScaleFactor, module.IncludeVIP);

        return SpecialOfferScaling(module.Currency, amount, baseValue);
    }

    static private IPackageModule SpecialOfferScaling(string currency, float amount, float baseValue)
    {
        // Without an offer the amount passes through unchanged; the base value is never scaled
        // here.
        if(SpecialOfferManager.Instance.LastActiveOffer != null)
        {
            amount *= (1 + SpecialOfferManager.Instance.LastActiveOffer.PercentageDiscount);
        }
        return new CurrencyModule(currency, amount, baseValue);
    }

    private static IPackageModule Build(FixedCurrencyDataObject module)
    {
        float multiplier = 1;

        // Note the special handling here. We want to take care of scaling ourselves on this module type.
        if(module.IncludeVIP)
        {
            var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
            // Uses the user's current VIP tier and multiplies by one plus its credit bonus, so an
            // Amount of 200 with a 0.1 bonus grants 220 while the base stays 200.
            var tier = vipConfig.Tiers[UserManager.Instance.User.CalculateVIPTier(vipConfig.Tiers)];
            multiplier = (1 + tier.CreditBonusPercent);
        }

        var amount = module.Amount * multiplier;

        return new CurrencyModule(module.Currency, amount, module.Amount);
    }

    private static IPackageModule Build(ResourceDataObject module)
    {
        return new ResourceModule(module.Resources);
    }

    private static IPackageModule Build(PiggyBankDataObject module)
    {
        return new PiggyBankModule();
    }

    private static IPackageModule Build(VIPPointDataObject module)
    {
        // Truncates the float amount toward zero, so 12.9 becomes 12.
        return new VIPModule((int)module.Amount);
    }

    #endregion
}
