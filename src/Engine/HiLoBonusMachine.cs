using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>The player's guess about the next card. Two generations of callers name it differently.</summary>
	public enum HiLoChoice
	{
		None = 0,
		HiLo = None,
		High = 1,
		Hi = High,
		Low = 2,
		Lo = Low,
	}

	/// <summary>Which step the next card is for. Two generations of callers name the steps differently.</summary>
	public enum HiLoNextFilter
	{
		None = 0,
		Normal = 1,
		Regular = Normal,
		SecondToLastStep = 2,
		DoubleNumber = SecondToLastStep,
		LastStep = 3,
		Final = LastStep,
	}

	/// <summary>
	/// Higher or lower: cards run from 2 to 14 (ace). Each right guess climbs one step of Rewards (times
	/// the bet); a wrong guess (a tie too) ends the game and pays the step reached. The config sets the chance of a
	/// right guess at each kind of step (absent: the cards' own odds); the last step never wins.
	/// </summary>
	public class HiLoBonusMachine : BonusMachine
	{
		public const int LowestCard = 2;
		public const int HighestCard = 14;

		public HiLoConfig Config { get; private set; }

		public HiLoBonusMachine(HiLoConfig config)
			: base(config)
		{
			Config = config;
		}

		public bool GetNextValue(int current, HiLoChoice choice, HiLoNextFilter filter, out int next)
		{
			if (filter == HiLoNextFilter.None || choice == HiLoChoice.None)
			{
				next = SlotRandom.Next(LowestCard, HighestCard + 1);
				return true;
			}

			double? chance = Config.GetWinChance(filter);
			bool success;
			if (chance.HasValue)
			{
				success = SlotRandom.Chance(chance.Value);
			}
			else
			{
				int drawn = SlotRandom.Next(LowestCard, HighestCard + 1);
				success = choice == HiLoChoice.High ? drawn > current : drawn < current;
			}

			List<int> higher = Enumerable.Range(current + 1, Math.Max(0, HighestCard - current)).ToList();
			List<int> lower = Enumerable.Range(LowestCard, Math.Max(0, current - LowestCard)).ToList();
			List<int> winning = choice == HiLoChoice.High ? higher : lower;
			List<int> losing = choice == HiLoChoice.High ? lower : higher;
			losing.Add(current);
			if (winning.Count == 0)
			{
				success = false;
			}

			List<int> cards = success ? winning : losing;
			next = cards[SlotRandom.Next(cards.Count)];
			return success;
		}

		/// <summary>What the game pays when it ends after this many right guesses.</summary>
		public double GetReward(int step, double bet)
		{
			if (Config.Rewards.Count == 0)
			{
				return 0;
			}
			return Config.Rewards[Math.Max(0, Math.Min(step, Config.Rewards.Count - 1))] * bet;
		}

		public List<double> GetRewards(double bet)
		{
			return Config.Rewards.Select(r => r * bet).ToList();
		}

		/// <summary>How many guesses this game has, drawn from the config's TotalPicks (with the given source, else the engine's).</summary>
		public int GetTotalPicks(Random random = null)
		{
			if (Config.TotalPicks.Count == 0)
			{
				return Config.Rewards.Count;
			}
			int index = SlotRandom.PickWeighted(Config.TotalPicks, p => p.Weight, random);
			return (int)Config.TotalPicks[Math.Max(0, index)].Value;
		}
	}

	public class HiLoConfig : BonusBaseConfig
	{
		/// <summary>Reward (times the bet) after 0, 1, 2... right guesses.</summary>
		public List<double> Rewards { get; set; }
		public List<WeightedValue> TotalPicks { get; set; }
		public double? WinChance { get; set; }
		public double? SecondToLastWinChance { get; set; }
		public double LastStepWinChance { get; set; }

		public HiLoConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			Rewards = ConfigReader.Numbers(data["Rewards"]);
			TotalPicks = ReadWeighted(data, "TotalPicks");
			WinChance = data["WinChance"] == null ? (double?)null : ConfigReader.Num(data, "WinChance");
			SecondToLastWinChance = data["SecondToLastWinChance"] == null ? (double?)null : ConfigReader.Num(data, "SecondToLastWinChance");
			LastStepWinChance = ConfigReader.Num(data, "LastStepWinChance");
		}

		internal double? GetWinChance(HiLoNextFilter filter)
		{
			switch (filter)
			{
				case HiLoNextFilter.LastStep: return LastStepWinChance;
				case HiLoNextFilter.SecondToLastStep: return SecondToLastWinChance ?? WinChance;
				default: return WinChance;
			}
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new HiLoBonusMachine(this);
		}
	}
}
