/*
 * Holds promotional offers and picks which one to show for a given trigger. SpecialOffer carries
 * an offer's settings and stores the time it was last seen in the current user's Dates map.
 * SpecialOfferManager is a lazily created singleton whose list is filled through AddOffer.
 * GetActiveOffer walks that list in insertion order and returns the first offer whose trigger has
 * the requested type and which passes IsEligible's trigger, condition, VIP discount and cooldown
 * checks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using AOT;
using Parse;
using Assets.SlotMachineLogic;
using Engine;

public class SpecialOffer
{
    public const string TIMESTAMP_VIEWED_KEY_PREFIX = "SpecialOffer_";
  
    public SpecialOffer(string key, 
						string imageURL, 
						float percentDiscount, 
						List<Condition> conditions, 
						Trigger trigger, 
						string packageName, 
						string prefabOverride,
						string oldPriceFormat,
						string newPriceFormat,
                        bool ignoreVipLogic,
						TimeSpan cooldown,
						int duration,
                        int offerVersion
	)
    {
        this.Key = key;
        this.ImageURL = imageURL;
        this.Conditions = conditions;
        this.PercentageDiscount = percentDiscount;
        this.Trigger = trigger;
        this.PackageName = packageName;
        // A null or empty override falls back to the default dialog prefab name.
        this.PrefabName = string.IsNullOrEmpty(prefabOverride) ? "SpecialOfferDialog" : prefabOverride;
		this.OldPriceFormat = oldPriceFormat;
		this.NewPriceFormat = newPriceFormat;
        this.IgnoreVipLogic = ignoreVipLogic;
		this.Cooldown = cooldown;
		this.Duration = duration;
        this.OfferVersion = offerVersion;
    }

    public string Key { 
		get; 
		private set; 
	}
    public string ImageURL { 
		get; 
		private set; 
	}
    public float PercentageDiscount { 
		get; 
		private set; 
	}
    public List<Condition> Conditions { 
		get; 
		private set; 
	}
    public Trigger Trigger { 
		get; 
		private set; 
	}
    public string PackageName { 
		get; 
		private set; 
	}
    public string PrefabName { 
		get; 
		private set; 
	}
	public string OldPriceFormat { 
		get; 
		private set; 
	}
	public string NewPriceFormat { 
		get; 
		private set; 
	}
    public bool IgnoreVipLogic
    {
        get;
        private set;
    }

    public int OfferVersion { get; set; }

    public int Duration { get; set; }

	public TimeSpan Cooldown { 
		get; 
		private set; 
	}

    /// <summary>
    /// Stored under the prefix plus Key, so offers sharing a Key share one timestamp. An offer
    /// never viewed reads as DateTime.MinValue, which makes the elapsed time in IsEligible pass any
    /// cooldown. Each set saves the user at once.
    /// </summary>
    public DateTime LastViewed
    {
        get
        {
            if(!UserManager.Instance.User.Dates.ContainsKey(TIMESTAMP_VIEWED_KEY_PREFIX + Key))
            {
                return DateTime.MinValue;
            }
            else 
            {
                return UserManager.Instance.User.Dates[TIMESTAMP_VIEWED_KEY_PREFIX + Key];
            }
        }

        set
        {
            UserManager.Instance.User.Dates[TIMESTAMP_VIEWED_KEY_PREFIX + Key] = value;
            UserManager.Instance.Save(true);
        }
    }
}

public class SpecialOfferManager
{
    protected static SpecialOfferManager instance = null;
    public static SpecialOfferManager Instance { get { return instance == null ? instance = new SpecialOfferManager() : instance; } }
    public List<SpecialOffer> Offers { get; private set; }

    public SpecialOfferManager()
    {
        this.Offers = new List<SpecialOffer>();
    }

    /// <summary>
    /// Replaces the list rather than clearing it, so a list read earlier from Offers keeps its old
    /// contents.
    /// </summary>
    public void ResetOffers()
    {
        this.Offers = new List<SpecialOffer>();
    }

    public void AddOffer(SpecialOffer offer)
    {
        this.Offers.Add(offer);
    }

    /// <summary>
    /// Only offers whose Trigger is a T are checked and the first eligible one wins, so the order
    /// of AddOffer calls sets priority. When nothing matches, null is returned and LastActiveOffer
    /// keeps its previous value.
    /// </summary>
    public SpecialOffer GetActiveOffer<T,U>(U triggerParams) where T : Trigger where U : TriggerParams
    {
        foreach(SpecialOffer offer in this.Offers)
        {
            if (!(offer.Trigger is T))
                continue;
            
            if (IsEligible(offer, triggerParams))
            {
                LastActiveOffer = offer;
                return offer;
            }
        }
        return null;
    }

    public SpecialOffer LastActiveOffer
    {
        get;
        private set;
    }

    public bool IsEligible(SpecialOffer offer, TriggerParams triggerParams)
    {
        if (!offer.Trigger.IsValid(triggerParams))
            return false;

        if (!Condition.AreConditionsValid(offer.Conditions))
            return false;

        // Unless skipped, the offer must give at least the credit bonus of the user's VIP tier. A
        // tier index past the configured tiers is compared against tier 0 instead.
        if (!offer.IgnoreVipLogic)
        {
            int vipLevel = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
            VIPConfig VIPConfig = PlatformConstants.GetConfig<VIPConfig>();
            if (vipLevel >= VIPConfig.Tiers.Length)
            {
                vipLevel = 0;
            }
            VIPTier currentTier = VIPConfig.Tiers[vipLevel];
            if (offer.PercentageDiscount < currentTier.CreditBonusPercent)
            {
                return false;
            }
        }

        // A cooldown of zero or less turns this check off. With a 24 hour cooldown, an offer last
        // viewed 10 hours ago gives 10h <= 24h and is rejected, and so is one viewed exactly 24
        // hours ago.
        TimeSpan time = DateTime.UtcNow - offer.LastViewed;
        if (offer.Cooldown.TotalSeconds > 0 && time <= offer.Cooldown)
            return false;

        return true;
    }
}
