using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// What the pre-free-spin wheel collected: ScatterValue (times the bet) is paid for each bonus symbol
	/// landing during the free spins; Eliminated are the wheel slots already taken.
	/// </summary>
	public class DynamicScatterCFState
	{
		public double ScatterValue { get; set; }
		public List<PreFSWheelItem> Eliminated { get; set; }

		public DynamicScatterCFState()
		{
			Eliminated = new List<PreFSWheelItem>();
		}
	}
}
