/*
 * Pairs the deal-or-no-deal bonus machine with its config. The config reads NumPicks and the
 * weighted Offers, CreateMachine wraps the config in the machine, and the machine's methods scale
 * offer multipliers by the bet.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>Deal or no deal: the banker makes up to NumPicks offers (drawn multipliers of the bet); the player takes one or plays on.</summary>
	public class DealNoDealBonusMachine : BonusMachine
	{
		public DealNoDealConfig Config { get; private set; }

		public DealNoDealBonusMachine(DealNoDealConfig config)
			: base(config)
		{
			Config = config;
		}

		/// <summary>
		/// Offers must not be empty here, since Min and Max throw on an empty sequence.
		/// </summary>
		public double MinOffer(double bet)
		{
			return Config.Offers.Min(o => o.Value) * bet;
		}

		public double MaxOffer(double bet)
		{
			return Config.Offers.Max(o => o.Value) * bet;
		}

		public double GetNextOffer(double bet)
		{
			// Pick returns null when it draws no entry, so Offers needs a pickable weight; for
			// example, a drawn Value of 1.5 with a bet of 100 gives 150.
			return WeightedValue.Pick(Config.Offers).Value * bet;
		}
	}

	public class DealNoDealConfig : BonusBaseConfig
	{
		public int NumPicks { get; set; }
		public List<WeightedValue> Offers { get; set; }

		public DealNoDealConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			// With no NumPicks key the banker makes three offers.
			NumPicks = ConfigReader.Int(data, "NumPicks", 3);
			Offers = ReadWeighted(data, "Offers");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new DealNoDealBonusMachine(this);
		}
	}
}
