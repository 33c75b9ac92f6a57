/*
 * Parses one package entry from a config dictionary into a name, a prefixed platform id, a price,
 * a modifier and a list of module data objects, which PurchasePackageFactory later turns into live
 * modules. The Type key picks the route. The legacy types credit, sale, specialoffer and resource
 * set a modifier, then get one Credits currency module chosen by that modifier, an optional piggy
 * bank module, and an optional resource module built from ResourceGrant. The type module instead
 * hands off to ParseModularConfig, which builds modules one by one from the Modules list and can
 * set the modifier itself.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class PurchasePackageDataObject
{
    public PurchasePackageDataObject(IDictionary<string, object> config)
    {
        Name = config["Name"] as string;
        var platformId = config["PlatformId"] as string;
        // Adds the app prefix and an underscore unless the id already starts with the prefix, so
        // gold becomes APP_PREFIX + "_gold", while an already prefixed id is kept as is.
        if (!platformId.StartsWith(PlatformConstants.APP_PREFIX))
        {
            PlatformId = PlatformConstants.APP_PREFIX + "_" + platformId;
        }
        else
        {
            PlatformId = platformId;
        }
        
        // Convert.ToInt32 accepts any boxed numeric type or a numeric string, so the config may
        // hold the price as long, double or text; fractional values are rounded.
        Price = Convert.ToInt32(config["Price"]);
        Modules = new List<IModuleDataObject>();

        // Most things should be built via Module
        var type = config["Type"] as string;
        if (type != null)
        {
            // ToLower makes the match case-insensitive; credit and resource both leave the
            // modifier at None.
            switch (type.ToLower())
            {
                case "credit":
                    Modifier = PurchasePackage.PackageModifier.None;
                    break;
                case "sale":
                    Modifier = PurchasePackage.PackageModifier.Sale;
                    break;
                case "specialoffer":
                    Modifier = PurchasePackage.PackageModifier.SpecialOffer;
                    break;
                case "resource":
                    Modifier = PurchasePackage.PackageModifier.None;
                    break;
                case "module":
                    ParseModularConfig(config);
                    // Returns early, so the modular path skips the legacy currency, piggy bank and
                    // ResourceGrant handling below.
                    return;
                default:
                    // An unknown type falls through with the modifier still at its default None,
                    // so the package gets a Credits scaling module below.
                    Debug.LogError("Unrecognized purchase package type: " + type);
                    break;
            }
        }
        else
        {
            // A missing type also continues with the modifier at None.
            Debug.LogError("Package " + Name + " does not contain a type specifier!");
        }

        // Deal with the currency side of things
        ICurrencyDataObject currency;
        switch(Modifier)
        {
            case PurchasePackage.PackageModifier.None:
                // Only the plain scaling currency turns the VIP bonus on here; the sale and
                // special offer variants leave it off.
                currency = new ScalingCurrencyDataObject { Currency = "Credits", IncludeVIP = true };
                break;
            case PurchasePackage.PackageModifier.Sale:
                currency = new SaleCurrencyDataObject { Currency = "Credits", IncludeVIP = false };
                break;
            case PurchasePackage.PackageModifier.SpecialOffer:
                currency = new SpecialOfferCurrencyDataObject { Currency = "Credits", IncludeVIP = false };
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // A missing BaseScaleFactor defaults to 0.
        currency.BaseScaleFactor = config.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(config["BaseScaleFactor"]) : 0;
        Modules.Add(currency);

        if (config.ContainsKey("IncludePiggyBank") && Convert.ToBoolean(config["IncludePiggyBank"]))
        {
            Modules.Add(new PiggyBankDataObject());
        }

        // Handles the old resource-only packages
        if (config.ContainsKey("ResourceGrant"))
        {
            var resourceList = new List<Resource>();

            var resources = config["ResourceGrant"] as List<object>;
            foreach (var resource in resources)
            {
                var resourceGrant = resource as Dictionary<string, object>;
                // Entries that are not dictionaries are skipped; each kept entry needs Name and
                // Count keys, and Count is converted to a long.
                if (resourceGrant == null)
                    continue;

                var grant = new Resource
                {
                    Name = resourceGrant["Name"] as string,
                    Count = Convert.ToInt64(resourceGrant["Count"])
                };
                resourceList.Add(grant);
            }

            // A resource module is added only when at least one entry was parsed, so an empty
            // ResourceGrant adds nothing.
            if (resourceList.Count > 0)
                Modules.Add(new ResourceDataObject { Resources = resourceList });
        }
    }

    public PurchasePackage.PackageModifier Modifier { get; private set; }

    public string Name { get; private set; }
    public string PlatformId { get; private set; }
    public int Price { get; private set; }

    public List<IModuleDataObject> Modules { get; private set; }

    /// <summary>
    /// Builds modules in list order. A missing or non-list Modules value leaves Modules empty. The
    /// modifier stays None unless a Sale or SpecialOffer entry sets it, and a later entry overrides
    /// an earlier one.
    /// </summary>
    private void ParseModularConfig(IDictionary<string, object> config)
    {
        var modules = config.ContainsKey("Modules") ? config["Modules"] as List<object> : null;
        if (modules == null)
            return;

        foreach (var moduleObj in modules)
        {
            var module = moduleObj as Dictionary<string, object>;
            // Entries that are not dictionaries or have no Type are skipped, and unknown types hit
            // the empty default case; type names here are case-sensitive, unlike the legacy path.
            if (module == null || !module.ContainsKey("Type"))
                continue;

            var type = module["Type"] as string;

            switch (type)
            {
                case "Currency":
                    var currency = module["Currency"] as string;
                    var baseScale = module.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(module["BaseScaleFactor"]) : 0;
                    // For Currency, IncludeVIP defaults to true when absent, whereas Sale,
                    // SpecialOffer and FixedCurrency default it to false.
                    var addVIP = !module.ContainsKey("IncludeVIP") || Convert.ToBoolean(module["IncludeVIP"]);

                    Modules.Add(new ScalingCurrencyDataObject
                    {
                        Currency = currency,
                        BaseScaleFactor = baseScale,
                        IncludeVIP = addVIP
                    });

                    break;
                case "Sale":
                    Modifier = PurchasePackage.PackageModifier.Sale;

                    currency = module["Currency"] as string;
                    baseScale = module.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(module["BaseScaleFactor"]) : 0;
                    addVIP = module.ContainsKey("IncludeVIP") && Convert.ToBoolean(module["IncludeVIP"]);
                    // DiscountOverride defaults to 0 when absent.
                    var discount = module.ContainsKey("DiscountOverride") ? Convert.ToSingle(module["DiscountOverride"]) : 0;
                    
                    Modules.Add(new SaleCurrencyDataObject
                    {
                        Currency = currency,
                        BaseScaleFactor = baseScale,
                        IncludeVIP = addVIP,
                        DiscountOverride = discount
                    });

                    break;
                case "SpecialOffer":
                    Modifier = PurchasePackage.PackageModifier.SpecialOffer;

                    currency = module["Currency"] as string;
                    baseScale = module.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(module["BaseScaleFactor"]) : 0;
                    addVIP = module.ContainsKey("IncludeVIP") && Convert.ToBoolean(module["IncludeVIP"]);
                    discount = module.ContainsKey("DiscountOverride") ? Convert.ToSingle(module["DiscountOverride"]) : 0;

                    Modules.Add(new SpecialOfferCurrencyDataObject
                    {
                        Currency = currency,
                        BaseScaleFactor = baseScale,
                        IncludeVIP = addVIP,
                        DiscountOverride = discount
                    });

                    break;
                case "FixedCurrency":
                    currency = module["Currency"] as string;
                    // Amount is read as a float and defaults to 0.
                    var amount = module.ContainsKey("Amount") ? Convert.ToSingle(module["Amount"]) : 0;
                    addVIP = module.ContainsKey("IncludeVIP") && Convert.ToBoolean(module["IncludeVIP"]);

                    Modules.Add(new FixedCurrencyDataObject
                    {
                        Currency = currency,
                        Amount = amount,
                        IncludeVIP = addVIP
                    });

                    break;
                case "Resource":
                    var resourceList = new List<Resource>();
                    var resources = module["Resources"] as List<object>;

                    foreach (var res in resources)
                    {
                        var resource = res as Dictionary<string, object>;
                        if (resource == null)
                            continue;

                        var grant = new Resource
                        {
                            Name = resource["Name"] as string,
                            Count = Convert.ToInt64(resource["Count"])
                        };
                        resourceList.Add(grant);
                    }

                    if (resourceList.Count > 0)
                        Modules.Add(new ResourceDataObject { Resources = resourceList });

                    break;
                case "PiggyBank":
                    Modules.Add(new PiggyBankDataObject());
                    break;
                case "VIPPoints":
                    amount = module.ContainsKey("Amount") ? Convert.ToSingle(module["Amount"]) : 0;
                    // The amount is stored as a float; the factory truncates it to an int when it
                    // builds the VIP module.
                    Modules.Add(new VIPPointDataObject { Amount = amount });
                    break;
                default:
                    break;
            }
        }
    }
}
