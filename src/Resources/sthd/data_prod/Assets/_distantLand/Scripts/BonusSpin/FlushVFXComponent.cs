/*
 * Finds vertical runs of a configured flush symbol on the reels and spawns a VFX prefab over each
 * run. FillVerticalGrid scans the visible symbols and returns one FlushSpawnDatum per run;
 * FilterOverlappingHeightSpawnData merges more data into that list while dropping any entry whose
 * X and Y are already present. TrySpawnFlushSymbols then instantiates, on one reel, the prefab for
 * each datum on that reel and appends it to a list the caller owns. The component holds no state,
 * so every list is passed in and out.
 */
using UnityEngine;
using Engine.Util;
using System.Collections.Generic;
using System.Linq;
using Engine;
using System;

public class FlushVFXComponent
{
   public FlushVFXComponent()
    {
        
    }
    public void TrySpawnFlushSymbols(SimpleMachineView view, SimpleReelView reelView, List<FlushSpawnDatum> finalFlushSpawnData, List<GameObject> FlushVFXInstances)
    {
        // Position of this reel in the view; only data whose X equals it are spawned here.
        int reelIndex = view.Reels.IndexOf(reelView);
        float FlushVfxZ = -5;
        if (finalFlushSpawnData != null)
        {    
            foreach(var datum in finalFlushSpawnData)
            {
                if(reelIndex == datum.X)
                {
                    GameObject prefab;
                    // The asset path joins machine name, symbol name and size, so Height 3 and
                    // Width 1 end in VFX_Flush_<symbol>_3x1.
                    var baseAnimationLocation = view.Machine.Config.Name + "Animations/VFX_Flush_" + datum.Symbol.Name + "_" + datum.Height + "x" + datum.Width;
                    prefab = view.LoadAsset<GameObject>(baseAnimationLocation);
                    // The symbol at datum.Y is the run's first index as FillVerticalGrid records
                    // it, and it gives the spawn position.
                    var bottomSymbol = reelView.GetSymbolAtIndex(datum.Y).gameObject.transform;
                    if (prefab != null)
                    {
                        // A null instance list means nothing is instantiated for this datum.
                        if (FlushVFXInstances != null)
	                    {
                            var instance = Util.InstantiateOnParent(prefab, view.Reels[reelIndex].transform);
                            // Reel-local position copies that symbol's x and y, with z set to -5.
                            instance.transform.localPosition = new Vector3(bottomSymbol.localPosition.x, bottomSymbol.localPosition.y, FlushVfxZ);
                            FlushVFXInstances.Add(instance);
	                    }            
                    }
                    else
                    {
                        Debug.LogWarning("Flush symbol data is specified in config but VFX is not found: " + baseAnimationLocation);
                    }
                }
            } 
        }       
    }

    public List<FlushSpawnDatum> FilterOverlappingHeightSpawnData(List<FlushSpawnDatum> unfilteredFlushSpawnData, List<FlushSpawnDatum> finalFlushSpawnData)
    {
        // An incoming datum is added only when no datum already in finalFlushSpawnData, including
        // ones added earlier in this loop, has the same X and Y; the list is changed in place and
        // returned.
        foreach (var spawnDataToInsert in unfilteredFlushSpawnData)
        {
            bool isDuplicate = true;
            foreach (var existingData in finalFlushSpawnData)
            {
                if (spawnDataToInsert.X == existingData.X && spawnDataToInsert.Y == existingData.Y)
                {
                    isDuplicate = false;
                    break;
                }
            }
            if (isDuplicate)
            {
                finalFlushSpawnData.Add(spawnDataToInsert);
            }
        }
        return finalFlushSpawnData;
    }
    

    public List<FlushSpawnDatum> FillVerticalGrid(FlushVFXConfig flushConfig, List<SimpleReelView> reelsOfMachineSymbols, int visibleSymbolsPerReel, Payline payline)
    {
        int reelNum = reelsOfMachineSymbols.Count;
        List<FlushSpawnDatum> finalFlushSpawnData = new List<FlushSpawnDatum>();
        for(int reelIndex = 0; reelIndex < reelNum; reelIndex++)
        {
            if(flushConfig.ExcludedReels.Contains(reelIndex))
            {
                continue;
            }
            int firstConsecutiveSymbolIndex = -1;
            int consecutiveSymbolCount = 0;
            SimpleReelView reelView = reelsOfMachineSymbols[reelIndex];
            // A run counts cells whose symbol matches flushConfig.Symbol and whose DisabledMask
            // value is false; any other cell resets the count and start index.
            for(int symbolIndex = 0; symbolIndex < visibleSymbolsPerReel; symbolIndex++)
            {
                if(flushConfig.Symbol.Name == reelView.GetSymbolAtIndex(symbolIndex).SymbolName && !payline.DisabledMask[reelIndex][symbolIndex])
                {
                    consecutiveSymbolCount++;
                    if(firstConsecutiveSymbolIndex < 0)
                    {
                        firstConsecutiveSymbolIndex = symbolIndex;
                    }
                    // Equality, not greater-or-equal, so a run adds one datum when it reaches
                    // Height, anchored at its first index: with Height 2 and matches at 0, 1, 2,
                    // one datum at Y 0 is added and index 2 adds nothing. Width is only stored in
                    // the datum.
                    if (consecutiveSymbolCount == flushConfig.Height)
                    {
                        finalFlushSpawnData.Add(new FlushSpawnDatum(flushConfig.Symbol, reelIndex, firstConsecutiveSymbolIndex, flushConfig.Height, flushConfig.Width));
                    }
                }
                else
                {
                    consecutiveSymbolCount = 0;
                    firstConsecutiveSymbolIndex = -1;
                }
            }
        }
        return finalFlushSpawnData;
    }

    
}
