using System.Collections.Generic;

namespace Engine
{
	/// <summary>A run of Height symbols stacked on a reel shows a flush effect Width reels wide.</summary>
	public class FlushVFXConfig
	{
		public Symbol Symbol { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public List<int> ExcludedReels { get; set; }

		internal string SymbolName { get; set; }
	}

	/// <summary>The flush runs one config found in a spin.</summary>
	public class FlushVFXResult
	{
		public List<FlushSpawnDatum> FlushSpawnData { get; set; }
	}
}
