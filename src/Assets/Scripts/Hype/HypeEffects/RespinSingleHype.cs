using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A hype effect for a losing (respinnable) spin, where one of the free spins bet is highlighted and becomes
/// a bonus spin
/// </summary>
public class RespinSingleHype : HypeEffect
{
	public override IEnumerator BeginHype (SlotMachineView view)
	{
		var lockEffect = GetVFX("lock");
		var unlockedEffect = GetVFX("unlocked");
		
		// Find an appropriate reel to stop as the 'free' spin
		int respinReelIndex = -1;
		int fakeReelStop = -1;

		int hintReelIndex = -1;
		if (Result.HypeHint != null && Result.HypeHint.NearHit != null)
		{
			hintReelIndex = Result.HypeHint.NearHit.ReelIndex;
		}
		else if (Result.HypeHint != null && Result.HypeHint.Payout is OrderedLinePayout)
		{
			hintReelIndex = SlotConfig.ReelCount - 1; // Put the easy bonus hint on the last reel
		}
		
		// If no reel has a stop paying no more than the real result, the hype ends here, before
		// any reel has been stopped.
		if( !FindWorseReelStop(out respinReelIndex, out fakeReelStop, hintReelIndex) )
		{
			yield break;
		}
		
		float stopTime = SlotConfig.SpinTimeBetweenEachStop;
		//-- Stop each reel on it's proper place...
		for (int i = 0; i < SlotConfig.ReelCount; ++i)
		{
			var finalPosition = Result.FinalPositions[i];
			if( i == respinReelIndex ) {
				// The respin reel first lands on the fake stop. It is spun again below, and only
				// then does it reach its real position.
				finalPosition = fakeReelStop;
			}
			
			view.Reels[i].CompleteSpinAt(finalPosition, false);
			
			yield return new WaitForSeconds(stopTime);
		}
		
		yield return new WaitForSeconds(0.3f); // Wait for the bounce on the last reel
		
		for (int i = 0; i < SlotConfig.ReelCount; ++i) {
			if( lockEffect != null && i != respinReelIndex ) {
				AttachVFXToReel(lockEffect, view.Reels[i]);
			} else if( unlockedEffect != null && i == respinReelIndex ) {
				AttachVFXToReel(unlockedEffect, view.Reels[i]);
			}
		}
		
		view.Reels[respinReelIndex].StartSpin();
		view.Reels[respinReelIndex].ChangeReelSpeeds(40f);
		//Spin for 2 seconds and then stop...
		yield return new WaitForSeconds(2.0f);
		// This second stop uses the real position, so the reels end up showing
		// Result.FinalPositions.
		view.Reels[respinReelIndex].CompleteSpinAt(Result.FinalPositions[respinReelIndex]);
		
		// Wait until reel's spin has been completed
		bool waiting = true;
		view.Reels[respinReelIndex].OnSpinCompleted += (s,a) => { waiting = false; };
		while (waiting) {
			yield return null;
		}
		
		ClearVFX();
	}
	
	/// <summary>
	/// Returns the first reel and stop, other than the real stop, whose best credit payout is no
	/// higher than the real one. The search starts at the hint reel when one is given, or else at a
	/// random reel, and wraps over all reels.
	/// </summary>
	private bool FindWorseReelStop(out int reelIndex, out int stopIndex, int hintReelIndex = -1) {
		reelIndex = -1;
		stopIndex = -1;
		
		double originalTotalWin = GetHighestPayoutAmount(Machine.GetWinningsForStop(Result.FinalPositions));
		var startingReelIndex = Rand.Next(SlotConfig.Layout.Count);
		if( hintReelIndex >= 0 ) {
			startingReelIndex = hintReelIndex;
		}
		
		for( int i = 0; i < SlotConfig.Layout.Count; ++i ) {
			var realReelIndex = (startingReelIndex + i) % SlotConfig.Layout.Count;
			var reelLayout = SlotConfig.Layout[realReelIndex];
			var finalPositionsCopy = new List<int>(Result.FinalPositions);
			
			var blankIndexes = new List<int>();
			for( int j=0; j<reelLayout.Count; ++j ) {
				if( reelLayout[j].Symbol.Name == "Blank") {
					blankIndexes.Add (j);
				}
			}
			
			// Blank stops, when a reel has any, are preferred as the start, but the loop still
			// wraps through every stop.
			var startingStopIndex = Rand.Next(reelLayout.Count); // Start in a random stop index
			if( blankIndexes.Count > 0 ) {
				startingStopIndex = blankIndexes[Rand.Next(blankIndexes.Count)];
			}
			
			// Loop through all stops in the current reel, checking the number of results
			// as each stop is rolled through
			for( int j=0; j<reelLayout.Count; ++j ) {	
				var realStopIndex = (startingStopIndex + j) % reelLayout.Count;
				if( realStopIndex == Result.FinalPositions[realReelIndex] ) {
					continue;
				}
				finalPositionsCopy[realReelIndex] = realStopIndex;
				var winnings = Machine.GetWinningsForStop(finalPositionsCopy);
				
				// Do a basic check to see if the move was in a worse direction
				// We want to make sure not to accidentally pay out during the simulated
				// a respin
				if( !IsHit && winnings.Length > 0 ) {
					continue;
				}
				
				var totalPayoutAmount = GetHighestPayoutAmount(winnings);
				
				// Equal counts as worse, so on a losing spin a payout of 0 against 0 is accepted.
				if( totalPayoutAmount <= originalTotalWin ) {
					reelIndex = realReelIndex;
					stopIndex = realStopIndex;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only credit payouts count, scaled for a bet of 1.0. Returns the largest, not the sum, and 0
	/// when nothing pays credits.
	/// </summary>
	private double GetHighestPayoutAmount(Winning[] winnings) {
		if( winnings.Length == 0 ) {
			return 0;
		}
		double maxPayoutValue = 0;

		User user = UserManager.Instance.User;
		foreach( var winning in winnings ) {
			if( !winning.Payout.IsCredits ) {
				continue;
			}
			
			double payoutValue = winning.Payout.GetScaledPayout(1.0, user, winning.Multiplier).Count;
			if( payoutValue > maxPayoutValue ) {
				maxPayoutValue = payoutValue;
			}
		}
		return maxPayoutValue;
	}
}
