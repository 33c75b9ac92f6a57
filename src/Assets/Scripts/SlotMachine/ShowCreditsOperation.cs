/*
 * Sends the user's credit balance to the slot machine UI in one step, either as a timed manual
 * count or as a normal update that may be instant.
 */
using System.Collections;
using UnityEngine;

public class ShowCreditsOperation : MachineViewOperation
{
	public bool Instant { get; set; }

	private float ManualTime { get; set; }

	private double SpecificAmount { get; set; }

	public ShowCreditsOperation(SimpleMachineView view, float manualTime = 0f, double specificAmount = 0.0)
		: base(view)
	{
		ManualTime = manualTime;
		SpecificAmount = specificAmount;
	}

	protected override IEnumerator Process()
	{
		if (ManualTime > 0f)
		{
			// A positive SpecificAmount replaces the user's balance as the target value.
			View.Root.UI.CurrentSlotMachineUI.UpdateCreditsManual((SpecificAmount > 0.0) ? SpecificAmount : UserManager.Instance.User.Credits, ManualTime, isSpeedBased: false);
		}
		else
		{
			View.Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, Instant);
		}
		yield break;
	}
}
