using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// What a spin offers to tease: the chance of each hype effect, the reel of a near hit, the payout won.
	/// </summary>
	public class HypeHint
	{
		public class NearHitInfo
		{
			public int ReelIndex { get; set; }
		}

		public Dictionary<HypeType, double> ChanceMap { get; set; }
		public NearHitInfo NearHit { get; set; }
		public Payout Payout { get; set; }
	}

	/// <summary>The hype chances of a config variant: one map for near hits, one for wins.</summary>
	public class HypeConfig
	{
		public Dictionary<HypeType, double> NearHit { get; set; }
		public Dictionary<HypeType, double> Win { get; set; }

		internal static HypeConfig Read(JToken token)
		{
			var data = (JObject)token;
			return new HypeConfig { NearHit = ReadMap(data["NearHit"]), Win = ReadMap(data["Win"]) };
		}

		private static Dictionary<HypeType, double> ReadMap(JToken token)
		{
			var map = new Dictionary<HypeType, double>();
			var data = token as JObject;
			if (data != null)
			{
				foreach (var pair in data)
				{
					map[(HypeType)Enum.Parse(typeof(HypeType), pair.Key)] = pair.Value.Value<double>();
				}
			}
			return map;
		}
	}
}
