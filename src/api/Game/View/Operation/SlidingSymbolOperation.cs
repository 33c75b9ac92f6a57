/*
 * Each UXData timing is used where it is positive, else its default. After the shift delay, a
 * Shift starts on each reel with a nonzero shift. The operation ends when every completion
 * callback has counted its slide off.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// After the reels stop, slides each reel by its position shift (symbols move one row per step) and completes
/// when every slide is done. Timing from UXConfig (ShiftDelay, ShiftStepDelay, ShiftSymbolSpeed).
/// </summary>
public class SlidingSymbolOperation : MachineViewOperation
{
	private const float DefaultShiftDelay = 0.2f;
	private const float DefaultShiftStepDelay = 0.2f;
	private const float DefaultShiftSymbolSpeed = 0.1f;

	public SlidingSymbolOperation(SimpleMachineView view, IList<int> positionShifts) : base(view)
	{
		Skippable = false;
		PositionShifts = positionShifts;
	}

	private IList<int> PositionShifts { get; set; }

	protected override IEnumerator Process()
	{
		float shiftDelay = DefaultShiftDelay;
		float stepDelay = DefaultShiftStepDelay;
		float symbolSpeed = DefaultShiftSymbolSpeed;
		if (View.UXData != null)
		{
			if (View.UXData.ShiftDelay > 0f)
			{
				shiftDelay = View.UXData.ShiftDelay;
			}

			if (View.UXData.ShiftStepDelay > 0f)
			{
				stepDelay = View.UXData.ShiftStepDelay;
			}

			if (View.UXData.ShiftSymbolSpeed > 0f)
			{
				symbolSpeed = View.UXData.ShiftSymbolSpeed;
			}
		}

		yield return new WaitForSeconds(shiftDelay);

		int slidesRunning = 0;
		// Reels without a shift entry, and shifts without a reel, are ignored.
		for (int reelIndex = 0; reelIndex < View.Reels.Count && reelIndex < PositionShifts.Count; reelIndex++)
		{
			if (PositionShifts[reelIndex] == 0)
			{
				continue;
			}

			slidesRunning++;
			// Each callback decrements the captured counter that the loop below polls. For
			// example, shifts [0, 2, -1] start two slides and leave the count at 2.
			View.Reels[reelIndex].Shift(PositionShifts[reelIndex], reelIndex, View, stepDelay, symbolSpeed, () => slidesRunning--);
		}

		if (slidesRunning > 0)
		{
			// The sound plays only if at least one reel moves.
			View.Root.Sound.Play(Sound.Features);
		}

		while (slidesRunning > 0)
		{
			yield return null;
		}
	}
}
