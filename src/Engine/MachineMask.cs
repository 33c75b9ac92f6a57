/*
 * Builds and queries a grid with one flag per cell. Create makes an all-false reels-by-rows mask,
 * GetInverse returns a new flipped copy, and IsSet reads one cell.
 */
using System.Collections.Generic;

namespace Engine
{
	/// <summary>A flag per visible cell, indexed [reel][row].</summary>
	public class MachineMask : List<ReelMask>
	{
		public static MachineMask Create(int reels, int rows)
		{
			var mask = new MachineMask();
			for (int x = 0; x < reels; x++)
			{
				var reel = new ReelMask();
				for (int y = 0; y < rows; y++)
				{
					reel.Add(false);
				}
				mask.Add(reel);
			}
			return mask;
		}

		public MachineMask GetInverse()
		{
			var inverse = new MachineMask();
			foreach (ReelMask reel in this)
			{
				var inverted = new ReelMask();
				foreach (bool flag in reel)
				{
					inverted.Add(!flag);
				}
				inverse.Add(inverted);
			}
			return inverse;
		}

		public bool IsSet(int x, int y)
		{
			// Cells past the mask's size read as unset instead of throwing, but x and y must not
			// be negative.
			return x < Count && y < this[x].Count && this[x][y];
		}
	}
}
