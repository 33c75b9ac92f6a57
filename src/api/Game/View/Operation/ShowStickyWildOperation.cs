using System.Collections;

/// <summary>
/// On a sticky-wilds machine, has the StickyWildsFeatureView place the stuck wilds on each reel as it stops
/// in the coming spin.
/// </summary>
public class ShowStickyWildOperation : MachineViewOperation
{
	public ShowStickyWildOperation(SimpleMachineView view) : base(view)
	{
		Skippable = false;
	}

	protected override IEnumerator Process()
	{
		if (Config.StickyPattern != "Wilds")
		{
			yield break;
		}

		StickyWildsFeatureView stickyWilds = View.GetComponent<StickyWildsFeatureView>();
		if (stickyWilds != null)
		{
			stickyWilds.Init();
		}
	}
}
