/*
 * Checks slot payouts on the game's machine data, loaded as Unity text assets. The constructor
 * loads the game config; xUnit builds a new instance for each test, so every test starts from a
 * fresh load. StopsShowing picks reel stops that put chosen symbols on one row, GetWinningsForStop
 * evaluates those stops, and the Hi-Lo test draws seeded cards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

/// <summary>The slot rules on the game's machine data: line and scatter wins, Hi-Lo.</summary>
public class SlotRulesTests
{
	public SlotRulesTests()
	{
		GameConfig.Instance.LoadConfig(new MemoryStream(Resources.Load<TextAsset>("Game").bytes));
	}

	private static Stream Data(string name)
	{
		return new MemoryStream(Resources.Load<TextAsset>(name).bytes);
	}

	/// <summary>For each reel, a stop that shows the named symbol on the given row.</summary>
	private static List<int> StopsShowing(SlotConfig config, int row, params string[] symbols)
	{
		var stops = new List<int>();
		for (int reel = 0; reel < config.ReelCount; reel++)
		{
			// A stop indexes the strip's first visible symbol; row offsets from it, wrapping
			// modulo the strip length.
			WeightedReelLayout strip = config.Layout[reel];
			// First throws if no stop on this reel shows the symbol, and symbols needs one entry
			// per reel.
			stops.Add(Enumerable.Range(0, strip.Count).First(s => strip[(s + row) % strip.Count].Symbol.Name == symbols[reel]));
		}
		return stops;
	}

	[Fact]
	public void KnownStopsPayTheirLineAndScatterWins()
	{
		var classic = new SingleLineSlotConfig(Data("ClassicSevens_config_new"));
		var machine = new SingleLineSlotMachine(classic, null);

		Winning[] sevens = machine.GetWinningsForStop(StopsShowing(classic, 1, "Seven", "Seven", "Seven"));
		WinningLine line = Assert.IsType<WinningLine>(Assert.Single(sevens));
		Assert.Equal("Seven_3", line.Payout.Key);
		// The winning line covers reels 0 to 2, all on row 1, the row the stops were chosen for.
		Assert.Equal(new[] { 0, 1, 2 }, line.Symbols.Select(s => s.x));
		Assert.All(line.Symbols, s => Assert.Equal(1, s.y));
		// The Seven_3 payout of 200 per unit, scaled by a bet of 100 at multiplier 1, gives 20000.
		Assert.Equal(200 * 100, line.Payout.GetScaledPayout(100, null, line.Multiplier).Count);

		// A wild stands in for the middle seven and doubles the line.
		WinningLine wild = (WinningLine)Assert.Single(machine.GetWinningsForStop(StopsShowing(classic, 1, "Seven", "Wild", "Seven")));
		Assert.Equal("Seven_3", wild.Payout.Key);
		Assert.Equal(2, wild.Multiplier);

		// Three gates anywhere pay credits and start the temple wheel; no line wins on these reels.
		var temple = new SlotConfig(Data("TempleGates_config"));
		// K on reels 2 and 4 breaks any line of gates, so only the scatter can pay.
		List<int> stops = StopsShowing(temple, 1, "Gate", "K", "Gate", "K", "Gate");
		Winning[] wins = new SingleLineSlotMachine(temple, null).GetWinningsForStop(stops);
		Assert.DoesNotContain(wins, w => w is WinningLine);
		WinningScatter credits = (WinningScatter)wins.Single(w => w.Payout.Key == "Gate_3");
		Assert.Equal(3, credits.Symbols.Count);
		// Gate_3 pays 2 times the bet: 2 × 500 = 1000.
		Assert.Equal(2 * 500, credits.Payout.GetScaledPayout(500, null).Count);
		// The wheel is a separate winning whose payout is one TempleGatesWheel resource, not
		// credits.
		Resource wheel = wins.Single(w => w.Payout.Key == "Gate_3_Wheel").Payout.GetScaledPayout(500, null);
		Assert.Equal("TempleGatesWheel", wheel.Name);
		Assert.Equal(1, wheel.Count);
	}

	[Fact]
	public void HiLoPaysTheStepReachedAndNeverWinsTheLastCard()
	{
		var hiLo = (HiLoBonusMachine)MachineConfig.CreateBonusConfigBasedOnType("HiLo", Data("ClassicSevens_bonus_config")).CreateMachine(null);

		// Seeding makes the 50 draws repeat on every run.
		SlotRandom.Seed(5);
		for (int i = 0; i < 50; i++)
		{
			// i % 13 runs 0 to 12, so current cycles through card values 2 to 14.
			int current = 2 + i % 13;
			int next;
			bool success = hiLo.GetNextValue(current, HiLoChoice.High, HiLoNextFilter.Normal, out next);
			Assert.InRange(next, 2, 14);
			// A High guess succeeds exactly when the drawn card is strictly higher; a tie loses.
			Assert.Equal(success, next > current);

			// With the Final filter a Lo guess always fails and the drawn card is never below
			// current.
			Assert.False(hiLo.GetNextValue(current, HiLoChoice.Lo, HiLoNextFilter.Final, out next));
			Assert.True(next >= current);
		}
	}
}
