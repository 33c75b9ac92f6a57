using System.Collections.Generic;

namespace Engine
{
	/// <summary>Reels that slow down to tease a feature, the teasing symbols in view and their sound.</summary>
	public class AnticipationResults
	{
		public List<int> Reels { get; set; }
		public List<Point2> Symbols { get; set; }
		public string HitSound { get; set; }

		public AnticipationResults()
		{
			Reels = new List<int>();
			Symbols = new List<Point2>();
		}
	}
}
