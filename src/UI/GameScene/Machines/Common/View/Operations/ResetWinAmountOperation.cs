/// <summary>
/// Sets the win meter back to zero (entering a bonus or free spins).
/// </summary>
public class ResetWinAmountOperation : MachineViewOperation
{
	public ResetWinAmountOperation(SimpleMachineView view)
		: base(view)
	{
		Skippable = true;
	}

	protected override void OnSkippedOrCompleted()
	{
		View.Root.UI.CurrentSlotMachineUI.ResetWinAmount();
	}
}
