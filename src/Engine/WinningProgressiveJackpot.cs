namespace Engine
{
	/// <summary>A jackpot line; Payout.Amount is the jackpot in credits.</summary>
	public class WinningProgressiveJackpot : WinningLine
	{
		public string JackPotTier { get; set; }
	}
}
