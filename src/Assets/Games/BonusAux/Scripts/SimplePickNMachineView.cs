/*
 * Runs the pick-N bonus as one queued sequence: DoSpin pushes every step onto OperationQueue and
 * only then executes it, so all lambdas run later, in push order. The win total is read once when
 * the spin arrives and is used by both the win display and the exit. The selected list is created
 * per spin and shared by the queued Select calls and the dimming step, filling up as they run.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// The pick-N bonus: all prize items light up, then the N the engine picked are selected one by one, the
/// others go dark, and the bonus pays and exits.
/// </summary>
public class SimplePickNMachineView : SimpleMachineFeature
{
	public List<PickNBonusItem> Items = new List<PickNBonusItem>();
	public float SelectDelay = 0.8f;
	public float TimeToWaitAfterPicks = 1.5f;

	private double m_totalWinnings;

	public override void DoSpin(FeatureActionResult spin)
	{
		gameObject.SetActive(true);
		m_totalWinnings = spin.Spin.GetCreditsAwarded();

		List<PickNBonusItem> selected = new List<PickNBonusItem>();
		OperationQueue.Push(new LambdaOperation(() => Items.ForEach(item => item.Activate())));
		foreach (Winning winning in spin.Spin.Result.Winnings)
		{
			// Gives each queued lambda its own Winning rather than the loop variable.
			Winning captured = winning;
			OperationQueue.Push(new WaitOperation(SelectDelay, false));
			OperationQueue.Push(new LambdaOperation(() => Select(captured, selected)));
		}
		// Filters when it runs, after every queued Select, so only the items actually picked stay
		// lit.
		OperationQueue.Push(new LambdaOperation(() => Items.Where(item => !selected.Contains(item)).ToList().ForEach(item => item.Deactivate())));
		OperationQueue.Push(new WaitOperation(TimeToWaitAfterPicks));

		OperationQueue.Push(new LambdaOperation(UpdateWinUI));
		OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus", true)));
		OperationQueue.Push(new LambdaOperation(() => FinalizeExitBonus(m_totalWinnings, true)));
		OperationQueue.Execute(false);
	}

	private void Select(Winning winning, List<PickNBonusItem> selected)
	{
		// Matches items by the award name or, without an award, by the payout's reward type. If no
		// unpicked item matches, the first unpicked item is taken instead. Once all items are
		// picked, the winning selects nothing.
		string resource = winning.Award != null ? winning.Award.Name : winning.Payout.RewardType;
		PickNBonusItem item = Items.FirstOrDefault(i => !selected.Contains(i) && i.ResourceName == resource)
		                      ?? Items.FirstOrDefault(i => !selected.Contains(i));
		if (item != null)
		{
			item.Select();
			selected.Add(item);
		}
	}

	private void UpdateWinUI()
	{
		// Without a slot machine UI the rollup sound and win display are skipped, but the exit
		// steps still run.
		if (Root.UI == null || Root.UI.CurrentSlotMachineUI == null)
		{
			return;
		}
		Root.Sound.Play(Sound.CreditsRollup);
		Root.UI.CurrentSlotMachineUI.WinAmount = m_totalWinnings;
		Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 2.0f, false);
		Root.UI.CurrentSlotMachineUI.UpdateWinManual(m_totalWinnings, false);
	}
}
