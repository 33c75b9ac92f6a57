namespace Engine
{
	/// <summary>A high-roller machine: unlocked for good once the player holds CreditAmount credits.</summary>
	public class HighRollerConfig
	{
		public string Id { get; set; }
		public double CreditAmount { get; set; }

		public string GetUnlockKey()
		{
			return "HighRollerUnlocked_" + Id;
		}
	}
}
