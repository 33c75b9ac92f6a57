using System.Collections.Generic;

namespace Engine
{
	/// <summary>The visible symbols of one reel, top row first.</summary>
	public class ReelSymbols : List<Symbol>
	{
	}
}
