using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A super symbol for the reels to draw: the Size x Size block at reel X, row Y of the last spin,
	/// or a teased miss that passes by TeaseOffsets stops above the stop without landing.
	/// </summary>
	public class SuperSymbolVisualBuff : Buff
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Size { get; set; }
		public bool IsTeasedMiss { get; set; }
		public List<int> TeaseOffsets { get; set; }
		public Symbol SuperSymbol { get; set; }

		public SuperSymbolVisualBuff()
		{
			TeaseOffsets = new List<int>();
		}
	}
}
