using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A Size x Size block of one symbol that may land on a spin. ReelWeights holds, per reel, the weight of
	/// the block's top-left cell landing on each row (a reel with no weight never holds the block's corner).
	/// </summary>
	public class SuperSymbol
	{
		public Symbol Symbol { get; set; }
		/// <summary>The symbol the covered cells count as.</summary>
		public Symbol PaysAs { get; set; }
		public int Size { get; set; }
		public double Chance { get; set; }
		public List<WeightedReelLayout> ReelWeights { get; set; }

		internal string SymbolName { get; set; }
		internal string PaysAsName { get; set; }
	}
}
