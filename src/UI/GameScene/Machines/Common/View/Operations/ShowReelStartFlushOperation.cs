/*
 * Before the reels start, builds flush VFX spawn data for every configured flush and spawns the
 * effects on each reel. Spawn data is merged without duplicates and filtered for overlapping
 * heights into the caller's FinalFlushSpawnData. Spawned objects go into the caller's
 * FlushVFXInstances, so both lists carry the results back.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using Engine.Util;
using UnityEngine;

public class ShowReelStartFlushOperation : MachineViewOperation
{
    public ShowReelStartFlushOperation(SimpleMachineView view, List<GameObject> flushVFXInstances, List<FlushSpawnDatum> finalFlushSpawnData)
        : base(view)
    {
        Skippable = false;
        UnfilteredFlushSpawnData = new List<FlushSpawnDatum>();
        FinalFlushSpawnData = finalFlushSpawnData;
        FlushVFXInstances = flushVFXInstances;
        FlushVFXHelper = new FlushVFXComponent();
    }

    private List<FlushSpawnDatum> UnfilteredFlushSpawnData{ get; set; }
    private List<FlushSpawnDatum> FinalFlushSpawnData{ get; set; }
    private List<GameObject> FlushVFXInstances{ get; set; }
    private FlushVFXComponent FlushVFXHelper{ get; set; }

    protected override IEnumerator Process()
    {
        // With no flush configs there is nothing to spawn, so the operation finishes immediately.
        if (View.Machine.Config.FlushVFXConfigs == null)
        {
            Complete();
            yield break;            
        }

        MachineSymbols visibleSymbols = new MachineSymbols();

        // Gather the spawn data of every flush VFX config, without duplicates
        foreach (FlushVFXConfig flushConfig in Config.FlushVFXConfigs)
        {
            // Each config's grid is built from the current reels, the visible rows per reel and
            // the first payline.
            List<FlushSpawnDatum> rawFlushSpawnData = FlushVFXHelper.FillVerticalGrid(flushConfig, View.Reels, View.Machine.Config.VisibleSymbolsPerReel, View.Machine.Config.Paylines[0]);
            foreach(FlushSpawnDatum datum in rawFlushSpawnData)
            {
                if(!UnfilteredFlushSpawnData.Contains(datum))
                {
                    UnfilteredFlushSpawnData.Add(datum);
                }
            }            
        }

        // The filter reads the merged list and writes into FinalFlushSpawnData, and the spawn loop
        // below uses that list for every reel.
        FlushVFXHelper.FilterOverlappingHeightSpawnData(UnfilteredFlushSpawnData, FinalFlushSpawnData);        

        // Spawn the flush symbols on each reel.
        foreach (SimpleReelView reel in View.Reels)
        {
            FlushVFXHelper.TrySpawnFlushSymbols(View, reel, FinalFlushSpawnData, FlushVFXInstances); 
        }       
    }
}
