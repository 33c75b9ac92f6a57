using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The moment a special offer or a notification applies to. Config: the ConfigKey of a subclass as a string,
/// or an object with "Type" (the ConfigKey) and the subclass's arguments.
/// </summary>
public abstract class Trigger
{
	public abstract bool IsValid(TriggerParams triggerParams);

	public static Trigger ParseTrigger(object config)
	{
		var properties = config as Dictionary<string, object>;
		string type = properties != null ? properties["Type"] as string : config as string;

		switch (type)
		{
			case SpecialDealTrigger.ConfigKey:
				return new SpecialDealTrigger();
			case BuyPageSuccessTrigger.ConfigKey:
				return new BuyPageSuccessTrigger();
			case BuyPageCancelTrigger.ConfigKey:
				return new BuyPageCancelTrigger();
			case VIPFirstTimeTrigger.ConfigKey:
				return new VIPFirstTimeTrigger();
			case VIPLevelUpTrigger.ConfigKey:
				return new VIPLevelUpTrigger(properties != null && properties.ContainsKey("MinTier") ? Convert.ToInt32(properties["MinTier"]) : 0);
			default:
				Debug.LogError("Unknown trigger type: " + type);
				return null;
		}
	}
}

/// <summary>The timed deal shown on the lobby's purchase button.</summary>
public class SpecialDealTrigger : Trigger
{
	public const string ConfigKey = "SpecialDeal";

	public override bool IsValid(TriggerParams triggerParams)
	{
		return true;
	}
}

/// <summary>After a successful credit purchase.</summary>
public class BuyPageSuccessTrigger : Trigger
{
	public const string ConfigKey = "BuyPageSuccess";

	public override bool IsValid(TriggerParams triggerParams)
	{
		return true;
	}
}

/// <summary>After a failed or cancelled purchase.</summary>
public class BuyPageCancelTrigger : Trigger
{
	public const string ConfigKey = "BuyPageCancel";

	public override bool IsValid(TriggerParams triggerParams)
	{
		return true;
	}
}

/// <summary>When the player reaches a VIP tier for the first time.</summary>
public class VIPFirstTimeTrigger : Trigger
{
	public const string ConfigKey = "VIPFirstTime";

	public override bool IsValid(TriggerParams triggerParams)
	{
		return true;
	}
}

/// <summary>When the player's VIP tier changes to MinTier or higher.</summary>
public class VIPLevelUpTrigger : Trigger
{
	public const string ConfigKey = "VIPLevelUp";

	public VIPLevelUpTrigger(int minTier)
	{
		MinTier = minTier;
	}

	public int MinTier { get; private set; }

	public override bool IsValid(TriggerParams triggerParams)
	{
		var levelUp = triggerParams as VIPLevelUpTriggerParams;
		return levelUp != null && levelUp.Tier >= MinTier;
	}
}
