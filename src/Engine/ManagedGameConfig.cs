namespace Engine
{
	/// <summary>Game-wide tuning values ("ManagedGameConfig" in the Game data).</summary>
	public class ManagedGameConfig
	{
		public int ConfigVersion { get; set; }
		public double CreditRollupExponent { get; set; }
		/// <summary>"CollectCoin" or the lobby wheel.</summary>
		public string DailyBonusType { get; set; }
		/// <summary>Cooldown of the hourly/daily bonus in minutes.</summary>
		public double DailyBonusMinutes { get; set; }
		public double DailyChallengePrize { get; set; }
		public int DailyChallengeRequiredNum { get; set; }
		/// <summary>True: a machine starts at the lowest bet.</summary>
		public bool DefaultMinBet { get; set; }
		public string MachineUIType { get; set; }
		public double ManagedGraceDays { get; set; }
		public double ManagedUpperBandDailyBump { get; set; }
		/// <summary>Minutes.</summary>
		public double ManagedUpperBandDailyBumpTime { get; set; }
		public double NPSSurveyReward { get; set; }
		public bool ShowDiamondTooltip { get; set; }
	}
}
