using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>The config of a bonus machine ("Type" names the bonus); a bonus has no reels of its own.</summary>
	public class BonusBaseConfig : SlotConfig
	{
		/// <summary>The legacy bonus plays for the ante collected in "BonusFragment&lt;Name&gt;Ante", not the bet.</summary>
		public bool UseAnteResource { get; set; }

		public BonusBaseConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			UseAnteResource = ConfigReader.Bool(data, "UseAnteResource");
		}

		/// <summary>A list of {"Value","Weight"} entries (Weight defaults to 1).</summary>
		protected static List<WeightedValue> ReadWeighted(JObject data, string key)
		{
			return ConfigReader.List(data, key, t => new WeightedValue
			{
				Value = ConfigReader.Num((JObject)t, "Value"),
				Weight = ConfigReader.Num((JObject)t, "Weight", 1),
				Name = ConfigReader.Str((JObject)t, "Name"),
			});
		}
	}

	/// <summary>A value (a multiplier of the bet, a count) or a named prize, with its draw weight.</summary>
	public class WeightedValue
	{
		public double Value { get; set; }
		public double Weight { get; set; }
		public string Name { get; set; }

		public static WeightedValue Pick(List<WeightedValue> values)
		{
			int index = SlotRandom.PickWeighted(values, v => v.Weight);
			return index < 0 ? null : values[index];
		}
	}
}
