namespace Engine
{
	public class JackpotConfig
	{
		public string MachineName { get; set; }
		/// <summary>Smallest bet that qualifies for the jackpots.</summary>
		public double MinBet { get; set; }
	}
}
