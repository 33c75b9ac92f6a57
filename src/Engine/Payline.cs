using System.Collections.Generic;

namespace Engine
{
	/// <summary>A line through the grid: Mask marks its cells, DisabledMask the cells that are not in play.</summary>
	public class Payline
	{
		/// <summary>
		/// Only Paylines[0]'s DisabledMask decides which cells are out of play for scatters, wild
		/// bursts, anticipation and flushes.
		/// </summary>
		public MachineMask Mask { get; set; }
		public MachineMask DisabledMask { get; set; }
		/// <summary>The row of the line on each reel.</summary>
		public List<int> Rows { get; set; }
	}
}
