/*
 * Resets flush effect state by emptying the caller's final spawn data list. It then destroys each
 * non-null effect object in the caller's instance list and empties that list too. It runs in one
 * step and cannot be skipped.
 */
using UnityEngine;
using System.Collections;
using Engine.Util;
using System.Collections.Generic;
using Engine;

public class ClearFlushVFXOperation : MachineViewOperation
{
    public ClearFlushVFXOperation(SimpleMachineView view, List<GameObject> flushVFXInstances, List<FlushSpawnDatum> finalFlushSpawnData) : base(view)
    {
        Skippable = false;
        FlushVFXInstances = flushVFXInstances;
        FinalFlushSpawnData = finalFlushSpawnData;
    }

    private List<GameObject> FlushVFXInstances { get; set; }
    private List<FlushSpawnDatum> FinalFlushSpawnData { get; set; }

    protected override IEnumerator Process()
    {

        // This list is not null-checked, so the caller must supply it.
        FinalFlushSpawnData.Clear();

        if (FlushVFXInstances != null)
        {
            for (int i = 0; i < FlushVFXInstances.Count; i++)
            {
                var vfx = FlushVFXInstances[i];
                if(vfx != null)
                {
                    GameObject.Destroy(vfx);
                }
            }
            FlushVFXInstances.Clear();
        } 
        Complete();
        yield break;
    }    
}
