/*
 * Runs the pre-free-spin wheel against state shared by the game's machines. Each run skips slots
 * already eliminated, draws one new slot per entry by weight without repeats, and records them in
 * the shared state. It then recomputes the total multiplier and awards the configured free spins.
 * Elimination compares slots by Index, their position in the config.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// The wheel before free spins: each entry (bonus resource) selects one wheel slot not taken before in
	/// this feature; the selected multipliers add up to the value each bonus symbol pays during the free
	/// spins (DynamicScatterCFState), and the bonus awards the free spins.
	/// </summary>
	public class PreFSWheelBonusMachine : BonusMachine
	{
		private readonly CrossFeatureStateContainer featureState;

		public PreFSWheelConfig Config { get; private set; }

		public PreFSWheelBonusMachine(PreFSWheelConfig config, CrossFeatureStateContainer featureState)
			: base(config)
		{
			Config = config;
			// Without shared state the machine uses a private container, so its eliminations do
			// not carry over to other machines.
			this.featureState = featureState ?? new CrossFeatureStateContainer();
		}

		protected override SpinResult CreateResult(double bet, User user, double entries)
		{
			var state = featureState.GetOrCreateState<DynamicScatterCFState>();
			// The list is copied before this run adds to it, so it holds only earlier
			// eliminations.
			var result = new PreFSWheelBonusResult { PreviouslyEliminated = new List<PreFSWheelItem>(state.Eliminated) };

			List<PreFSWheelItem> open = Config.Results.Where(r => !state.Eliminated.Any(e => e.Index == r.Index)).ToList();
			// There is at least one pick even with zero entries, and 2.9 entries give 2 picks.
			int picks = System.Math.Max(1, (int)entries);
			while (picks-- > 0 && open.Count > 0)
			{
				int index = SlotRandom.PickWeighted(open, r => r.Weight);
				// A negative index from the weighted pick falls back to the first open slot.
				PreFSWheelItem selected = open[index < 0 ? 0 : index];
				open.Remove(selected);
				result.Selected.Add(selected);
				state.Eliminated.Add(selected);
			}
			// Sums every eliminated slot, not just this run's: multipliers 2 and 3 chosen in two
			// runs give 5.
			state.ScatterValue = state.Eliminated.Sum(e => e.BetMultiplier);

			// Free spins are awarded only when both a resource name and a positive count are
			// configured.
			if (!string.IsNullOrEmpty(Config.FreeSpinResource) && Config.FreeSpins > 0)
			{
				result.Winnings.Add(Reward(Config.FreeSpinResource, Config.FreeSpins));
			}
			return result;
		}
	}

	public class PreFSWheelBonusResult : SpinResult
	{
		public List<PreFSWheelItem> Selected { get; set; }
		public List<PreFSWheelItem> PreviouslyEliminated { get; set; }

		public PreFSWheelBonusResult()
		{
			Selected = new List<PreFSWheelItem>();
			PreviouslyEliminated = new List<PreFSWheelItem>();
		}
	}

	/// <summary>A wheel slot: its multiplier of the bet and its selection weight.</summary>
	public class PreFSWheelItem
	{
		public int Index { get; set; }
		public double BetMultiplier { get; set; }
		public double Weight { get; set; }
	}

	public class PreFSWheelConfig : BonusBaseConfig
	{
		public List<PreFSWheelItem> Results { get; set; }
		public string FreeSpinResource { get; set; }
		public double FreeSpins { get; set; }

		public int NumItems
		{
			get { return Results.Count; }
		}

		public PreFSWheelConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			// Index counts up as the lambda runs over Results, giving each slot its list position.
			int index = 0;
			Results = ConfigReader.List(data, "Results", t => new PreFSWheelItem
			{
				Index = index++,
				BetMultiplier = ConfigReader.Num((JObject)t, "BetMultiplier"),
				Weight = ConfigReader.Num((JObject)t, "Weight", 1),
			});
			FreeSpinResource = ConfigReader.Str(data, "FreeSpinResource");
			FreeSpins = ConfigReader.Num(data, "FreeSpins");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new PreFSWheelBonusMachine(this, featureState);
		}
	}
}
