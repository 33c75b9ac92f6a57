using System.Collections.Generic;

namespace Engine
{
	/// <summary>The visible symbol grid of a spin, indexed [reel][row].</summary>
	public class MachineSymbols : List<ReelSymbols>
	{
	}
}
