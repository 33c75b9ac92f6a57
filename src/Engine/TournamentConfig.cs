namespace Engine
{
	public class TournamentConfig
	{
		/// <summary>Tournament name (TournamentManger.GenerateTournamentName: Global500, Global5000, Global100000).</summary>
		public string Name { get; set; }
		/// <summary>Length in seconds.</summary>
		public double Time { get; set; }
		public double TargetScoreScalar { get; set; }
		public double PercentRewardFirstPlace { get; set; }
		public double PercentRewardSecondPlace { get; set; }
		public double PercentRewardThirdPlace { get; set; }
		/// <summary>Each of places 4-20.</summary>
		public double PercentRewardTopTwenty { get; set; }
		/// <summary>Each of places 21-50.</summary>
		public double PercentRewardTopFifty { get; set; }

		/// <summary>Share of the pool for a 0-based place; 0 below 50th.</summary>
		public double PercentRewardForPlace(int place)
		{
			if (place < 0)
			{
				return 0;
			}
			switch (place)
			{
				case 0:
					return PercentRewardFirstPlace;
				case 1:
					return PercentRewardSecondPlace;
				case 2:
					return PercentRewardThirdPlace;
			}
			if (place < 20)
			{
				return PercentRewardTopTwenty;
			}
			return place < 50 ? PercentRewardTopFifty : 0;
		}
	}
}
