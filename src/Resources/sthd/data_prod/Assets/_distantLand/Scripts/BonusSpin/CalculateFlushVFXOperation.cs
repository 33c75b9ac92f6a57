/*
 * Collects the flush effect spawn data from every flush result of the last spin into one list. It
 * hands that list, with the caller's final list, to a FlushVFXComponent that filters by
 * overlapping height. It cannot be skipped, and with a null spin it completes at once.
 */
using UnityEngine;
using System.Collections;
using Engine.Util;
using System.Collections.Generic;
using Engine;

public class CalculateFlushVFXOperation : MachineViewOperation
    {

    public CalculateFlushVFXOperation(SimpleMachineView view, Spin lastSpin, List<FlushSpawnDatum> finalFlushSpawnData) : base(view)
    {
        Skippable = false;
        LastSpin = lastSpin;
        UnfilteredFlushSpawnData = new List<FlushSpawnDatum>();
        FinalFlushSpawnData = finalFlushSpawnData;
        FlushVFXHelper = new FlushVFXComponent();
    }
    private Spin LastSpin { get; set; }
    private List<FlushSpawnDatum> UnfilteredFlushSpawnData { get; set; }
    private List<FlushSpawnDatum> FinalFlushSpawnData { get; set; }
    private FlushVFXComponent FlushVFXHelper { get; set; }
    
    protected override IEnumerator Process()
    {
	    if (LastSpin == null)
	     {
		     Complete();
		     yield break;
	     }
	    
        foreach(var result in LastSpin.Result.FlushVFXResults)
        {
            foreach (var datum in result.FlushSpawnData)
            {
                UnfilteredFlushSpawnData.Add(datum);
            }
        }
        // There is no Complete call here because AutoComplete is still on, so Execute completes
        // the operation once Process returns.
        FlushVFXHelper.FilterOverlappingHeightSpawnData(UnfilteredFlushSpawnData, FinalFlushSpawnData);
        
    }
}
