/*
 * Passes only when both PurchasePackage checks agree: enough time and enough purchases since the
 * named package was last bought.
 */
using UnityEngine;

public class PurchaseCooldownCondition : Condition
{
    public const string ConfigKey = "PurchaseCooldown";

    public PurchaseCooldownCondition(float daysDelay, float hoursDelay, int purchasesToDelay, string packageName)
    {
        // Negative parts clamp to zero. For example, 1 day and 6 hours gives 30 hours, while -2
        // days and 3 hours gives 3.
        Hours = Mathf.Max(0f, daysDelay) * 24f + Mathf.Max(0f, hoursDelay);
        PurchasesToDelay = purchasesToDelay;
        PackageName = packageName;
    }

    public float Hours { get; private set; }

    public int PurchasesToDelay { get; private set; }

    public string PackageName { get; private set; }

    public override bool IsValid()
    {
        return (PurchasePackage.TimeSincePurchase(PackageName, Hours) && PurchasePackage.PurchasesSincePurchase(PackageName, PurchasesToDelay));
    }
}
