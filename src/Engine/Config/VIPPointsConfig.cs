namespace Engine.Config
{
	/// <summary>VIP points granted on reaching a level.</summary>
	public class VIPPointsConfig
	{
		public int Level { get; set; }
		/// <summary>
		/// Points is a double, so granted totals need not be whole numbers.
		/// </summary>
		public double Points { get; set; }
	}
}
