using Engine;
using UnityEngine;

public static class VIPUserEx
{
    private const string VIPPointKey = "VIPPoints";
    private const string VIPLastSeenKey = "VIPLastSeenTier";

    public static string VIPLevelNone = "None";

    public static double GetVIPPoints(this Engine.User user)
    {
        if (user == null || user.Resources == null)
        {
            return 0;
        }

        if (!user.Resources.ContainsKey(VIPPointKey))
        {
            return 0;
        }

        return user.GetResource(VIPPointKey).Count;
    }

    public static void AddVIPPoints(this Engine.User user, double amount, string source)
    {
        user.UpdateResource(new Engine.Resource() { Name = VIPPointKey, Count = amount }); //manual update resource, because we don't want it to be counted in lifetime

        user.Stats.TrackVIPPointInflow(source, amount);
    }

    public static int CalculateVIPTier(this Engine.User user, VIPTier[] tiers)
    {
        double points = user.GetVIPPoints();
        for (int i = 1; i < tiers.Length; i++)
        {
            if (points < tiers[i].PointRequirement)
            {
                return i - 1;
            }
        }
        return tiers.Length - 1;
    }

    public static int CalculateVIPTier(this Engine.User user)
    {
        VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
        return config == null ? 0 : CalculateVIPTier(user, config.Tiers);
    }

    /// <summary>
    /// Was the user's VIP tier actually last achieved on this device or was it provided by IAP restore?
    /// </summary>
    public static int LastSeenVIPTier(this Engine.User user)
    {        
        if(!user.Resources.ContainsKey(VIPLastSeenKey))
        {
            return -1;
        }
        return (int)user.GetResource(VIPLastSeenKey).Count;
    }

    /// <summary>
    /// Sets the VIP tier to be the value we last saw.
    /// </summary>
    public static void SetLastSeenVIPTier(this Engine.User user, int tier)
    {
        user.SetResource(VIPLastSeenKey, (double)tier);
    }
}
