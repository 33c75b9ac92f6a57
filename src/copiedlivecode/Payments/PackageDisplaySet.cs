using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

/// <summary>
/// Group of packages that may be valid for the user. Most of these packages are actually the same package just at
/// the different "priorities" which could be applicable at a certain time or place.
/// 
/// The final "set" is the one which should end up being displayed to the user.
/// </summary>
public class PackageDisplaySet
{
    public PackageDisplaySet()
    {
        PotentialPackages = new List<DisplayPackage>();
    }

    public PackageDisplaySet(IEnumerable<DisplayPackage> potentialPackages)
    {
        PotentialPackages = new List<DisplayPackage>(potentialPackages);
    }

    public List<DisplayPackage> PotentialPackages { get; private set; }

    public void AddPackage(DisplayPackage package)
    {
        PotentialPackages.Add(package);
    }

    public List<DisplayPackage> GetValidPackages(int expected, string lastPurchasedPackage = "")
    {
        Dictionary<string, DisplayPackage> packagePriorities = new Dictionary<string, DisplayPackage>();
        foreach (DisplayPackage dp in PotentialPackages)
        {
            // Check if conditions are valid, ignore if not
            if (!dp.IsValid())
            {
                continue;
            }

            // Determine out of same-name packages, which is highest priority and valid
            if (!packagePriorities.ContainsKey(dp.PackageName) ||       // No other packages, add it!
                packagePriorities[dp.PackageName].Priority < dp.Priority && dp.IsValid())           // Conditions are satisfied AND higher priority than existing entry
            {
                packagePriorities[dp.PackageName] = dp;
            }
        }

        // Error checking
        if (expected != -1 && packagePriorities.Count < expected)
        {
            Debug.LogError("Cannot find enough valid purchase packages for user!");
        }

        // Determine most expensive items in list.
        List<DisplayPackage> packageList = packagePriorities.Values.ToList();
        packageList.Sort((p1, p2) => p1.Priority - p2.Priority);
        packageList.Sort((p1, p2) => PlatformConstants.PurchaseManager.GetPackageByName(p1.PackageName).Price - PlatformConstants.PurchaseManager.GetPackageByName(p2.PackageName).Price);

        if (expected > 0)
        {
            if (UserManager.Instance.GetExperiment("DeluxeDynamicBuyPage") == 1 && lastPurchasedPackage != string.Empty)
            {
                int packageIndex = packageList.IndexOf(packageList.Find(a => a.PackageName == lastPurchasedPackage));
                if (packageIndex >= 0)
                {
                    if (packageList.Count - packageIndex < expected)
                    {
                        return packageList.GetRange(Math.Max(0, packageList.Count - expected), Math.Min(expected, packageList.Count)).ToList();
                    }
                    else
                    {
                        if (packageIndex > 0)
                        {
                            packageIndex -= 1;
                        }

                        return packageList.GetRange(packageIndex, expected).ToList();
                    }
                }
            }

            return packageList.Take(expected).ToList();
        }
        else
        {
            return packageList;
        }
    }
}

/// <summary>
/// A package with a given priority and list of conditions which show when a set of packages should be shown.
/// </summary>
public class DisplayPackage
{
    public DisplayPackage(string name, int priority, IEnumerable<Condition> conditions)
    {
        PackageName = name;
        Priority = priority;
        Conditions = new List<Condition>(conditions);
    }

    public string PackageName { get; private set; }
    public int Priority { get; private set; }
    public List<Condition> Conditions { get; private set; }

    public bool IsValid()
    {
        return Condition.AreConditionsValid(Conditions);
    }
}
