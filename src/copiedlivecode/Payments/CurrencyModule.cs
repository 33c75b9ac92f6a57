/*
 * Package module granting a fixed amount of one currency. Amounts are rounded by PurchaseUtils at
 * construction, so every query, grant and stat uses the rounded values.
 */
using System.Collections.Generic;

public class CurrencyModule : IPackageModule
{
    /// <summary>
    /// GetGrantValue answers this prefix plus the currency name with the base value, so a "Gems"
    /// module also answers "Base_Gems".
    /// </summary>
    public const string BaseCurrencyPrefix = "Base_";

    protected float m_quantity;
    protected float m_base;
    protected string m_currencyName;

    public CurrencyModule(string currencyName, float quantity, float baseValue)
    {
        m_currencyName = currencyName;
        m_quantity = PurchaseUtils.RoundCurrencyGrant(currencyName, quantity);
        m_base = PurchaseUtils.RoundCurrencyGrant(currencyName, baseValue);
    }

    #region IPackageModule members
    /// <summary>
    /// Any other resource name yields 0, which lets a module list sum over all its modules.
    /// </summary>
    public double GetGrantValue(string resourceName)
    {
        if (resourceName == m_currencyName)
        {
            return m_quantity;
        }

        if (resourceName == BaseCurrencyPrefix + m_currencyName)
        {
            return m_base;
        }

        return 0;
    }

    public void Grant()
    {
        Engine.Resource grant = new Engine.Resource() { Name = m_currencyName, Count = m_quantity };
        UserManager.Instance.User.UpdateResource(grant);
    }

    /// <summary>
    /// Credits go to the heartbeat inflow stat and other currencies to the user's generic inflow;
    /// the returned key is the lowercased currency name.
    /// </summary>
    public Dictionary<string, object> SendStats()
    {
        if (m_currencyName == "Credits")
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "purchase", m_quantity);
        }
        else
        {
            UserManager.Instance.User.Stats.TrackGenericInflow("purchase", m_currencyName, m_quantity);
        }

        return new Dictionary<string, object>() { { m_currencyName.ToLower(), m_quantity } };
    }

    public List<Engine.Resource> CalculateResourceGrants()
    {
        return new List<Engine.Resource>() { new Engine.Resource() { Name = m_currencyName, Count = m_quantity } };
    }
    #endregion
}
