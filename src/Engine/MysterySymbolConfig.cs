using System.Collections.Generic;

namespace Engine
{
	/// <summary>A mystery symbol on the centre line turns into one of its substitutes (by weight).</summary>
	public class MysterySymbolConfig
	{
		public string Symbol { get; set; }
		public List<string> Substitutes { get; set; }
		public List<double> Weights { get; set; }
	}
}
