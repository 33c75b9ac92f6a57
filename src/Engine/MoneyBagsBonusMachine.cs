/*
 * Offers money-bag prizes. The config reads how many offers there are and a weighted prize list,
 * and the machine draws each offer from that list independently, so offers can repeat.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>Money bags: each opened bag offers a prize multiplier; the player keeps one of up to NumPicks offers.</summary>
	public class MoneyBagsBonusMachine : BonusMachine
	{
		public MoneyBagsConfig Config { get; private set; }

		public MoneyBagsBonusMachine(MoneyBagsConfig config)
			: base(config)
		{
			Config = config;
		}

		public int GetNextOffer()
		{
			// Each call draws one prize by weight and truncates its value to an int, so 2.7
			// becomes 2.
			return (int)WeightedValue.Pick(Config.Prizes).Value;
		}
	}

	public class MoneyBagsConfig : BonusBaseConfig
	{
		public int NumPicks { get; set; }
		public List<WeightedValue> Prizes { get; set; }

		public MoneyBagsConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			// NumPicks defaults to 3 when the config leaves it out.
			NumPicks = ConfigReader.Int(data, "NumPicks", 3);
			Prizes = ReadWeighted(data, "Prizes");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new MoneyBagsBonusMachine(this);
		}
	}
}
