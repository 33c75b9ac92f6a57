using System.Collections;

/// <summary>
/// Clears the last spin's win display before the next spin: paylines and their text, symbol tints, and the
/// win meter (Delayed: the meter keeps the old win for a moment, then clears; the hourly machine's meter is kept).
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
		if (ui is HourlyMachineSpecificUI)
		{
			// the hourly meter adds up the whole session: HourlyBonusMachineRoot clears it when a session starts
			// and shows it as the session's total in the spin stats
			yield break;
		}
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
