using System.Collections.Generic;

namespace Engine
{
	/// <summary>Cells a wild burst turned into wilds before the win was counted.</summary>
	public class WildBurstDisplayMechanic : DisplayMechanic
	{
		public Symbol WildSymbol { get; set; }
		public List<Point2> WildPositions { get; set; }
	}
}
