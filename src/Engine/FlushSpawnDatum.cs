/*
 * Holds where one flush effect is placed and compares placements by position, size and symbol
 * name.
 */
namespace Engine
{
	/// <summary>Where a flush effect goes: reel X, first row Y, size Height x Width.</summary>
	public class FlushSpawnDatum
	{
		public Symbol Symbol { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }

		public FlushSpawnDatum(Symbol symbol, int x, int y, int height, int width)
		{
			Symbol = symbol;
			X = x;
			Y = y;
			Height = height;
			Width = width;
		}

		/// <summary>
		/// Symbols count as equal by Name rather than by reference, and two null symbols are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as FlushSpawnDatum;
			return other != null && other.X == X && other.Y == Y && other.Height == Height && other.Width == Width
				&& (other.Symbol == null ? Symbol == null : Symbol != null && other.Symbol.Name == Symbol.Name);
		}

		public override int GetHashCode()
		{
			// The hash leaves out Symbol, so data that differ only in symbol share a hash and
			// Equals tells them apart; X=1, Y=2, Height=3, Width=1 gives ((31+2)*31+3)*31+1 =
			// 31807.
			return ((X * 31 + Y) * 31 + Height) * 31 + Width;
		}
	}
}
