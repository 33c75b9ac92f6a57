/*
 * Pairs a symbol with the x and y values given to the constructor, stored unchanged.
 */
namespace Engine
{
	public class SymbolWithPosition
	{
		public Symbol Symbol { get; set; }
		public int x { get; set; }
		public int y { get; set; }

		public SymbolWithPosition(Symbol symbol, int x, int y)
		{
			Symbol = symbol;
			this.x = x;
			this.y = y;
		}
	}
}
