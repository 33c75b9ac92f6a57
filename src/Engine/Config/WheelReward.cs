namespace Engine.Config
{
	/// <summary>A lobby bonus wheel outcome and its weight.</summary>
	public class WheelReward
	{
		public WheelRewardType RewardType { get; set; }
		/// <summary>
		/// Weight is relative to the other rewards of the same wheel.
		/// </summary>
		public double Weight { get; set; }
	}
}
