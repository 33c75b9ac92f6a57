/// <summary>
/// Finishes the machine UI's pending credit update once this skippable operation is skipped or
/// completed.
/// </summary>
public class CompleteCreditsOperation : MachineViewOperation
{
	public CompleteCreditsOperation(SimpleMachineView view)
		: base(view)
	{
		Skippable = true;
	}

	protected override void OnSkippedOrCompleted()
	{
		View.Root.UI.CurrentSlotMachineUI.CompleteUpdateCredits();
	}
}
