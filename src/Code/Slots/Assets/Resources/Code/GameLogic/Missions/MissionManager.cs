/*
 * Tracks the player's one active slot mission and turns bet, spin, bonus and timer events into
 * progress on a per-mission record in the user's Missions dictionary. StartMission selects the
 * mission and resets its record when needed. The game then feeds OnBet before each spin and
 * OnSpinResult or OnBonusResult after it. CompleteActiveMission marks the record done and
 * completes its stage through StageManager. Limits are spins counted by OnBet and a wall-clock
 * time measured from the first bet, watched by one coroutine held in TimerCoroutine, and listeners
 * learn of progress, limit changes and completion through the events.
 */
using UnityEngine;
using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MissionManager
{
	protected static MissionManager instance = null;
	public static MissionManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MissionManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Raised with the mission, the progress before a change and the progress after it, both
	/// already capped at the goal.
	/// </summary>
	public event Action<Mission, double, double> OnMissionProgress;
	public event Action<Mission, MissionData> OnMissionLimitUpdated;
	public event Action<Mission> OnMissionCompleted;

	public Mission ActiveMission { get; private set; }
	public Mission LastCompletedMission { get; set; }
	/// <summary>
	/// Handle to the running StartMissionTimer coroutine, or null. EnsureTimerRunning starts a
	/// timer only when this is null; StartMission, PauseActiveMission and the coroutine itself
	/// clear it.
	/// </summary>
	protected Coroutine TimerCoroutine;

	protected double LastBet;

	public void StartMission(Mission mission)
	{
		User user = UserManager.Instance.User;
		// The record is rebuilt when it is absent, when it has already failed, or when a limit has
		// run out (e.g. 50 of 50 allowed spins used). An active record still within its limits is
		// reused, so its progress carries over.
		if (!user.Missions.ContainsKey(mission.Key) || user.Missions[mission.Key].Failed || IsReadyToFail(user, mission))
		{
			// Don't reinitialize FreeMaxBet while player is actively playing on it (missions data would be wiped, so player could start playing on the exact same state
			// while progress bar wiped back to 0 - they could go alllllllllll day on the same stage, cheating mission completion. 
			if (!(mission is FreeMaxBetMission) || !user.Missions.ContainsKey(mission.Key))
			{
				InitializeMissionData(mission);
			}
		}

		ActiveMission = mission;

		// The previous mission's timer has to stop here, or it would keep ticking against that
		// mission's record. The next OnBet starts a fresh timer.
		if (TimerCoroutine != null)
		{
			UnityRunner.Instance.StopCoroutine(TimerCoroutine);
			TimerCoroutine = null;
		}
	}

	/// <summary>
	/// Clears the active mission so bet and result events stop counting, and stops the timer. The
	/// stored record and its FirstSpinTime remain, so wall-clock time keeps counting toward the
	/// limit while the mission is paused.
	/// </summary>
	public void PauseActiveMission()
	{
		if (ActiveMission != null)
		{
			ActiveMission = null;
		}

		if (TimerCoroutine != null)
		{
			UnityRunner.Instance.StopCoroutine(TimerCoroutine);
			TimerCoroutine = null;
		}
	}

	protected void InitializeMissionData(Mission mission)
	{
		User user = UserManager.Instance.User;
		// Overwrites any earlier record for this key with zero progress and no spins. It uses
		// DateTime.MinValue as the "no first spin yet" marker that OnBet and IsReadyToFail test
		// for.
		user.Missions[mission.Key] = new MissionData
		{
			Key = mission.Key,
			Goal = mission.Goal,
			Progress = 0,
			Completed = false,
			CompletedTime = DateTime.MinValue,
			Failed = false,
			SpinsCompleted = 0,
			FirstSpinTime = DateTime.MinValue,
			ChainLayout = null,
		};

		// The record is saved at once, so even a read through GetMissionData that creates a record
		// persists it.
		UserManager.Instance.Save();
	}

	/// <summary>
	/// Requires ActiveMission to be set. Completes a mission at most once, and only when
	/// IsReadyToComplete holds. The stage is completed with rewards and saved before
	/// LastCompletedMission is set and OnMissionCompleted fires.
	/// </summary>
	public void CompleteActiveMission()
	{
		User user = UserManager.Instance.User;
		if (user.Missions.ContainsKey(ActiveMission.Key))
		{
			MissionData missionData = user.Missions[ActiveMission.Key];
			if (!missionData.Completed && IsReadyToComplete(user, ActiveMission))
			{
				missionData.Completed = true;
				missionData.CompletedTime = DateTime.Now;

				StageManager.Instance.CompleteStage(ActiveMission.Stage, true);
				UserManager.Instance.Save();

				LastCompletedMission = ActiveMission;

				if (OnMissionCompleted != null)
				{
					OnMissionCompleted(ActiveMission);
				}
			}
		}
	}

	/// <summary>
	/// Lazily creates and saves a record for a mission that has none, so each query method below
	/// can write user data.
	/// </summary>
	public MissionData GetMissionData(User user, Mission mission)
	{
		if (!user.Missions.ContainsKey(mission.Key))
		{
			InitializeMissionData(mission);
		}
		return user.Missions[mission.Key];
	}

	public double GetProgress(User user, Mission mission)
	{
		MissionData data = GetMissionData(user, mission);
		return data.Progress;
	}

	public bool IsReadyToComplete(User user, Mission mission)
	{
		MissionData data = GetMissionData(user, mission);
		// A FreeMaxBetMission also counts as ready once its spin or time limit runs out, so for
		// that type an exhausted limit ends the mission as a completion rather than a failure.
		return (data.Progress >= data.Goal && !data.Completed) || ((mission is FreeMaxBetMission) && IsReadyToFail(user, mission));
	}

	public bool IsCompleted(User user, Mission mission)
	{
		MissionData data = GetMissionData(user, mission);
		return data.Completed;
	}

	public bool IsReadyToFail(User user, Mission mission)
	{
		MissionData data = GetMissionData(user, mission);
		// True once either limit is used up: SpinLimit is above 0 and the spins done reach it, or
		// a nonzero TimeLimit has passed since the first bet. For example, a 5 minute limit with
		// the first spin 6 minutes ago gives true; before any spin the time limit cannot trigger.
		return (mission.SpinLimit > 0 && data.SpinsCompleted >= mission.SpinLimit) || (mission.TimeLimit != TimeSpan.Zero && data.FirstSpinTime != DateTime.MinValue && DateTime.Now - data.FirstSpinTime >= mission.TimeLimit);
	}

	public bool IsFailed(User user, Mission mission)
	{
		MissionData data = GetMissionData(user, mission);
		// Sets Failed on the in-memory record once a limit has run out; this method does not save.
		if (!data.Failed && IsReadyToFail(user, mission))
		{
			data.Failed = true;
		}
		return data.Failed;
	}

	protected void AddProgress(User user, Mission mission, double progressAmount = 1)
	{
		MissionData data = GetMissionData(user, mission);
		if (data.Completed)
		{
			return;
		}

		double prevProgress = data.Progress;
		// Completed records are skipped above and progress is capped at the goal: progress 8, goal
		// 10 and amount 5 give 10, and listeners receive (8, 10).
		data.Progress = Math.Min(data.Progress + progressAmount, data.Goal);

		if (OnMissionProgress != null)
		{
			OnMissionProgress(mission, prevProgress, data.Progress);
		}
	}

	public void OnBet(double bet, string machineName, bool isInFreeSpin, bool isInBonus)
	{
		LastBet = bet;

		// Only bets on the active mission's machine count. FirstSpinTime is set on the first such
		// bet, even in free spins or a bonus, while SpinsCompleted counts only paid spins.
		if (ActiveMission != null && ActiveMission.Machine == machineName)
		{
			AddProgressOnBet(ActiveMission, (double)bet, isInFreeSpin, isInBonus);
			MissionData missionData = GetMissionData(UserManager.Instance.User, ActiveMission);
			if (missionData.FirstSpinTime == DateTime.MinValue)
			{
				missionData.FirstSpinTime = DateTime.Now;
			}

			if (!isInFreeSpin && !isInBonus)
			{
				missionData.SpinsCompleted++;
			}
			UpdateMissionLimit(ActiveMission, missionData);
			// Started here so the countdown is measured from the FirstSpinTime just recorded.
			EnsureTimerRunning(missionData);
		}
	}

	public void EnsureTimerRunning(MissionData missionData)
	{
		// Assumes ActiveMission is set. Missions without a time limit never get a timer, and a
		// running timer is not restarted.
		if (TimerCoroutine == null && ActiveMission.TimeLimit != TimeSpan.Zero)
		{
			TimerCoroutine = UnityRunner.Instance.StartCoroutine(StartMissionTimer(ActiveMission, missionData));
		}
	}

	public void UpdateMissionLimit(Mission mission, MissionData missionData)
	{
		if (OnMissionLimitUpdated != null)
		{
			OnMissionLimitUpdated(mission, missionData);
		}
	}

	protected IEnumerator StartMissionTimer(Mission mission, MissionData missionData)
	{
		User user = UserManager.Instance.User;

		TimeSpan timeElapsed = DateTime.Now - missionData.FirstSpinTime;
		// Polls every 0.1 seconds until the record is completed, becomes ready to complete, or the
		// time limit passes.
		while (!missionData.Completed && !IsReadyToComplete(user, mission) && timeElapsed < mission.TimeLimit)
		{
			yield return new WaitForSeconds(0.1f);

			// Progress on some missions should not be given through many bets, but through passing of time.
			// If it is such a mission, we need to calculate how much time passed and give just that much as progress.
			TimeSpan prevTimeElapsed = timeElapsed;
			timeElapsed = DateTime.Now - missionData.FirstSpinTime;
			// Seconds since the previous tick: elapsed times of 12.0 then 12.1 give 0.1. A
			// time-based mission therefore gains one unit of progress per second overall.
			double delta = (timeElapsed - prevTimeElapsed).TotalSeconds;

			// Time keeping missions
			if (mission is FreeMaxBetMission)
			{
				AddProgress(user, mission, delta);
			}

			UpdateMissionLimit(ActiveMission, missionData);
		}
		// Cleared before the steps below, so a new timer can start while the completion operation
		// is still running.
		TimerCoroutine = null;

		// A FreeMaxBetMission past its limit already satisfies IsReadyToComplete, so it never
		// reaches this failure branch. Other missions are marked failed, and if the machine can
		// still spin, the end-of-mission operation runs, followed by a return to the lobby when
		// the view asks to exit.
		if (!missionData.Completed && !IsReadyToComplete(user, mission) && timeElapsed >= mission.TimeLimit)
		{
			missionData.Failed = true;


			SimpleMachineView machineView = UnityEngine.Object.FindObjectOfType<SimpleMachineView>();
			if (machineView != null && machineView.CanSpin() && !(ActiveMission is FreeMaxBetMission))
			{
				MissionOnCompletionOperation operation = new MissionOnCompletionOperation(machineView, machineView.Root.Logic, UserManager.Instance.User);

				yield return UnityRunner.Instance.StartCoroutine(operation.Execute());

				if (machineView.ShouldExit)
				{
					machineView.Root.UI_OnGotoLobby(this, EventArgs.Empty);
				}
			}
		}
	}

	protected void AddProgressOnBet(Mission mission, double bet, bool isInFreeSpin, bool isInBonus)
	{
		// A SpinMission gains one unit per paid spin; spins in free spins or a bonus do not count.
		if (mission is SpinMission && !isInFreeSpin && !isInBonus)
		{
			AddProgress(UserManager.Instance.User, mission);
		}
		// && binds tighter than ||, so this reads as "FreeMaxBetMission with a spin limit" or
		// "MaxBetMission betting at least the last entry of Bets". With a last entry of 500, a bet
		// of 500 counts and 400 does not.
		if (mission is FreeMaxBetMission && mission.SpinLimit > 0 || mission is MaxBetMission && bet >= mission.Bets.Last().BetAmount)
		{
			if (!isInFreeSpin && !isInBonus)
			{
				AddProgress(UserManager.Instance.User, mission);
			}
		}
	}

	public void OnSpinResult(Engine.Spin spin, SlotConfig config, ISlotMachine machine, bool isInFreeSpin)
	{
		// Only winnings of the resource named "Credits" count toward credit missions.
		double creditsEarned = spin.AllWinnings().SumResource("Credits");

		AddProgressForMissionOnSpinResult(ActiveMission, spin, config, machine, creditsEarned, isInFreeSpin);
	}

	protected void AddProgressForMissionOnSpinResult(Mission activeMission, Engine.Spin spin, SlotConfig config, Engine.ISlotMachine machine, double creditsEarned, bool isInFreeSpin)
	{
		if (activeMission == null || activeMission.Machine != config.Name)
		{
			return;
		}

		if (activeMission is WinCreditsMission && creditsEarned > 0)
		{
			// A credits mission limited to free spins gains here only during free spins. One
			// limited to bonus rounds never gains here and is fed by OnBonusResult instead.
			WinCreditsMission.DuringType during = WinCreditsMission.DuringType.All;
			if (isInFreeSpin)
			{
				during = WinCreditsMission.DuringType.FreeSpin;
			}

			WinCreditsMission winCreditsMission = activeMission as WinCreditsMission;
			if (winCreditsMission.During == WinCreditsMission.DuringType.All || winCreditsMission.During == during)
			{
				AddProgress(UserManager.Instance.User, activeMission, creditsEarned);
			}
		}
		else if (activeMission is CollectSymbolsMission)
		{
			CollectSymbolsMission collectSymbolsMission = activeMission as CollectSymbolsMission;
			int count = 0;
			if (collectSymbolsMission.OnlyOnWin)
			{
				// Each grid position is counted once across all winning lines, so a symbol that
				// sits on two winning paylines adds 1, not 2.
				List<SymbolWithPosition> alreadyCountedSymbols = new List<SymbolWithPosition>();
				foreach (Winning winning in spin.Result.Winnings)
				{
					if (winning is WinningLine)
					{
						foreach (SymbolWithPosition symbolWithPos in (winning as WinningLine).GetWinningPaylineSymbols(true))
						{
							if (symbolWithPos.Symbol.Name == collectSymbolsMission.Symbol && !alreadyCountedSymbols.Exists(prev => prev.x == symbolWithPos.x && prev.y == symbolWithPos.y))
							{
								count++;
								alreadyCountedSymbols.Add(symbolWithPos);
							}
						}
					}
				}
			}
			else
			{
				// Counts every visible cell holding the symbol, but skips cells marked true in the
				// first payline's disabled mask. For example, three matching cells with one of
				// them masked give 2.
				MachineSymbols symbols = spin.Result.MachineSymbols;
				MachineMask mask = config.Paylines[0].DisabledMask;
				for (int reel = 0; reel < symbols.Count; ++reel)
				{
					for (int row = 0; row < symbols[reel].Count; ++row)
					{
						// If masked, but still looking for that symbol.
						if (mask != null && mask.Count > reel && mask[reel].Count > row && mask[reel][row] == true)
						{
							continue;
						}

						if (symbols[reel][row].Name == collectSymbolsMission.Symbol)
						{
							count++;
						}
					}		
				}
			}

			if (count > 0)
			{
				AddProgress(UserManager.Instance.User, activeMission, count);
			}
		}
		else if (activeMission is BreakChainsMission)
		{
			BreakingChainsSlotFeature chainsFeature = machine.GetFeature<BreakingChainsSlotFeature>();
			ChainsDisplayMechanic chainsMechanic = spin.Result.DisplayMechanics.FirstOrDefault(m => m is ChainsDisplayMechanic) as ChainsDisplayMechanic;
			if (chainsFeature != null && chainsFeature.ChainState != null && chainsMechanic != null && chainsMechanic.ChainsToBreak != null)
			{
				MissionData missionData = GetMissionData(UserManager.Instance.User, activeMission);
				// Keeps the feature's current chain state in the mission record, through DeepCopy,
				// before progress is added.
				missionData.ChainLayout = chainsFeature.ChainState.DeepCopy();

				// Progress grows by the number of ChainsToBreak entries in this spin's chains
				// display mechanic.
				AddProgress(UserManager.Instance.User, activeMission, chainsMechanic.ChainsToBreak.Count);
			}
		}
	}

	public void OnBonusResult(double creditsEarned, string machineName)
	{
		if (ActiveMission == null || ActiveMission.Machine != machineName)
		{
			return;
		}

		// Bonus winnings count only for a credits mission on this machine whose During is All or
		// Bonus.
		if (ActiveMission is WinCreditsMission && creditsEarned > 0)
		{
			WinCreditsMission winCreditsMission = ActiveMission as WinCreditsMission;
			if (winCreditsMission.During == WinCreditsMission.DuringType.All || winCreditsMission.During == WinCreditsMission.DuringType.Bonus)
			{
				AddProgress(UserManager.Instance.User, ActiveMission, creditsEarned);
			}
		}
	}
}
