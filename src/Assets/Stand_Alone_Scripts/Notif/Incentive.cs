using System;
using System.Collections.Generic;
using Engine;

/// <summary>
/// A reward the player gets on opening the game between TargetTime and ExpireTime (UTC), held in
/// User.PendingIncentives and paid once by IncentiveManager.CollectRewards.
/// </summary>
public abstract class Incentive
{
	public bool Collected;
	public List<Resource> Reward;
	public DateTime CreationTime;
	public DateTime TargetTime;
	public DateTime ExpireTime;

	/// <summary>Renews what the incentive asked of the device (its notification).</summary>
	public virtual void Refresh()
	{
	}

	/// <summary>Withdraws what the incentive asked of the device (its notification).</summary>
	public virtual void Clear()
	{
	}

	public abstract Incentive DeepCopy();
}
