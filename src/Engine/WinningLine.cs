/*
 * A payline win that keeps the cells forming it and hands out copies of them, with or without
 * wilds.
 */
using System.Collections.Generic;

namespace Engine
{
	public class WinningLine : Winning
	{
		public Payline Payline { get; set; }
		/// <summary>The cells of the line that make up the win.</summary>
		public List<SymbolWithPosition> Symbols { get; set; }

		public WinningLine()
		{
			Symbols = new List<SymbolWithPosition>();
		}

		public List<SymbolWithPosition> GetWinningPaylineSymbols(bool includeWilds = true)
		{
			if (includeWilds)
			{
				return new List<SymbolWithPosition>(Symbols);
			}
			// FindAll builds a new list, so both branches return a copy.
			return Symbols.FindAll(s => !s.Symbol.IsWild());
		}
	}
}
