using System.Collections;

/// <summary>
/// Clears the last spin's win display before the next spin: paylines and their text, symbol tints, and the
/// win meter (Delayed: the meter keeps the old win for a moment, then clears).
/// </summary>
public class HideWinsOperation : MachineViewOperation
{
	public HideWinsOperation(SimpleMachineView view)
		: base(view)
	{
		Skippable = true;
	}

	public bool Delayed { get; set; }

	protected override IEnumerator Process()
	{
		if (View.Paylines != null)
		{
			View.Paylines.HideAllLines();
		}

		View.UpdatePaylineText(string.Empty);
		View.KillSymbolTintTweens();

		BaseMachineSpecificUI ui = View.Root.UI.CurrentSlotMachineUI;
		if (Delayed)
		{
			ui.FlashWin();
		}
		else
		{
			ui.ResetWinAmount();
		}

		yield break;
	}
}
