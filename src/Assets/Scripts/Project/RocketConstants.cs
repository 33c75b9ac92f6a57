/*
 * Holds plain settings for ad networks, metric services, payments, social features and gameplay
 * tuning. Most classes take their values in the constructor and expose private setters, while a
 * few use public fields or settable properties for later assignment. The empty bases AdConfig,
 * MetricConfig and PaymentConfig let ad, metric and store settings be grouped by type. VIPConfig
 * is the one class with logic: its Tiers getter chooses a tier table from the user's
 * VIPDailyBonusValues experiment value.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

public class AdMobConfig : AdConfig
{
    /// <summary>
    /// placementVariant is optional and stays null when omitted.
    /// </summary>
    public AdMobConfig(string placement, string rewardPlacementId, string placementVariant = null)
    {
        this.PlacementId = placement;
        this.RewardPlacementId = rewardPlacementId;
        this.PlacementIdVariant = placementVariant;
    }

    public string PlacementId { get; private set; }
    public string PlacementIdVariant { get; private set; }
    public string RewardPlacementId { get; private set; }
}

public class AdjustConfig : MetricConfig
{
    /// <summary>
    /// The constructor takes sessionStartToken second and purchaseToken third, which differs from
    /// the property order, so positional arguments must follow the parameter list.
    /// </summary>
    public AdjustConfig(string token, string sessionStartToken, string purchaseToken, string firstPurchaseToken)
    {
        this.Token = token;
        this.PurchaseToken = purchaseToken;
        this.SessionStartToken = sessionStartToken;
        this.FirstPurchaseToken = firstPurchaseToken;
    }

    public string Token { get; private set; }
    public string PurchaseToken { get; private set; }
    public string FirstPurchaseToken { get; private set; }
    public string SessionStartToken { get; private set; }
}

public class AmazonAdsConfig : AdConfig
{
    public AmazonAdsConfig(string key)
    {
        this.Key = key;
    }

    public string Key { get; private set; }
}

public class AmplitudeConfig
{
    public AmplitudeConfig(string key, string sandboxKey)
    {
        this.Key = key;
        this.SandboxKey = sandboxKey;
    }

    public string Key { get; private set; }
    public string SandboxKey { get; private set; }
}

public class ApplovinConfig : AdConfig
{
    public ApplovinConfig() { }
}

/// <summary>
/// An empty base class whose only use here is to let ad-network settings share a common type.
/// </summary>
public class AdConfig
{
    public AdConfig() { }
}

public class MetricConfig
{
    public MetricConfig() { }
}

public class PaymentConfig
{
    public PaymentConfig() { }
}

public class BugsnagConfig : MetricConfig
{
    /// <summary>
    /// Only the key and notify level can be chosen. SSL and auto-notify are always on, the
    /// environment is always "production" and the platform is always "android".
    /// </summary>
    public BugsnagConfig(string key, Bugsnag.LogSeverity notifyLevel = Bugsnag.LogSeverity.Error)
    {
        this.Key = key;
        this.UseSSL = true;
        this.AutoNotify = true;
        this.NotifyLevel = notifyLevel;
        this.Environment = "production";
        this.Platform = "android";
    }

    public string Key { get; private set; }
    public string Environment { get; private set; }
    public string Platform { get; private set; }

    public bool UseSSL { get; private set; }
    public bool AutoNotify { get; private set; }

    public Bugsnag.LogSeverity NotifyLevel { get; private set; }
}

public class ChartboostConfig : AdConfig
{
    public ChartboostConfig(string id, string signature)
    {
        this.Id = id;
        this.Signature = signature;
    }

    public string Id { get; private set; }
    public string Signature { get; private set; }
}

public class DailyBonusConfig
{
    /// <summary>
    /// Without an assignment this field stays 0.
    /// </summary>
    public int StreakMultiplier;

    public DailyBonusConfig() { }
}

public class FacebookConfig
{
    public FacebookConfig() { }
    public double CreditGrantOnSignup { get; set; }
}

public class FacebookGiftConfig
{
    public FacebookGiftConfig() { }
    public List<OpenGraphGift> Gifts { get; set; }
}

public class OpenGraphGift
{
    public OpenGraphGift() { }
    public string ObjectId { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public string Data { get; set; }
}

public class GooglePaymentConfig : PaymentConfig
{
    public GooglePaymentConfig(string storeKey)
    {
        this.StoreKey = storeKey;
    }

    public string StoreKey { get; private set; }
}

public class LifestreetConfig : AdConfig
{
    public LifestreetConfig(string siteId, string slotId, string adKey)
    {
        this.SiteId = siteId;
        this.SlotId = slotId;
        this.AdKey = adKey;
    }

    public string SiteId { get; private set; }
    public string SlotId { get; private set; }
    public string AdKey { get; private set; }
}

public class MissionAppConfig
{
    /// <summary>
    /// These defaults apply unless they are overwritten after construction, so stage 1 unlocks free
    /// play and every energy cost starts at zero.
    /// </summary>
    public int FreePlayUnlockStage = 1;
    public bool UseSplineCurve = false;
    public bool DisableCompletedPath = false;
    public bool DisableLeveling = false;
    public bool DisableEnergy = false;
    public double StartingEnergyCost = 0d;
    public double EnergyCostIncrement = 0d;
    public double EnergyExtendRatio = 0d;
    public string BreakChainsDescription = "Destroy the Shields!";

    public MissionAppConfig() { }
}

public class ParseConfig
{
    public ParseConfig(string applicationKey, string dotNetKey, string restKey)
    {
        ApplicationKey = applicationKey;
        DotNetKey = dotNetKey;
        RestKey = restKey;
    }

    public string ApplicationKey { get; set; }
    public string DotNetKey { get; set; }
    public string RestKey { get; set; }
}

public class RateAppConfig
{
    /// <summary>
    /// Url is fixed at construction, while both credit incentives are settable and default to 0.
    /// </summary>
    public RateAppConfig(string url)
    {
        this.Url = url;
    }

    public string Url { get; private set; }

    public double CreditIncentive { get; set; }

    public double CreditReviewIncentive { get; set; }
}

public class ResourceConfig
{
    public string ResourceName;
    public string PurchasePageName;

    public ResourceConfig() { }
}

public class SingularConfig : MetricConfig
{
    public string Key;

    public SingularConfig(string key)
    {
        this.Key = key;
    }
}

public class StartingCreditConfig
{
    public StartingCreditConfig() { }
    /// <summary>
    /// Null until assigned, since the constructor does not create the list.
    /// </summary>
    public List<double> CreditAmount { get; set; }
}

public class UXConfig
{
    /// <summary>
    /// All fields default to false or 0 until assigned.
    /// </summary>
    public bool VariableWinSpeed;
    public bool FadeoutTransitionToLobby;

    public float SpinLossPause;
    public float SpinStandardWinPause;
    public float SpinBigWinPause;

    public float SpinAcceleration;

    public float ShiftDelay;
    public float ShiftSymbolSpeed;
    public float ShiftStepDelay;

    public float AnticipationSpeed;
    public float AnticipationTime;

    public float BigWinMaxDuration;

    public UXConfig() { }
}

public class VIPConfig
{
    /// <summary>
    /// The default table. It is returned when the experiment value is 0 or has no matching entry in
    /// NewTiers.
    /// </summary>
    private VIPTier[] tiers;
    /// <summary>
    /// The list is 0-based while experiment values start at 1, so the table for experiment value n
    /// sits at NewTiers[n - 1].
    /// </summary>
    public List<VIPTier[]> NewTiers = new List<VIPTier[]>();

    public VIPConfig() { }

    public VIPTier[] Tiers
    {
        // For experiment value 2, NewTiers[1] is returned when NewTiers holds at least two tables.
        // Otherwise an error is logged and the default tiers are returned. The experiment is
        // looked up again on each use, so every read reflects the current value.
        get
        {
            if (UserManager.Instance.GetExperiment("VIPDailyBonusValues") == 0)
            {
                return tiers;
            }
            else
            {
                int experiment = UserManager.Instance.GetExperiment("VIPDailyBonusValues") - 1;
                if (NewTiers.Count > experiment)
                {
                    return NewTiers[experiment];
                }
                else
                {
                    Debug.LogError($"There is no VIP Tier Config for experiment VIPDailyBonusValues = {UserManager.Instance.GetExperiment("VIPDailyBonusValues")}");
                    return tiers;
                }
            }
        }
        // Sets only the default table. NewTiers is filled separately.
        set
        {
            tiers = value;
        }
    }

    public int PointsEarnedPerDollar { get; set; }
    public float GrandFatherCreditsPerDollar { get; set; }
    public int Economy { get; set; }
}

public class VIPTier
{
    public VIPTier() { }

    public string Name { get; set; }
    public float CreditBonusPercent { get; set; }
    public float DailyBonusPercent { get; set; }
    public int PointRequirement { get; set; }
    public Color TierColor { get; set; }
}
