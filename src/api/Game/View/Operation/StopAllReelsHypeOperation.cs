using System.Collections;

/// <summary>
/// Stops the reels like StopAllReelsOperation, but lets the hype effect rolled for the spin result
/// (HypeManager) decide when each reel stops. Without a hype the reels stop as usual.
/// </summary>
public class StopAllReelsHypeOperation : StopAllReelsOperation
{
	public StopAllReelsHypeOperation(SimpleMachineView view, float secondsBetweenStops = 0.5f) : base(view, secondsBetweenStops)
	{
	}

	protected override IEnumerator Process()
	{
		SimpleHypeEffect hype = new HypeManager().CreateHypeForSpinResults(View.LastSpinResult.Spin.Result, View);
		IEnumerator stops;
		if (hype == null)
		{
			stops = base.Process();
		}
		else
		{
			SetupReelListeners();
			stops = hype.Process();
		}

		while (!IsDone && stops.MoveNext())
		{
			yield return stops.Current;
		}
	}
}
