using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Chains lie on cells of the grid; every win through a chained cell breaks one chain there.
	/// When the last chain broke, the next spin lays the config's next layout.
	/// </summary>
	public class BreakingChainsSlotFeature
	{
		private readonly List<ChainLayout> layouts;
		private int layoutIndex;

		public ChainLayout ChainState { get; private set; }

		public BreakingChainsSlotFeature(List<ChainLayout> layouts)
		{
			this.layouts = layouts;
			ChainState = layouts[0].DeepCopy();
		}

		/// <summary>Breaks a chain on each winning cell; returns the cells that lost one.</summary>
		public ChainsDisplayMechanic BreakChains(IEnumerable<Point2> winningCells)
		{
			if (ChainState.TotalChains() == 0)
			{
				layoutIndex = (layoutIndex + 1) % layouts.Count;
				ChainState = layouts[layoutIndex].DeepCopy();
			}

			var broken = new List<Point2>();
			foreach (Point2 cell in winningCells)
			{
				if (cell.x >= ChainState.Width || cell.y >= ChainState.Height)
				{
					continue;
				}
				if (ChainState.Grid[cell.x][cell.y] > 0 && !broken.Exists(p => p.x == cell.x && p.y == cell.y))
				{
					ChainState.Grid[cell.x][cell.y]--;
					broken.Add(new Point2(cell.x, cell.y));
				}
			}

			return new ChainsDisplayMechanic { ChainsToBreak = broken };
		}
	}
}
