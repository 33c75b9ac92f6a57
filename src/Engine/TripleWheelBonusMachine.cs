/*
 * Runs a three-wheel bonus: GetResult spins the prize, multiplier and jackpot wheels by weight and
 * builds a TripleWheelResult, and CalculateWins turns that result into a credits payout. The
 * config reads the three wheels after its base progressive-jackpot data, and CreateMachine builds
 * the machine around that same config.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>Three wheels: a prize (times the bet), a multiplier for it, and a wheel that may add a progressive jackpot.</summary>
	public class TripleWheelBonusMachine : BonusMachine
	{
		/// <summary>
		/// Exposes the wheel config as its progressive-jackpot base, whose Name is the machine key
		/// used for jackpot lookups.
		/// </summary>
		public ProgressiveJackpotsConfig Config
		{
			get { return WheelsConfig; }
		}

		private TripleWheelConfig WheelsConfig { get; set; }

		public TripleWheelBonusMachine(TripleWheelConfig config)
			: base(config)
		{
			WheelsConfig = config;
		}

		public TripleWheelResult GetResult(double bet, User user)
		{
			int prize = SlotRandom.PickWeighted(WheelsConfig.PrizeWheel, s => s.Weight);
			int multiplier = SlotRandom.PickWeighted(WheelsConfig.MultiplierWheel, s => s.Weight);
			int jackpot = SlotRandom.PickWeighted(WheelsConfig.JackpotWheel, s => s.Weight);
			// If the jackpot pick is negative or its slot has no Name, the tier is empty and
			// JackpotAmount stays 0 without a jackpot lookup.
			string tier = jackpot < 0 ? string.Empty : WheelsConfig.JackpotWheel[jackpot].Name ?? string.Empty;

			return new TripleWheelResult
			{
				Stops = new List<int> { prize, multiplier, jackpot },
				Prize = WheelsConfig.PrizeWheel[prize].Value * bet,
				Multiplier = WheelsConfig.MultiplierWheel[multiplier].Value,
				JackpotType = tier,
				JackpotAmount = tier.Length == 0 ? 0 : user.GetJackpot(WheelsConfig.Name, tier, 0),
			};
		}

		public Resource CalculateWins(TripleWheelResult result)
		{
			// Prize is already scaled by the bet, so for example prize 50, multiplier 3 and
			// jackpot 1000 pay 50 * 3 + 1000 = 1150 credits.
			return new Resource { Name = Payout.REWARD_CREDITS, Count = result.Prize * result.Multiplier + result.JackpotAmount };
		}
	}

	public class TripleWheelResult
	{
		/// <summary>The slot each wheel stopped on: prize, multiplier, jackpot.</summary>
		public List<int> Stops { get; set; }
		public double Prize { get; set; }
		public double Multiplier { get; set; }
		public string JackpotType { get; set; }
		public double JackpotAmount { get; set; }
	}

	public class TripleWheelConfig : ProgressiveJackpotsConfig
	{
		public List<WeightedValue> PrizeWheel { get; set; }
		public List<WeightedValue> MultiplierWheel { get; set; }
		/// <summary>{"Name": jackpot tier (absent: no jackpot), "Weight"}.</summary>
		public List<WeightedValue> JackpotWheel { get; set; }

		public TripleWheelConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			// The base config is read first, so its jackpot data is set before the three wheels.
			base.Read(data);
			PrizeWheel = ReadWeighted(data, "PrizeWheel");
			MultiplierWheel = ReadWeighted(data, "MultiplierWheel");
			JackpotWheel = ReadWeighted(data, "JackpotWheel");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new TripleWheelBonusMachine(this);
		}
	}
}
