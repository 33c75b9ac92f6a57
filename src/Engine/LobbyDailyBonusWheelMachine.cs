using System;
using System.Collections.Generic;
using Engine.Config;

namespace Engine
{
	/// <summary>
	/// The lobby's daily bonus wheel: it can be spun when the bonus cooldown is over or the player holds a
	/// saved spin. A spin lands on a weighted reward: credits, experience, a bonus of credits, or another spin.
	/// </summary>
	public class LobbyDailyBonusWheelMachine : Engine.Machine.LobbyWheelMachine
	{
		private readonly List<WheelReward> rewards;
		private readonly Dictionary<WheelRewardType, double> payouts;
		private readonly Random random;
		private readonly User user;

		public LobbyDailyBonusWheelMachine(List<WheelReward> rewards, Dictionary<WheelRewardType, double> payouts, Random random, User user)
		{
			this.rewards = rewards ?? new List<WheelReward>();
			this.payouts = payouts ?? new Dictionary<WheelRewardType, double>();
			this.random = random;
			this.user = user;
		}

		public bool CanSpin()
		{
			return user.GetResource(SpinAmountKey).Count > 0
				|| DateTime.Now - user.LastCollection >= TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
		}

		/// <summary>What each reward pays (credits or experience).</summary>
		public Dictionary<WheelRewardType, double> GetPayoutMap()
		{
			return new Dictionary<WheelRewardType, double>(payouts);
		}

		/// <summary>Spins and pays; null when the wheel cannot be spun.</summary>
		public LobbyWheelResult Spin()
		{
			if (!CanSpin() || rewards.Count == 0)
			{
				return null;
			}

			if (user.GetResource(SpinAmountKey).Count > 0)
			{
				user.UpdateResource(new Resource { Name = SpinAmountKey, Count = -1 });
			}
			else
			{
				user.LastCollection = DateTime.Now;
			}

			WheelReward reward = rewards[Math.Max(0, SlotRandom.PickWeighted(rewards, r => r.Weight, random))];
			double amount;
			payouts.TryGetValue(reward.RewardType, out amount);
			var result = new LobbyWheelResult { WheelReward = reward };

			switch (reward.RewardType)
			{
				case WheelRewardType.XP_SMALL:
				case WheelRewardType.XP_BONUS:
					user.Exp += amount;
					break;
				case WheelRewardType.RESPIN:
					user.UpdateResource(new Resource { Name = SpinAmountKey, Count = 1 });
					break;
				default:
					result.CreditGain = amount;
					user.UpdateResource(new Resource { Name = Payout.REWARD_CREDITS, Count = amount });
					break;
			}
			return result;
		}
	}

	public class LobbyWheelResult
	{
		public WheelReward WheelReward { get; set; }
		public double CreditGain { get; set; }
	}
}
