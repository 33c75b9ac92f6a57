/*
 * Plays the chain-breaking animation for the last spin. It reads the positions to break from the
 * spin's chain display mechanic and looks up each position's count in the feature's chain grid. It
 * then waits for every break callback before completing. If the spin has no chain mechanic, or the
 * feature or its state is missing, it ends without calling Complete.
 */
using System.Collections;
using System.Linq;
using Engine;
using UnityEngine;

public class ShowBreakChainOperation : MachineViewOperation
{
	public ShowBreakChainOperation(SimpleMachineView view) : base(view)
	{
		Skippable = false;
	}

	protected override IEnumerator Process()
	{
		ChainsDisplayMechanic chainMechanic = View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault((DisplayMechanic m) => m is ChainsDisplayMechanic) as ChainsDisplayMechanic;
		if (chainMechanic == null || chainMechanic.ChainsToBreak == null)
		{
			yield break;
		}
		BreakingChainsSlotFeature chainFeature = View.Machine.GetFeature<BreakingChainsSlotFeature>();
		if (chainFeature != null && chainFeature.ChainState != null)
		{
			ChainLayout chainState = chainFeature.ChainState;
			ChainsMachineFeatureView chains = View.GetComponent<ChainsMachineFeatureView>();
			if (chains == null)
			{
				Debug.LogError("Machine supports ChainsMachineFeature but machine doesnt have script attached to the view");
				yield break;
			}
			int chainsToBreak = chainMechanic.ChainsToBreak.Count;
			if (chainsToBreak > 0)
			{
				chains.PlayBreakChainAudio();
			}
			{
				foreach (Point2 point in chainMechanic.ChainsToBreak)
				{
					// Point2 x selects the reel and y the symbol row in the chain grid.
					int reelIndex = (int)point.x;
					int symbolIndex = (int)point.y;
					int newChainCount = chainState.Grid[reelIndex][symbolIndex];
					chains.BreakChain(reelIndex, symbolIndex, newChainCount, delegate
					{
						chainsToBreak--;
					});
				}
				// The counter starts at the number of positions and each BreakChain callback
				// lowers it, so 3 breaks need 3 callbacks before Complete runs.
				while (chainsToBreak > 0)
				{
					yield return null;
				}
				Complete();
				yield break;
			}
		}
	}
}
