using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A hype effect for losing respinnable spins, where the user gets a 100% respin
/// </summary>
public class RespinAllHype : HypeEffect
{
	public override IEnumerator BeginHype (SlotMachineView view)
	{
		var landReelEffect = GetVFX("reelland");
		var respinStartEffect = GetVFX("respinstart");
		var uiEffect = GetVFX("UI");
		
		// Use a fake simulation to find the loss stop for the visual preview
		var lossStop = FindCompleteLossStop();
		
		float stopTime = SlotConfig.SpinTimeBetweenEachStop;
		//-- Stop each reel on it's proper place...
		for (int i = 0; i < SlotConfig.ReelCount; ++i)
		{
			var finalPosition = lossStop[i];
			view.Reels[i].CompleteSpinAt(finalPosition, false);
			
			yield return new WaitForSeconds(stopTime);
		}
		
		var slotMachineUI = view.UI.CurrentSlotMachineUI;
		if( slotMachineUI != null ) {
			var bottomUI = slotMachineUI.transform.Find("Anchor (LowerCenter)/BottomUI");
			if( bottomUI != null ) {
				AttachVFXToParent(uiEffect, bottomUI);
			}
		}
		
		//-- We give just a little extra time...
		yield return new WaitForSeconds(0.4f);
		
		AttachMachineVFX(respinStartEffect, view);
		
		view.StartSpinningAllReels();
		yield return new WaitForSeconds(2.0f);
		for (int i = 0; i < SlotConfig.ReelCount; ++i)
		{
			//-- Stop each reel on it's proper place...
			var finalPosition = Result.FinalPositions[i];
			view.Reels[i].CompleteSpinAt(finalPosition, false);
			yield return new WaitForSeconds(stopTime / 2);
			
			AttachVFXToReel(landReelEffect, view.Reels[i]);
			yield return new WaitForSeconds(stopTime / 2);
			
		}
		
		//-- Wait for the last bit of reel bounce...
		yield return new WaitForSeconds(1.0f);
		
		ClearVFX();
	}

	// Rolls random stops until one without any winnings is found, giving up after 100 tries
	private List<int> FindCompleteLossStop() {
		int attempts = 0;
		var stops = new List<int>(SlotConfig.ReelCount);
		for( int i=0; i<SlotConfig.ReelCount; ++i ) {
			stops.Add(0);
		}
		
		for( ; attempts < 100; ++attempts ) {
			for( int i=0; i<SlotConfig.ReelCount; ++i ) {
				stops[i] = Rand.Next(SlotConfig.Layout[i].Count);
			}
			var winnings = Machine.GetWinningsForStop(stops);
			if( winnings.Length == 0 ) {
				return stops;
			}
		}
		return stops;
	}
}
