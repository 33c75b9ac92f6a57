namespace Engine
{
	/// <summary>One stop of a reel strip: a symbol (or a piece of a tall symbol) and its stop weight.</summary>
	public class WeightedSymbol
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
	}
}
