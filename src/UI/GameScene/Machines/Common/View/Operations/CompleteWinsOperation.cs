/// <summary>
/// Finishes the win meter rollup at once.
/// </summary>
public class CompleteWinsOperation : MachineViewOperation
{
	public CompleteWinsOperation(SimpleMachineView view)
		: base(view)
	{
		Skippable = true;
	}

	protected override void OnSkippedOrCompleted()
	{
		View.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
	}
}
