using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A bonus game's rules. As a machine of the game it is entered when the player holds its bet resource
	/// (won on the reels); its spin uses up that resource and pays what the bonus awards at once.
	/// </summary>
	public abstract class BonusMachine : ISlotMachine
	{
		private readonly BonusBaseConfig bonusConfig;

		protected BonusMachine(BonusBaseConfig config)
		{
			bonusConfig = config;
		}

		SlotConfig ISlotMachine.Config
		{
			get { return bonusConfig; }
		}

		public List<Bet> GetBetsForLevel(int level)
		{
			return bonusConfig.GetBetsForLevel(level);
		}

		public string GetMachineIdentifier()
		{
			return bonusConfig.MachineCategory;
		}

		public string GetBetResourceName()
		{
			return bonusConfig.BetResource;
		}

		public T GetFeature<T>() where T : class
		{
			return null;
		}

		public Winning[] GetWinningsForStop(List<int> stops)
		{
			return new Winning[0];
		}

		public bool CanSpin(double bet, User user)
		{
			if (bonusConfig.BetResource == Payout.REWARD_CREDITS)
			{
				return user.Credits >= bet;
			}
			return user.GetResource(bonusConfig.BetResource).Count > 0;
		}

		public Spin Spin(double bet, User user, SpinOptions options)
		{
			options = options ?? new SpinOptions();
			double entries = bonusConfig.BetResource == Payout.REWARD_CREDITS ? bet : user.GetResource(bonusConfig.BetResource).Count;

			SpinResult result = CreateResult(bet, user, entries);
			result.SpinCost = new Resource { Name = bonusConfig.BetResource, Count = -entries };
			user.UpdateResource(result.SpinCost);

			var spin = new Spin { Result = result, BetAmount = bet, SpinOptions = options };
			foreach (Winning winning in result.Winnings)
			{
				winning.Award = winning.Payout.GetScaledPayout(bet, user, winning.Multiplier, options);
				user.UpdateResource(new Resource { Name = winning.Award.Name, Count = winning.Award.Count });
			}
			return spin;
		}

		/// <summary>The outcome of entering the bonus with this many entries (its bet resource).</summary>
		protected virtual SpinResult CreateResult(double bet, User user, double entries)
		{
			return new SpinResult();
		}

		/// <summary>A winning that pays a reward of the bonus (credits are times the bet).</summary>
		protected Winning Reward(string rewardType, double amount)
		{
			return new Winning
			{
				Payout = new Payout { Key = bonusConfig.Name + "_" + rewardType, Type = bonusConfig.Type, RewardType = rewardType, Amount = amount, IsBonus = true },
			};
		}
	}
}
