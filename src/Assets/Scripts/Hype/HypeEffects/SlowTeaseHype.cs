using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A hype effect for slow teasing a single reel's stop
/// </summary>
public class SlowTeaseHype : HypeEffect
{
	public override IEnumerator BeginHype (SlotMachineView view)
	{
		var lockEffect = GetVFX("lock");
		var unlockedEffect = GetVFX("unlocked");
		
		// Pick a random reel to be slow
		var randomReel = Rand.Next(SlotConfig.ReelCount);
		// A near-hit hint overrides the random pick.
		if( Result.HypeHint != null && Result.HypeHint.NearHit != null ) {
			randomReel = Result.HypeHint.NearHit.ReelIndex;		
		} else if( Result.HypeHint != null && Result.HypeHint.Payout is OrderedLinePayout ) {
			randomReel = SlotConfig.ReelCount-1; // Put the easy bonus hint on the last reel
		}
		
		
		// The slow reel is skipped here, so it keeps spinning while the others stop one by one.
		for (int i=0; i < SlotConfig.ReelCount; ++i) {
			
			if( i == randomReel ) {
				continue;
			}
			
			view.Reels[i].CompleteSpinAt(Result.FinalPositions[i],false);
			AttachVFXToReel(lockEffect, view.Reels[i]);
			
			yield return new WaitForSeconds (SlotConfig.SpinTimeBetweenEachStop);
		}
		AttachVFXToReel(unlockedEffect, view.Reels[randomReel]);
		
		view.Reels[randomReel].ShowSpinningSymbols(false); // Stops showing spinning symbols
		view.Reels[randomReel].ChangeReelSpeeds(2);
		yield return new WaitForSeconds (0.5f);
		
		// Wait a random amount between 2 and 6 seconds (adding time here)
		var randomWaitTime = Rand.Next(5);
		// Rand.Next(5) gives 0 to 4, so this wait is 2 to 6 seconds, on top of the 0.5 seconds
		// above.
		yield return new WaitForSeconds (2.0f + randomWaitTime);
		
		view.Reels[randomReel].CompleteSpinAt(Result.FinalPositions[randomReel],false);
		
		// Wait until reel's spin has been completed
		bool waiting = true;
		view.Reels[randomReel].OnSpinCompleted += (s,a) => { waiting = false; };
		while (waiting) {
			yield return null;
		}
		
		view.Reels[randomReel].ShowSpinningSymbols (true); // Put spinning symbols back
		
		ClearVFX();
	}
}
