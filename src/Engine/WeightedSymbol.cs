namespace Engine
{
	/// <summary>One stop of a reel strip: a symbol (or a piece of a tall symbol) and its stop weight.</summary>
	public struct WeightedSymbol
	{
		public Symbol Symbol { get; set; }
		public double Weight { get; set; }
		public int TotalPieces { get; set; }
		public int SubPiecePosition { get; set; }

		internal string SymbolName { get; set; }

		public WeightedSymbol()
		{
			Weight = 1;
			TotalPieces = 1;
		}

		// A stop is never null; the views compare it with null as with a reference.
		public static bool operator ==(WeightedSymbol a, WeightedSymbol b) { return a.Equals(b); }
		public static bool operator !=(WeightedSymbol a, WeightedSymbol b) { return !a.Equals(b); }
	}
}
