/*
 * Runs a weighted bonus wheel. WheelConfig reads the slot list and the spin cap from JSON and
 * builds the machine. GetResults draws slots by weight into a queue, stopping at a slot without
 * SpinAgain or at the cap. GetPositions lists the slots in config order, so each result's Index
 * also points into that list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>The bonus wheel: spins land on weighted slots; a "spin again" slot pays and spins once more, up to MaxSpins.</summary>
	public class WheelBonusMachine : BonusMachine
	{
		public WheelConfig Config { get; private set; }

		public WheelBonusMachine(WheelConfig config)
			: base(config)
		{
			Config = config;
		}

		public Queue<WheelResult> GetResults(double bet)
		{
			var results = new Queue<WheelResult>();
			bool again = true;
			// Stops after the first slot without SpinAgain or once MaxSpins results exist; with
			// MaxSpins 5 and only spin-again slots drawn, the queue holds 5 results. With MaxSpins
			// 0 or less it stays empty.
			while (again && results.Count < Config.MaxSpins)
			{
				int index = SlotRandom.PickWeighted(Config.Slots, s => s.Weight);
				WheelSlot slot = Config.Slots[index];
				// Winning is the slot's configured multiplier; bet is not applied here.
				results.Enqueue(new WheelResult { Index = index, Winning = slot.Multiplier });
				again = slot.SpinAgain;
			}
			return results;
		}

		public List<WheelPosition> GetPositions()
		{
			return Config.Slots.Select(s => new WheelPosition { Multiplier = s.Multiplier, SpinAgain = s.SpinAgain }).ToList();
		}
	}

	/// <summary>Where a wheel spin landed (index into GetPositions) and its multiplier of the bet.</summary>
	public class WheelResult
	{
		public int Index { get; set; }
		public double Winning { get; set; }
	}

	public class WheelPosition
	{
		public double Multiplier { get; set; }
		public bool SpinAgain { get; set; }
	}

	public class WheelSlot
	{
		public double Multiplier { get; set; }
		public bool SpinAgain { get; set; }
		public double Weight { get; set; }
	}

	public class WheelConfig : BonusBaseConfig
	{
		public List<WheelSlot> Slots { get; set; }
		public int MaxSpins { get; set; }

		public WheelConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			Slots = ConfigReader.List(data, "Slots", t => new WheelSlot
			{
				Multiplier = ConfigReader.Num((JObject)t, "Multiplier"),
				SpinAgain = ConfigReader.Bool((JObject)t, "SpinAgain"),
				Weight = ConfigReader.Num((JObject)t, "Weight", 1),
			});
			// A missing MaxSpins means 5; a slot without Weight counts as weight 1.
			MaxSpins = ConfigReader.Int(data, "MaxSpins", 5);
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new WheelBonusMachine(this);
		}
	}
}
