namespace Engine
{
	/// <summary>The credits a bonus game paid, added to the spin that triggered it.</summary>
	public class BonusWinning : Winning
	{
		public BonusWinning(double credits)
		{
			Payout = new Payout
			{
				Key = "Bonus",
				Type = "Bonus",
				Amount = credits,
				RewardType = Payout.REWARD_CREDITS,
				IsBonus = true,
				FixedAmount = true,
			};
			Award = new Resource { Name = Payout.REWARD_CREDITS, Count = credits };
		}
	}
}
