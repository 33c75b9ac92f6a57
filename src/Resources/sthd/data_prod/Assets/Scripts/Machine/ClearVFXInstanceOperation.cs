/*
 * Destroys each non-null effect object in a list the caller supplies, then empties that same list,
 * so the caller's list ends up empty. It cannot be skipped and finishes in one step.
 */
using UnityEngine;
using System.Collections;
using Engine.Util;
using System.Collections.Generic;
using Engine;

public class ClearVFXInstanceOperation : MachineViewOperation
    {
        public ClearVFXInstanceOperation(SimpleMachineView view, List<GameObject> VFXs) : base(view)
        {
            Skippable = false;
            VFXInstances = VFXs; 
            
        }

        private List<GameObject> VFXInstances { get; set; }


        protected override IEnumerator Process()
        {

            if (VFXInstances != null)
            {
                for (int i = 0; i < VFXInstances.Count; i++)
                {
                    var vfx = VFXInstances[i];
                    // Null entries are passed over, including objects Unity has already destroyed,
                    // which compare equal to null.
                    if(vfx != null)
                    {
                        GameObject.Destroy(vfx);
                    }
                }
                VFXInstances.Clear();
            } 
            Complete();
            yield break;
        }    
    }
