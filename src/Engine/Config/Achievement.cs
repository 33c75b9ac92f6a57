namespace Engine.Config
{
	/// <summary>A high-roller achievement: reach Count of the tracked resource to earn CreditReward.</summary>
	public class Achievement
	{
		public string Name { get; set; }
		public int Group { get; set; }
		public string Title { get; set; }
		public string Icon { get; set; }
		public string Description { get; set; }
		public double CreditReward { get; set; }
		public int Count { get; set; }
		/// <summary>The user resource that counts progress.</summary>
		public string Resource { get; set; }

		public string GetResourceKey()
		{
			return Resource;
		}

		public string GetCompletionKey()
		{
			return "AchievementComplete_" + Name;
		}
	}
}
