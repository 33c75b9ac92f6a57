/*
 * Package module that grants the user's piggy-bank savings as Credits.
 */
using System.Collections.Generic;

public class PiggyBankModule : IPackageModule
{
    /// <summary>
    /// Snapshot taken at construction. Reported grants and stats use it, while Grant collects
    /// whatever the current piggy bank holds at that moment.
    /// </summary>
    protected float m_creditValue;

    public PiggyBankModule()
    {
        m_creditValue = (float)UserManager.Instance.User.MoneyInThePiggyBank;
    }

    #region IPackageModule members
    public double GetGrantValue(string resourceName)
    {
        return resourceName == "Credits" ? m_creditValue : 0;
    }

    public void Grant()
    {
        PiggyBank piggyBank = PiggyBankManager.Instance.GetCurrentPiggyBank();
        // When there is no current piggy bank, nothing is collected.
        if (piggyBank != null)
        {
            UserManager.Instance.User.CollectMoneyInThePiggyBank(piggyBank.Name);
        }
    }

    public Dictionary<string, object> SendStats()
    {
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "piggybank", m_creditValue);
        return new Dictionary<string, object>() { { "credits", m_creditValue } };
    }

    public List<Engine.Resource> CalculateResourceGrants()
    {
        return new List<Engine.Resource>() { new Engine.Resource() { Name = "Credits", Count = m_creditValue } };
    }
    #endregion
}
