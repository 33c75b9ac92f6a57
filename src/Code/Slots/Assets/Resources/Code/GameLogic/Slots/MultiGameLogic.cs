/*
 * Runs several single-line machines as one game, sharing one per-machine bet stored on the user.
 * AdjustBet snaps that bet to the level's bet table and steps it, and GetDefaultBet picks the
 * starting amount. Spin spins every machine at the bet, notifies the challenge and piggy-bank
 * managers once per machine, and saves.
 */
using UnityEngine;
using Engine;
using System.Collections.Generic;
using System;

public class MultiGameLogic
{
	public MultiGameLogic(MultiMachineConfig config, List<Engine.SingleLineSlotMachine> machines, UILogic ui)
	{
		MultiMachineConfig = config;
		Machines = machines;
		// Runs before UI is assigned and before any OnBetChange handler can be attached, so it
		// sets the starting bet without notifying anyone.
		AdjustBet(0, GetDefaultBet());

		UI = ui;
	}

	public MultiMachineConfig MultiMachineConfig { get; private set; }
	public List<Engine.SingleLineSlotMachine> Machines { get; private set; }
	public bool AutoSpinning { get; set; }
	private UILogic UI;

	public Action<double, double, bool, bool> OnBetChange {
		get;
		set;
	}

	public bool CanSpin()
	{
		User user = UserManager.Instance.User;
		double singleMachineBet = user.BetAmount;

		// The first machine checks the bet times the machine count: 3 machines at 100 need 300.
		return Machines[0].CanSpin(singleMachineBet * (Machines.Count), user);
	}

	public List<Engine.Spin> Spin()
	{
		UserManager.Instance.LastMachineSpunInSession = MultiMachineConfig.Name;

		List<Engine.Spin> spins = new List<Engine.Spin> ();
		User user = UserManager.Instance.User;

		foreach (SingleLineSlotMachine machine in Machines) {
			spins.Add (machine.Spin (user.BetAmount, user, new SpinOptions ()));
			ChallengeManager.Instance.OnBet (user.BetAmount, null);
			PiggyBankManager.Instance.OnBet (user.BetAmount);
		}
		UI.CurrentSlotMachineUI.SpinBetDoober (5);	// This will update the credits too.

		UserManager.Instance.Save ();

		return spins;
	}

	/// <summary>
	/// Snaps current to the largest table bet not above it, then steps by direction, or jumps to an
	/// end when maxBet is set, and clamps the result. With bets 100, 200, 500 and current 300, the
	/// index is 1, and direction +1 gives 500.
	/// </summary>
	public double AdjustBet(int direction, double current = 0, bool maxBet = false)
	{
		if (current <= 0)
		{
			current = UserManager.Instance.User.BetAmount;
		}

		List<Bet> betsForLevel = GameConfig.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);

		int index = 0;
		for (int i = 0; i < betsForLevel.Count; i++)
		{
			if (betsForLevel[i].BetAmount > current)
			{
				index = i - 1;
				break;
			}
			index = i;
		}

		if (maxBet == true && direction == 1)
		{
			index = betsForLevel.Count - 1;
		}
		else if (maxBet == true && direction == -1)
		{
			index = 0;
		}
		else
		{
			index += direction;
		}

		// When current is below every table bet and no direction is given, the smallest bet is
		// used, unless DefaultMinBet is false and the player is level 1 or lower, in which case
		// the largest bet is used.
		if (index < 0)
		{
			if (direction == 0)
			{
				if (GameConfig.Instance.DefaultMinBet())
				{
					index = 0;
				}
				else
				{
					if (UserManager.Instance.User.Level.LevelNum <= 1)
					{
						index = betsForLevel.Count - 1;
					}
					else
					{
						index = 0;
					}
				}
			}
			else
			{
				index = 0;
			}
		}
		else if (index >= betsForLevel.Count)
		{
			index = betsForLevel.Count - 1;
		}

		bool canIncrease = !(index == betsForLevel.Count - 1);
		bool canDecrease = !(index == 0);

		double bet = betsForLevel[index].BetAmount;
		// Stores the bet on the user and reports the old and new amounts along with which
		// directions remain open.
		UserManager.Instance.User.BetAmount = bet;
		if (OnBetChange != null)
		{
			OnBetChange(current, bet, canDecrease, canIncrease);
		}
		return bet;
	}

	/// <summary>
	/// Below level 5 this is the smallest bet. Otherwise it is the bet closest to 6% of credits,
	/// with earlier entries winning ties. For example, 10,000 credits give a target of 600, and
	/// bets 100, 500, 1000 give 500.
	/// </summary>
	public double GetDefaultBet()
	{
		int level = UserManager.Instance.User.Level.LevelNum;
		int defaultIndex = 0;
		List<Bet> bets = Engine.GameConfig.Instance.GetBetsForLevel(level);
		if (level < 5)
		{
			return bets[defaultIndex].BetAmount;
		}
		defaultIndex = 0;
		// Users level >= 5, start at different bet amount
		double percent = 0.06;
		double betCheck = UserManager.Instance.User.Credits * percent;
		double difference = Math.Abs(betCheck - bets[0].BetAmount);

		for (int a = 0; a < bets.Count; a++)
		{
			double betDifference = Math.Abs(betCheck - bets[a].BetAmount);
			if (betDifference < difference)
			{
				defaultIndex = a;
				difference = betDifference;
			}
		}
		return bets[defaultIndex].BetAmount;
	}
}
