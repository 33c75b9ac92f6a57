namespace Engine
{
	/// <summary>A payout won by a spin, with its multiplier and what it paid.</summary>
	public class Winning
	{
		public Payout Payout { get; set; }
		public double Multiplier { get; set; }
		/// <summary>The resource the spin paid for this winning (null for a winning that pays nothing itself).</summary>
		public Resource Award { get; set; }

		public Winning()
		{
			Multiplier = 1;
		}
	}
}
