using System.Collections.Generic;

namespace Engine
{
	/// <summary>Bets that replace the level bets on one machine.</summary>
	public class MachineBet
	{
		public string Name { get; set; }
		public List<Bet> Bets { get; set; }
	}
}
