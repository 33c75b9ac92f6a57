using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>A machine's progressive jackpots: each tier grows from StartValue by PerSecond until someone wins it (User.InitJackpotCounters).</summary>
	public class ProgressiveJackpotConfig : JackpotConfig
	{
		public List<JackpotTier> Jackpots { get; set; }

		public double GrandJackpotCap
		{
			get
			{
				JackpotTier grand = Jackpots == null ? null : Jackpots.FirstOrDefault(j => j.Name == "GrandJackpot");
				return grand == null ? 0 : grand.Cap;
			}
		}

		public class JackpotTier
		{
			/// <summary>MiniJackpot, MajorJackpot, GrandJackpot.</summary>
			public string Name { get; set; }
			public double StartValue { get; set; }
			public double PerSecond { get; set; }
			/// <summary>Value at which another player wins it and it restarts; 0 = no cap.</summary>
			public double Cap { get; set; }
		}
	}
}
