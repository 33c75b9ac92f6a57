using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// A slot config that chooses the outcome first ("&lt;Name&gt;_config_new"): PayoutConfigs weigh each
	/// paytable entry and LossConfigs the losing spin, then reel stops are found that show it.
	/// Mystery symbols on the centre line reveal one of their substitutes.
	/// </summary>
	public class SingleLineSlotConfig : SlotConfig
	{
		/// <summary>A losing spin may show the same reels as the losing spin before it.</summary>
		public bool AllowDuplicateResultsForLosses { get; set; }
		public Variants<List<PayoutConfig>> PayoutConfigs { get; private set; }
		public Variants<LossConfig> LossConfigVariants { get; private set; }
		public List<MysterySymbolConfig> MysterySymbolConfigs { get; set; }

		public SingleLineSlotConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);

			PayoutConfigs = new Variants<List<PayoutConfig>>(ReadVariants(data, "PayoutConfigs", v => ReadList(v, t => new PayoutConfig
			{
				Key = ConfigReader.Str((JObject)t, "Key"),
				Weight = ConfigReader.Num((JObject)t, "Weight"),
			})));
			LossConfigVariants = new Variants<LossConfig>(ReadVariants(data, "LossConfigs", t => new LossConfig
			{
				Weight = ConfigReader.Num((JObject)t, "Weight"),
			}));
			MysterySymbolConfigs = ConfigReader.List(data, "MysterySymbolConfigs", t => new MysterySymbolConfig
			{
				Symbol = ConfigReader.Str((JObject)t, "Symbol"),
				Substitutes = ConfigReader.Strings(t["Substitutes"]),
				Weights = ConfigReader.Numbers(t["Weights"]),
			});
		}
	}

	/// <summary>The weight of the outcome "the paytable entry Key wins".</summary>
	public class PayoutConfig
	{
		public string Key { get; set; }
		public double Weight { get; set; }
	}

	/// <summary>The weight of a losing outcome.</summary>
	public class LossConfig
	{
		public double Weight { get; set; }
	}
}
