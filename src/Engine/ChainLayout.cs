/*
 * Holds a chain count for each cell, indexed reel then row, and can sum or copy it. Width is the
 * reel count; Height reads only the first reel.
 */
using System.Collections.Generic;

namespace Engine
{
	/// <summary>How many chains lie on each cell, Grid[reel][row].</summary>
	public class ChainLayout
	{
		public List<List<int>> Grid { get; set; }

		public int Width
		{
			get { return Grid == null ? 0 : Grid.Count; }
		}

		public int Height
		{
			get { return Grid == null || Grid.Count == 0 ? 0 : Grid[0].Count; }
		}

		/// <summary>
		/// Unlike Width and Height, this needs a non-null Grid.
		/// </summary>
		public int TotalChains()
		{
			int total = 0;
			foreach (List<int> reel in Grid)
			{
				foreach (int chains in reel)
				{
					total += chains;
				}
			}
			return total;
		}

		/// <summary>
		/// Copies every reel list, so breaking chains on the copy leaves the source layout intact.
		/// </summary>
		public ChainLayout DeepCopy()
		{
			var copy = new ChainLayout { Grid = new List<List<int>>() };
			foreach (List<int> reel in Grid)
			{
				copy.Grid.Add(new List<int>(reel));
			}
			return copy;
		}
	}
}
