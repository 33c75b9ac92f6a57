using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PurchaseManager
{
    /// <summary>
    /// Init static things
    /// </summary>
    static readonly string LAST_PURCHASED_PACKAGE_KEY = "LastPurchasedPackage";

    /// <summary>
    /// Class that handles initializing, purchasing, and restoring our purchase packages.
    /// Assets.Payments is the third party plugin that connects to AndroidStore or iOSStore.
    /// </summary>

    /// <summary>
    /// A dictionary of all PurchasePage's, imported from an external config.
    /// PurchasePage's are used to determine which PurchasePackages to display
    /// to the player depending on the page's expected count.
    /// </summary>
    Dictionary<string, PackageDisplaySet> m_pageConfigs;

    PurchasePackage m_lastPurchasedPackage;

    private Assets.Payments.PaymentPlatform PaymentPlatform { get; set; }

    public PurchaseManager()
    {
        // Setup quick maps
        m_pageConfigs = new Dictionary<string, PackageDisplaySet>();

        PaymentPlatform = new Assets.Payments.GooglePaymentPlatform();
    }

    public PurchasePackage LastPurchasedPackage
    {
        get
        {
            if (m_lastPurchasedPackage == null && UserManager.Instance.User.HasString(LAST_PURCHASED_PACKAGE_KEY))
            {
                m_lastPurchasedPackage = PurchasePackageFactory.BuildPackage(UserManager.Instance.User.GetString(LAST_PURCHASED_PACKAGE_KEY), true);
            }

            return m_lastPurchasedPackage;
        }
        set
        {
            m_lastPurchasedPackage = value;
            UserManager.Instance.User.SetString(LAST_PURCHASED_PACKAGE_KEY, value.Name);
        }
    }

    public PurchasePackage LastCancelledPackage { get; set; }

    public void DoGameStartActions()
    {
        PaymentPlatform.DoGameStartActions();
    }

    public PurchasePackage GetPackageByPlatformId(string platformId)
    {
        var data = PurchaseUtils.PackageDataObjects.Values.FirstOrDefault(p => p.PlatformId == platformId);
        return data == null ? null : GetPackageByName(data.Name);
    }

    public PurchasePackage GetPackageByName(string packageName)
    {
        return PurchasePackageFactory.BuildPackage(packageName);
    }

    /// <summary>
    /// Gets a list of PurchasePackages that should be displayed on the given PurchasePage
    /// </summary>
    public List<PurchasePackage> GetPackagesForPage(string pageName)
    {
        return GetPackagesForPage(pageName, -1);
    }

    public List<PurchasePackage> GetPackagesForPage(string pageName, int expected)
    {
        if (!m_pageConfigs.ContainsKey(pageName))
        {
            Debug.LogError("Could not find page in page config!");
            return new List<PurchasePackage>();
        }

        var displayPackages = m_pageConfigs[pageName].GetValidPackages(expected, LastPurchasedPackage != null ? LastPurchasedPackage.Name : string.Empty);
        return displayPackages.Select(p => PurchasePackageFactory.BuildPackage(p.PackageName)).ToList();
    }

    public void InitPackages()
    {
        PaymentPlatform.InitPackages(PurchaseUtils.PackageDataObjects.Values
                                                  .GroupBy(p => p.PlatformId)
                                                  .Select(grp => grp.First().PlatformId)
                                                  .ToArray());
    }

    public void RetryInitPackages()
    {
        PaymentPlatform.InitPackages(PurchaseUtils.PackageDataObjects.Values
                                                  .GroupBy(p => p.PlatformId)
                                                  .Select(grp => grp.First().PlatformId)
                                                  .ToArray());
    }
    /// <summary>
    /// Call to actually trigger a purchase with our third party plugin.
    /// The purchase will have a hook for our resource updating once it completes.
    /// </summary>
    public PurchaseAttempt Purchase(PurchasePackage package, string source, string detail = "")
    {
        var platform = StatsManager.Instance;
        var eventName = "buyPageClickPackage";

        var clickStats = new Dictionary<string, object>
        {
            { "source", source },
            { "detail", detail },
            { "packageID", package.PlatformId },
            { "credits", (int)package.GetGrantValue("Credits") },
            { "price", package.Price.ToString() },
            { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() }
        };
        platform.LogEvent(eventName, clickStats, false, 0L, true, 0d);

        var attempt = new PurchaseAttempt()
        {
            Package = package,
            Source = source,
            Detail = detail
        };

        if (!PaymentPlatform.DidInit)
        {
            Debug.Log("Packages not initialized! Reinitializing.");
            RetryInitPackages();
        }

        PaymentPlatform.Purchase(attempt);

        return attempt;
    }

    /// <summary>
    /// Clears the page config dictionary,
    /// required for when we're changing districts.
    /// </summary>
    public void ResetPageDisplaySet()
    {
        m_pageConfigs = new Dictionary<string, PackageDisplaySet>();
    }

    /// <summary>
    /// Sets a new page display set config for the given page.
    /// </summary>
    public void AddPageDisplaySet(string pageName, PackageDisplaySet packageDisplaySet)
    {
        m_pageConfigs[pageName] = packageDisplaySet;
    }

    public void ToggleBadReceipt()
    {
        PaymentPlatform.forceBadReceiptDebugFlag = !PaymentPlatform.forceBadReceiptDebugFlag;
    }
}
