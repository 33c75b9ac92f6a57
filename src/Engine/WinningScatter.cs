using System.Collections.Generic;

namespace Engine
{
	/// <summary>A win by the number of a symbol anywhere in view.</summary>
	public class WinningScatter : Winning
	{
		public List<SymbolWithPosition> Symbols { get; set; }

		public WinningScatter()
		{
			Symbols = new List<SymbolWithPosition>();
		}
	}
}
