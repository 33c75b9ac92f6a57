using System.Collections;
using Engine;

/// <summary>
/// After a base-game spin, offers the rate-app dialog when the win is large enough (UILogic.TryRateAppFlow
/// decides by the win in bets); autospin stops while it is up.
/// </summary>
public class RateAppOnSpinResultOperation : MachineViewOperation
{
	public RateAppOnSpinResultOperation(SimpleMachineView view, User user)
		: base(view)
	{
	}

	protected override IEnumerator Process()
	{
		Spin spin = View.LastSpinResult.Spin;
		if (!View.LastSpinResult.IsPrimaryMachine || spin.BetAmount <= 0.0)
		{
			yield break;
		}

		if (View.Root.UI.TryRateAppFlow(spin.GetCreditsAwarded() / spin.BetAmount))
		{
			View.Root.StopAutospin();
		}
	}
}
