using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// The timed pick bonus: items fly by and each pick pays a share of a total drawn from the config's
	/// possible totals (times the bet); the machine view splits the total over the items.
	/// </summary>
	public class TimedPickBonusMachine : BonusMachine
	{
		public TimedPickConfig Config { get; private set; }

		public TimedPickBonusMachine(TimedPickConfig config)
			: base(config)
		{
			Config = config;
		}
	}

	public class TimedPickConfig : BonusBaseConfig
	{
		/// <summary>The totals a bonus may pay, as {"Name":"Credits","Count":multiplier of the bet}.</summary>
		public List<Resource> PossibleTotalMultipliers { get; set; }

		public TimedPickConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			PossibleTotalMultipliers = ConfigReader.Resources(data["PossibleTotalMultipliers"]);
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new TimedPickBonusMachine(this);
		}
	}
}
