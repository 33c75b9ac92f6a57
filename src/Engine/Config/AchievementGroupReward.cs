namespace Engine.Config
{
	/// <summary>Credits for completing every achievement of a group.</summary>
	public class AchievementGroupReward
	{
		public int Group { get; set; }
		public double CreditReward { get; set; }
	}
}
