using System.Collections.Generic;

namespace Engine
{
	/// <summary>One spin of a machine: its bet, options and result.</summary>
	public class Spin
	{
		public SpinResult Result { get; set; }
		public double BetAmount { get; set; }
		public SpinOptions SpinOptions { get; set; }

		/// <summary>Everything the spin paid, one resource per winning.</summary>
		public List<Resource> AllWinnings()
		{
			var all = new List<Resource>();
			if (Result == null)
			{
				return all;
			}
			foreach (Winning winning in Result.Winnings)
			{
				if (winning.Award != null)
				{
					all.Add(new Resource { Name = winning.Award.Name, Count = winning.Award.Count });
				}
			}
			return all;
		}

		public double GetCreditsAwarded()
		{
			double credits = 0;
			foreach (Resource resource in AllWinnings())
			{
				if (resource.Name == Payout.REWARD_CREDITS)
				{
					credits += resource.Count;
				}
			}
			return credits;
		}
	}
}
