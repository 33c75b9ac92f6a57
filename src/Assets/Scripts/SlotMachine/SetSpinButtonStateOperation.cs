/// <summary>
/// Sets the spin button: the state it keeps showing on the following spins (null for the plain default
/// state; e.g. "freespin"), the free-spin count text, and whether it can be pressed.
/// </summary>
public class SetSpinButtonStateOperation : MachineOperation
{
	public SetSpinButtonStateOperation(SimpleMachineFeature feature, string stateOverride, string freeSpinText, bool enabled)
	{
		Feature = feature;
		StateOverride = stateOverride;
		FreeSpinText = freeSpinText;
		Enabled = enabled;
	}

	private SimpleMachineFeature Feature { get; set; }
	private string StateOverride { get; set; }
	private string FreeSpinText { get; set; }
	private bool Enabled { get; set; }

	protected override void OnSkippedOrCompleted()
	{
		Feature.Root.ButtonStateOverride = StateOverride;

		BaseMachineSpecificUI ui = Feature.Root.UI.CurrentSlotMachineUI;
		ui.SetSpinButtonState(string.IsNullOrEmpty(StateOverride) ? BaseMachineSpecificUI.SPIN_BUTTON_STATE_DEFAULT : StateOverride, FreeSpinText);
		if (ui.SpinButton != null)
		{
			ui.SpinButton.enabled = Enabled;
		}
	}
}
