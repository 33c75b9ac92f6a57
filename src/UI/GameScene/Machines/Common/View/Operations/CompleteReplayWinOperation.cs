/// <summary>
/// Skippable step that, once skipped or completed, has the slot machine UI finish its win update.
/// </summary>
public class CompleteReplayWinOperation : MachineViewOperation
{
    public CompleteReplayWinOperation(SimpleMachineView view)
        : base(view)
    {
        Skippable = true;
    }

    protected override void OnSkippedOrCompleted()
    {
        View.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
    }
}
