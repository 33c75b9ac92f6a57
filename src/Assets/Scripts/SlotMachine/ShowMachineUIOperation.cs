/*
 * Shows or hides the current slot machine UI object when this skippable operation is skipped or
 * completed, and does nothing if no UI is found.
 */
using UnityEngine;

public class ShowMachineUIOperation : MachineOperation
{
	private bool Visible { get; set; }

	public ShowMachineUIOperation(bool visible)
	{
		Skippable = true;
		Visible = visible;
	}

	protected override void OnSkippedOrCompleted()
	{
		UILogic uI = Object.FindObjectOfType<UILogic>();
		if (!(uI == null) && !(uI.CurrentSlotMachineUI == null))
		{
			uI.CurrentSlotMachineUI.gameObject.SetActive(Visible);
		}
	}
}
