using System.Collections.Generic;

namespace Engine
{
	/// <summary>Chained cells that lost a chain on this spin.</summary>
	public class ChainsDisplayMechanic : DisplayMechanic
	{
		public List<Point2> ChainsToBreak { get; set; }
	}
}
