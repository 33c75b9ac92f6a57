using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

/// <summary>The slot rules on the game's machine data: line and scatter wins, what a spin charges and pays, free spins, Hi-Lo.</summary>
public class SlotRulesTests
{
	public SlotRulesTests()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "src", "Assets", "Resources")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		EngineHost.ResourcesPath = Path.Combine(dir, "src", "Assets", "Resources");
		GameConfig.Instance.LoadConfig(new MemoryStream(Resources.Load<TextAsset>("Game").bytes));
	}

	private static Stream Data(string name)
	{
		return new MemoryStream(Resources.Load<TextAsset>(name).bytes);
	}

	private static User NewUser()
	{
		User user = new User();
		user.EnsureSetup("test-device");
		user.SetupNewUser(true);
		user.Credits = 10000000;
		return user;
	}

	/// <summary>For each reel, a stop that shows the named symbol on the given row.</summary>
	private static List<int> StopsShowing(SlotConfig config, int row, params string[] symbols)
	{
		var stops = new List<int>();
		for (int reel = 0; reel < config.ReelCount; reel++)
		{
			WeightedReelLayout strip = config.Layout[reel];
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
		Assert.Equal(new[] { 0, 1, 2 }, line.Symbols.Select(s => s.x));
		Assert.All(line.Symbols, s => Assert.Equal(1, s.y));
		Assert.Equal(200 * 100, line.Payout.GetScaledPayout(100, null, line.Multiplier).Count);

		// A wild stands in for the middle seven and doubles the line.
		WinningLine wild = (WinningLine)Assert.Single(machine.GetWinningsForStop(StopsShowing(classic, 1, "Seven", "Wild", "Seven")));
		Assert.Equal("Seven_3", wild.Payout.Key);
		Assert.Equal(2, wild.Multiplier);

		// Three gates anywhere pay credits and start the temple wheel; no line wins on these reels.
		var temple = new SlotConfig(Data("TempleGates_config"));
		List<int> stops = StopsShowing(temple, 1, "Gate", "K", "Gate", "K", "Gate");
		Winning[] wins = new SingleLineSlotMachine(temple, null).GetWinningsForStop(stops);
		Assert.DoesNotContain(wins, w => w is WinningLine);
		WinningScatter credits = (WinningScatter)wins.Single(w => w.Payout.Key == "Gate_3");
		Assert.Equal(3, credits.Symbols.Count);
		Assert.Equal(2 * 500, credits.Payout.GetScaledPayout(500, null).Count);
		Resource wheel = wins.Single(w => w.Payout.Key == "Gate_3_Wheel").Payout.GetScaledPayout(500, null);
		Assert.Equal("TempleGatesWheel", wheel.Name);
		Assert.Equal(1, wheel.Count);
	}

	[Fact]
	public void SpinChargesTheBetAndPaysEveryWinIntoTheUser()
	{
		var machine = new SingleLineSlotMachine(new SlotConfig(Data("TempleGates_config")), null);
		User user = NewUser();
		SlotRandom.Seed(11);

		double paid = 0;
		double won = 0;
		Spin winning = null;
		for (int i = 0; i < 200 && winning == null; i++)
		{
			double before = user.Credits;
			Spin spin = machine.Spin(500, user, new SpinOptions());
			Assert.Equal("Credits", spin.Result.SpinCost.Name);
			Assert.Equal(-500, spin.Result.SpinCost.Count);
			Assert.Equal(before - 500 + spin.GetCreditsAwarded(), user.Credits, 6);
			Assert.Equal(5, spin.Result.FinalPositions.Count);
			paid += 500;
			won += spin.GetCreditsAwarded();
			if (spin.Result.Winnings.Any(w => w is WinningLine && !(w is WinningProgressiveJackpot)))
			{
				winning = spin;
			}
		}

		Assert.NotNull(winning);
		foreach (Winning win in winning.Result.Winnings.Where(w => w.Award != null && !(w is WinningProgressiveJackpot)))
		{
			Resource scaled = win.Payout.GetScaledPayout(500, user, win.Multiplier, winning.SpinOptions);
			Assert.Equal(scaled.Count * (scaled.Name == "Credits" ? 1 + winning.Result.ReplayCount : 1), win.Award.Count, 6);
		}
		Assert.True(user.GetResource("TempleGates_SpinCount").Count > 0);
		Assert.True(user.Exp > 0);
	}

	[Fact]
	public void GatesStartTheWheelWhichAwardsFreeSpinsThatCostNoCredits()
	{
		var state = new CrossFeatureStateContainer();
		ISlotMachine main = new SlotConfig(Data("TempleGates_config")).CreateMachine(state);
		ISlotMachine wheel = MachineConfig.CreateBonusConfigBasedOnType("PreFSWheel", Data("TempleGates_wheel_config")).CreateMachine(state);
		ISlotMachine freeSpins = new SlotConfig(Data("TempleGates_freespin_config")).CreateMachine(state);
		User user = NewUser();
		SlotRandom.Seed(3);

		Assert.False(wheel.CanSpin(500, user));
		int spins = 0;
		while (user.GetResource("TempleGatesWheel").Count == 0 && spins++ < 3000)
		{
			main.Spin(500, user, new SpinOptions());
		}
		double entries = user.GetResource("TempleGatesWheel").Count;
		Assert.True(entries >= 1);
		Assert.Equal(MachineConfig.MACHINE_TYPE_BONUS, wheel.GetMachineIdentifier());
		Assert.True(wheel.CanSpin(500, user));

		var result = (PreFSWheelBonusResult)wheel.Spin(500, user, new SpinOptions()).Result;
		Assert.Equal(0, user.GetResource("TempleGatesWheel").Count);
		Assert.Equal(entries, result.Selected.Count);
		Assert.Empty(result.PreviouslyEliminated);
		Assert.Equal(8, user.GetResource("TempleGatesFreeSpins").Count);
		Assert.Equal(result.Selected.Sum(s => s.BetMultiplier), state.GetState<DynamicScatterCFState>().ScatterValue);

		double credits = user.Credits;
		Spin free = freeSpins.Spin(500, user, new SpinOptions());
		Assert.Equal(MachineConfig.MACHINE_TYPE_FREE_SPIN, freeSpins.GetMachineIdentifier());
		Assert.Equal("TempleGatesFreeSpins", free.Result.SpinCost.Name);
		Assert.Equal(7, user.GetResource("TempleGatesFreeSpins").Count);
		Assert.Equal(credits + free.GetCreditsAwarded(), user.Credits, 6);
	}

	[Fact]
	public void HiLoPaysTheStepReachedAndNeverWinsTheLastCard()
	{
		var hiLo = (HiLoBonusMachine)MachineConfig.CreateBonusConfigBasedOnType("HiLo", Data("ClassicSevens_bonus_config")).CreateMachine(null);
		Assert.Equal(7, hiLo.GetTotalPicks());
		Assert.Equal(7, hiLo.GetTotalPicks(null));
		Assert.Equal(4 * 250, hiLo.GetReward(2, 250));
		Assert.Equal(60 * 250, hiLo.GetReward(9, 250));
		Assert.Equal(HiLoChoice.High, HiLoChoice.Hi);
		Assert.Equal(HiLoNextFilter.LastStep, HiLoNextFilter.Final);

		SlotRandom.Seed(5);
		for (int i = 0; i < 50; i++)
		{
			int current = 2 + i % 13;
			int next;
			bool success = hiLo.GetNextValue(current, HiLoChoice.High, HiLoNextFilter.Normal, out next);
			Assert.InRange(next, 2, 14);
			Assert.Equal(success, next > current);

			Assert.False(hiLo.GetNextValue(current, HiLoChoice.Lo, HiLoNextFilter.Final, out next));
			Assert.True(next >= current);
		}
	}
}
