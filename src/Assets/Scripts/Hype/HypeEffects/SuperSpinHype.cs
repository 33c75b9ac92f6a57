using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A hype effect for an initial super spin, where all reels have odd reel indexes super spinning
/// </summary>
public class SuperSpinHype : HypeEffect
{
	public override IEnumerator BeginHype (SlotMachineView view)
	{
		var startEffect = GetVFX("onstart");
		var reelStartEffect = GetVFX("reelonstart");
		var landReelEffect = GetVFX("reelland");
		
		if( startEffect != null ) {
			AttachMachineVFX (startEffect, view);
		}
		
		for (int i = 0; i < SlotConfig.ReelCount; ++i) {
			if (i % 2 == 1) {
				view.Reels[i].CancelSpinAnimation();
				view.Reels[i].StartSpin(20f, false);
				view.Reels[i].ChangeReelSpeeds(20f);
			} else {
				view.Reels[i].ChangeReelSpeeds (40f);
			}
			
			AttachVFXToReel(reelStartEffect, view.Reels[i]);
		}
		
		//-- Now wait a few seconds to let the super spin do it's thing
		yield return new WaitForSeconds(4.0f);
		
		//-- Now nicely stop each reel at it's position
		for (int i = 0; i < SlotConfig.ReelCount; ++i)
		{
			//-- Stop each reel on it's proper place...
			view.Reels[i].CompleteSpinAt(Result.FinalPositions[i], false);
			AttachVFXToReel(landReelEffect, view.Reels[i]);
			
			//-- We give just a little extra time...
			yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
		}
		
		ClearVFX();
	}
}
