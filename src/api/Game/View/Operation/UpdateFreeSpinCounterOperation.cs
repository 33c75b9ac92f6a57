/*
 * Reads the user's count of the machine's bet resource and hands it to the view's free-spin
 * counter, then yields one frame; it can be skipped.
 */
using System.Collections;

using System.Collections.Generic;


using Assets.SlotMachineLogic;
using Engine;
using UnityEngine;

public class UpdateFreeSpinCounterOperation : MachineViewOperation
{
	public UpdateFreeSpinCounterOperation( SimpleMachineView view ) : base( view )
	{
		Skippable = true;
	}
	
	private UILogic UI { get; set; }
	private tk2dTextMesh FreeSpinCounter { get; set; }
	
	protected override IEnumerator Process()
	{
		// The bet resource count serves as the number of free spins left, cast to int before
		// display.
		int freespinsRemaining = (int)UserManager.Instance.User.GetResource( View.Machine.Config.BetResource ).Count;
		View.UpdateFreespinCount( freespinsRemaining );
		yield return null;
	}
}
