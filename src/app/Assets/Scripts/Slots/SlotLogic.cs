using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

// The game rules behind a SimpleMachineRoot: the primary machine and its secondary (free-spin and bonus)
// machines, the bet, and which machine plays next. The engine's machines charge the spin and pay the wins
// into the User; a secondary machine plays while the player holds its bet resource.
public class SlotLogic
{
	public SlotLogic(SimpleMachineRoot root, SlotConfig config, List<MachineConfig> secondaryConfigs)
	{
		Root = root;
		Config = config;
		PrimaryMachine = config.CreateMachine(root.CFStateContainer);
		SecondaryMachines = secondaryConfigs.Select(c => c.CreateMachine(root.CFStateContainer)).ToList();
		CurrentMachine = PrimaryMachine;
	}

	public SlotConfig Config { get; private set; }

	public ISlotMachine PrimaryMachine { get; private set; }

	public List<ISlotMachine> SecondaryMachines { get; private set; }

	public ISlotMachine CurrentMachine { get; private set; }

	/// <summary>Spins of the primary machine cost nothing (free max-bet missions, the hourly bonus machine).</summary>
	public bool FreeSpin { get; set; }

	public Action<double, double, bool, bool> OnBetChange { get; set; }

	private SimpleMachineRoot Root { get; set; }

	public bool IsInFreeSpin()
	{
		return CurrentMachine != PrimaryMachine && CurrentMachine.GetMachineIdentifier() == MachineConfig.MACHINE_TYPE_FREE_SPIN;
	}

	public bool CanSpin()
	{
		User user = UserManager.Instance.User;
		if (FreeSpin && CurrentMachine == PrimaryMachine)
		{
			return true;
		}

		return CurrentMachine.CanSpin(user.BetAmount, user);
	}

	public FeatureActionResult Spin()
	{
		UserManager userManager = UserManager.Instance;
		User user = userManager.User;
		ISlotMachine machine = CurrentMachine;

		userManager.LastMachineSpunInSession = Config.Name;

		var options = new SpinOptions
		{
			FreeSpin = FreeSpin,
			ExpMultiplier = userManager.GetExpMultiplier(Config.Name)
		};

		var result = new FeatureActionResult
		{
			Spin = machine.Spin(user.BetAmount, user, options),
			PrimaryMachine = PrimaryMachine,
			PreviousMachine = machine
		};

		ISlotMachine next = SelectNextMachine(user);
		if (next != machine)
		{
			CurrentMachine = next;
			result.ChangedMachine = next;

			if (next == PrimaryMachine)
			{
				Root.ReturningToPrimary();
			}
		}

		return result;
	}

	// A secondary machine keeps playing while the player holds its bet resource (free spins, a bonus award);
	// from the primary machine the first secondary whose resource the spin granted takes over.
	private ISlotMachine SelectNextMachine(User user)
	{
		if (CurrentMachine != PrimaryMachine && HoldsBetResource(CurrentMachine, user))
		{
			return CurrentMachine;
		}

		foreach (ISlotMachine secondary in SecondaryMachines)
		{
			if (secondary != null && HoldsBetResource(secondary, user))
			{
				return secondary;
			}
		}

		return PrimaryMachine;
	}

	private static bool HoldsBetResource(ISlotMachine machine, User user)
	{
		return user.GetResource(machine.GetBetResourceName()).Count > 0;
	}

	// direction -1/0/1 steps down/keeps/steps up the bet; with maxBet, 1 picks the highest bet and -1 the lowest.
	public double AdjustBet(int direction, double current = 0, bool maxBet = false)
	{
		User user = UserManager.Instance.User;
		if (current <= 0)
		{
			current = user.BetAmount;
		}

		List<Bet> bets = PrimaryMachine.GetBetsForLevel(user.Level.LevelNum);
		if (bets == null || bets.Count == 0)
		{
			bets = GameConfig.Instance.GetBetsForLevel(user.Level.LevelNum);
		}

		int index = 0;
		for (int i = 0; i < bets.Count; i++)
		{
			if (bets[i].BetAmount > current)
			{
				index = i - 1;
				break;
			}

			index = i;
		}

		if (maxBet && direction == 1)
		{
			index = bets.Count - 1;
		}
		else if (maxBet && direction == -1)
		{
			index = 0;
		}
		else
		{
			index += direction;
		}

		if (index < 0)
		{
			// On entering a machine without a usable bet: the minimum, or the maximum for a level 1 player.
			bool startHigh = direction == 0 && !GameConfig.Instance.DefaultMinBet() && user.Level.LevelNum <= 1;
			index = startHigh ? bets.Count - 1 : 0;
		}
		else if (index >= bets.Count)
		{
			index = bets.Count - 1;
		}

		double bet = bets[index].BetAmount;
		user.BetAmount = bet;

		if (OnBetChange != null)
		{
			OnBetChange(current, bet, index != 0, index != bets.Count - 1);
		}

		return bet;
	}
}
