using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// Rolls the HUD win meter up to the spin's win. A specific amount is one part of the spin's win (a jackpot,
/// or what was won besides it) and is added to the meter; the whole win is added too in free spins and
/// locked-reel respins (delta), else it replaces the meter. A manual time sets how long the rollup takes.
/// </summary>
public class ShowWinsOperation : MachineViewOperation
{
	public ShowWinsOperation(SimpleMachineView view, float manualTime = 0f, double specificAmount = 0.0, bool instant = false, bool delta = false, bool runInBackground = false)
		: base(view)
	{
		Skippable = true;
		RunInBackground = runInBackground;
		ManualTime = manualTime;
		SpecificAmount = specificAmount;
		Instant = instant;
		Delta = delta;
	}

	private float ManualTime { get; set; }
	private double SpecificAmount { get; set; }
	private bool Instant { get; set; }
	private bool Delta { get; set; }

	protected override IEnumerator Process()
	{
		BaseMachineSpecificUI ui = View.Root.UI.CurrentSlotMachineUI;
		double amount = SpecificAmount > 0.0 ? SpecificAmount : View.LastSpinResult.Spin.GetCreditsAwarded();
		bool delta = Delta || SpecificAmount > 0.0 || IsWinDelta();

		if (ManualTime > 0f && !Instant)
		{
			ui.UpdateWinManual(amount, delta, false, ManualTime);
			yield return new WaitForSeconds(ManualTime);
		}
		else
		{
			ui.UpdateWin(amount, delta, Instant);
		}
	}

	protected override void OnSkippedOrCompleted()
	{
		if (WasSkipped)
		{
			View.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
		}
	}

	private bool IsWinDelta()
	{
		if (!View.LastSpinResult.IsPrimaryMachine)
		{
			return true;
		}

		foreach (LockedReelBuff lockedReel in UserManager.Instance.User.BuffManager.GetLockedReels(Config.Name, null))
		{
			if (lockedReel.TurnsRemaining < lockedReel.TotalTurns - 1)
			{
				return true;
			}
		}

		return false;
	}
}
