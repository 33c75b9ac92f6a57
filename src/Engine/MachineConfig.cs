using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// The base of every machine config read from "&lt;Name&gt;_config" data: a slot machine (no "Type")
	/// or a bonus machine ("Type" names the bonus).
	/// </summary>
	public class MachineConfig
	{
		public const string MACHINE_TYPE_MAIN = "Main";
		public const string MACHINE_TYPE_FREE_SPIN = "FreeSpin";
		public const string MACHINE_TYPE_BONUS = "Bonus";

		public string Name { get; set; }
		/// <summary>The bonus type ("HiLo", "TimedPick"...), null for a slot machine.</summary>
		public string Type { get; set; }
		/// <summary>Main, FreeSpin or Bonus: what the machine is to the game.</summary>
		public string MachineCategory { get; set; }
		/// <summary>Tells apart the buffs of machines that share a name (defaults to the category).</summary>
		public string MachineType { get; set; }
		/// <summary>What a spin costs: "Credits" (times the bet) or one of a free-spin/bonus resource.</summary>
		public string BetResource { get; set; }

		protected MachineConfig(Stream stream)
		{
			Read(ConfigReader.Load(stream));
		}

		protected virtual void Read(JObject data)
		{
			Name = ConfigReader.Str(data, "Name");
			Type = ConfigReader.Str(data, "Type");
			MachineCategory = ConfigReader.Str(data, "MachineCategory",
				string.IsNullOrEmpty(Type) ? MACHINE_TYPE_MAIN : MACHINE_TYPE_BONUS);
			MachineType = ConfigReader.Str(data, "MachineType", MachineCategory);
			BetResource = ConfigReader.Str(data, "BetResource", Payout.REWARD_CREDITS);
		}

		/// <summary>The "Type" of a config, without keeping the data (the stream is left open).</summary>
		public static string PeekType(Stream stream)
		{
			return ConfigReader.Str(ConfigReader.Load(stream), "Type");
		}

		public static MachineConfig CreateBonusConfigBasedOnType(string type, Stream stream)
		{
			switch (type)
			{
				case "HiLo": return new HiLoConfig(stream);
				case "TimedPick": return new TimedPickConfig(stream);
				case "PreFSWheel": return new PreFSWheelConfig(stream);
				case "PickN": return new PickNConfig(stream);
				case "PickRandom": return new PickRandomConfig(stream);
				case "DealNoDeal": return new DealNoDealConfig(stream);
				case "MoneyBags": return new MoneyBagsConfig(stream);
				case "FindPair": return new FindPairConfig(stream);
				case "Wheel": return new WheelConfig(stream);
				case "Pachinko": return new PachinkoConfig(stream);
				case "Pyramid": return new PyramidConfig(stream);
				case "MegaWheel": return new MegaWheelConfig(stream);
				case "TripleWheel": return new TripleWheelConfig(stream);
				default: return null;
			}
		}

		/// <summary>The machine that plays this config; featureState is shared by the machines of one game.</summary>
		public virtual ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return null;
		}
	}
}
