using System.Collections;

/// <summary>
/// After a progressive jackpot win: the won tier starts again from its seed, and the jackpot display goes
/// back in place and resumes updating. Completes when the display is back.
/// </summary>
public class ResetProgressiveJackpotOperation : MachineViewOperation
{
	public ResetProgressiveJackpotOperation(SimpleMachineView view, string jackpotTier)
		: base(view)
	{
		Skippable = false;
		SkipBlock = true;
		AutoComplete = false;
		JackpotTier = jackpotTier;
	}

	private string JackpotTier { get; set; }

	protected override IEnumerator Process()
	{
		UserManager.Instance.User.ResetJackpot(Config.Name, JackpotTier);
		View.Root.UI.CurrentSlotMachineUI.ResetProgressiveJackpotWin(Complete);
		yield break;
	}
}
