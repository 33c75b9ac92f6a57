using System;
using System.Collections.Generic;
using Engine;

public class SaleManager
{
	public SaleManager()
	{
		Sales = new List<Sale>();
	}

	#region Singleton Implementation

    protected static SaleManager instance = null;
    public static SaleManager Instance
    {
        get { return instance ?? (instance = new SaleManager()); }
    }

    #endregion

    #region Public Methods

    public List<Sale> Sales { get; private set; }

    public void ResetSales()
    {
        Sales = new List<Sale>();
    }
    public void AddSale(Sale sale)
    {
        Sales.Add(sale);
        if (Sales.Count > 1)
        {
            Sales.Sort((s1, s2) => s1.Priority - s2.Priority);
        }
    }
    public Sale ActiveSale
    {
        get
        {
            foreach(var sale in Sales)
            {
                if (IsEligible(sale))
                {
                    return sale;
                }
            }

            return null;
        }
    }

    public string FormatRemainingTime(Sale sale)
    {
        if (!IsEligible(sale))
        {
            return "N/A";
        }
        
        var remainingTime = CalculateTimeRemaining(sale);
        
        if (remainingTime.TotalSeconds <= 0)
        {
            return string.Empty;
        }
        
        return remainingTime.TotalHours > 1 
				? string.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(remainingTime.TotalHours), remainingTime.Minutes, remainingTime.Seconds)
        		: string.Format("{0:00}:{1:00}", (int)Math.Floor(remainingTime.TotalMinutes), remainingTime.Seconds);
    }

    public TimeSpan CalculateTimeRemaining(Sale sale)	
    {
        if (!IsEligible(sale))
        {
        	return TimeSpan.Zero;
        }
   		
        var timeSaleStarted = UserManager.Instance.User.SaleTimestamps[sale.Key];
        var timeSaleIsOver = timeSaleStarted + sale.Duration;
        var remainingTime = timeSaleIsOver - DateTime.UtcNow;
        return remainingTime;
    }

    #endregion

    #region Private Methods
    public bool HasSeen(Sale sale)
    {
    	return UserManager.Instance.User.SaleTimestamps.ContainsKey(sale.Key);
    }
    
    public bool IsEligible(Sale sale)
    {
        if (!Condition.AreConditionsValid(sale.Conditions))
        {
            return false;
        }

        int vipTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
        var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
        if (vipTier >= vipConfig.Tiers.Length)
        {
            // if we don't find the appropriate tier, then go to the lowest tier since we're likely a member of an older VIP program
            vipTier = 0;
        }
        
        VIPTier currentTier = vipConfig.Tiers[vipTier];
        if (sale.PercentageDiscount < currentTier.CreditBonusPercent && !sale.AddsToVIP)
                
        {
            // don't apply sales that are lower than the user's current VIP tier unless it increases their VIP tier
            return false;
        }
        
        // if they have never seen it then set the flag and we're good

		if (!UserManager.Instance.User.SaleTimestamps.ContainsKey(sale.Key))
		{
			UserManager.Instance.User.SaleTimestamps[sale.Key] = DateTime.UtcNow;
			UserManager.Instance.Save(true);
			return true;
		}	

		var timeSaleStarted = UserManager.Instance.User.SaleTimestamps[sale.Key];
		var now = DateTime.UtcNow;
		var timeSinceStarted = now - timeSaleStarted;
		
		var cooldown = sale.Cooldown;
		var duration = sale.Duration;
		
		if (duration.TotalSeconds == 0 || timeSinceStarted <= duration)
		{
			// they have seen it and it's still active
			return true;
		}
		
		if (cooldown.TotalSeconds > 0 && timeSinceStarted <= (duration + cooldown))
		{
			// they have seen it, it's passed the duration but is still within the cool down buffer so it is still active (but hidden)
			return false;
		}
		
		// they have seen it, the duration is over, and they have reached the end of the cool down period
		// so it's be refreshed and thus eligible to display again
		// also be sure to update the timestamp since it's been refreshed or we'll think they've seen it
		UserManager.Instance.User.SaleTimestamps[sale.Key] = DateTime.UtcNow;
		UserManager.Instance.Save(true);
		return true;
    }
    #endregion
}
