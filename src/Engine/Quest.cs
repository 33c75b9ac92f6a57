namespace Engine
{
	/// <summary>One step of an achievement: collect ResourceTarget of TrackedResource.</summary>
	public class Quest
	{
		public string TrackedResource { get; set; }
		public double ResourceTarget { get; set; }
		/// <summary>No progress messages until it is done.</summary>
		public bool AllOrNothing { get; set; }

		private string CollectedFlag
		{
			get { return "QuestCollected_" + TrackedResource + "_" + ResourceTarget; }
		}

		public bool IsCollected(User user)
		{
			return user.HasFlag(CollectedFlag);
		}

		/// <summary>True when this update completes the quest; above50 tells whether half the target is reached.</summary>
		public bool Update(User user, out bool above50)
		{
			double count = user.GetResource(TrackedResource).Count;
			above50 = count * 2 >= ResourceTarget;
			if (IsCollected(user) || count < ResourceTarget)
			{
				return false;
			}
			user.SetFlag(CollectedFlag);
			return true;
		}
	}
}
