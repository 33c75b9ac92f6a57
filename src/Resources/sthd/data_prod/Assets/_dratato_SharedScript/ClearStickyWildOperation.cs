/*
 * Clears sticky wilds through the view's StickyWildsFeatureView, but only on a secondary machine
 * whose config sets StickyPattern to "Wilds". On other machines it does nothing and AutoComplete
 * finishes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine.Util;
using Engine;

public class ClearStickyWildOperation : MachineViewOperation
{
    public ClearStickyWildOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
		if (View.IsSecondaryMachine() && View.Machine.Config.StickyPattern == "Wilds")
		{  
			var stickyWilds = View.GetComponent<StickyWildsFeatureView>();
			if(stickyWilds == null)
			{
				// A missing view script counts as a setup error and throws.
				throw new Exception("Machine supports StickyWilds but machine doesnt have script attached to the view");
			}
			stickyWilds.ClearStickyWilds ();
            Complete(); 
		}
		yield break;
    }
}
