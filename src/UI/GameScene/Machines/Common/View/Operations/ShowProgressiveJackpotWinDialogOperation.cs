/*
 * Opens the progressive jackpot win dialog and holds the operation queue until the dialog calls
 * back.
 */
using System.Collections;

public class ShowProgressiveJackpotWinDialogOperation : MachineViewOperation
{
    public ShowProgressiveJackpotWinDialogOperation(SimpleMachineView view)
        : base(view)
    {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = false;
    }

    protected override IEnumerator Process()
    {
        if (View != null && View.Root != null && View.Root.UI != null &&
            View.Root.UI.CurrentSlotMachineUI != null)
        {
            // Complete is passed as the callback, so with AutoComplete off the operation ends only
            // when the dialog reports it is done.
            View.Root.UI.CurrentSlotMachineUI.ShowProgressiveJackpotWin(Complete);
        }
        else
        {
            // Without a slot machine UI there is no dialog to wait for, so the operation finishes
            // at once.
            Complete();
        }        

        yield break;
    }
}
