namespace Engine
{
	/// <summary>A symbol stuck on cell (X, Y) for the next spins.</summary>
	public class StickySymbolBuff : Buff
	{
		public Symbol StuckSymbol { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
	}
}
