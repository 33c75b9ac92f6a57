using System.Collections;
using Engine;

/// <summary>
/// A wild burst while the reels spin: the machine's WildBurstFeatureView plays its burst transition, and as
/// each reel stops the cells the burst made wild show the wild symbol.
/// </summary>
public class ShowWildBurstOperation : MachineViewOperation
{
	public ShowWildBurstOperation(SimpleMachineView view, WildBurstDisplayMechanic mechanic) : base(view)
	{
		Skippable = false;
		AutoComplete = false;
		Mechanic = mechanic;
	}

	private WildBurstDisplayMechanic Mechanic { get; set; }
	private SimpleTransition Transition { get; set; }

	protected override IEnumerator Process()
	{
		if (Mechanic == null || Mechanic.WildPositions == null || Mechanic.WildPositions.Count == 0)
		{
			Complete();
			yield break;
		}

		foreach (SimpleReelView reel in View.Reels)
		{
			reel.OnReelStopped += OnReelStopped;
		}

		WildBurstFeatureView burst = View.GetComponent<WildBurstFeatureView>();
		Transition = burst != null ? burst.BurstTransition : null;
		if (Transition == null || Transition.Steps == null || Transition.Steps.Count == 0)
		{
			Complete();
			yield break;
		}

		Transition.gameObject.SetActive(true);
		Transition.OnComplete += OnBurstComplete;
		Transition.Trigger();
	}

	private void OnBurstComplete()
	{
		Transition.OnComplete -= OnBurstComplete;
		Transition.gameObject.SetActive(false);
		Complete();
	}

	private void OnReelStopped(SimpleReelView reel)
	{
		reel.OnReelStopped -= OnReelStopped;

		int reelIndex = View.Reels.IndexOf(reel);
		foreach (Point2 position in Mechanic.WildPositions)
		{
			if (position.x == reelIndex)
			{
				reel.SetSymbolAtIndex(position.y, Mechanic.WildSymbol);
			}
		}
	}
}
