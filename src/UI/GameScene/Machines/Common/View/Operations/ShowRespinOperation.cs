/*
 * Shows respin effects on reels held by locked-reel buffs and removes them when a buff runs out.
 * The static SpawnedObjects holds, for each reel index, the objects spawned for that reel. It
 * outlives single operations, so an effect stays up across several spins. HideRespinOperation
 * destroys everything in it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class ShowRespinOperation : MachineViewOperation
{
    public static List<List<GameObject>> SpawnedObjects = new List<List<GameObject>>();

    public ShowRespinOperation(SimpleMachineView view)
		: base(view)
	{
		Skippable = false;
        SkipBlock = true;
        AutoComplete = true;

        // SpawnedObjects is indexed by reel index, so it is grown to at least Layout.Count entries
        // before Process reads it.
        int addCount = view.Machine.Config.Layout.Count - SpawnedObjects.Count;
        if(addCount > 0)
        {
            for (int i = 0; i < view.Machine.Config.Layout.Count; i++)
            {
                SpawnedObjects.Add(new List<GameObject>());
            }
        }
	}

	protected override IEnumerator Process()
	{
		var config = View.Machine.Config;

        List<int> reelsToClear = new List<int>(); 

        var lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(config.Name, null);

        // Integer division picks the middle row, so 3 visible symbols gives row 1.
        int centerLine = config.VisibleSymbolsPerReel / 2;
		for (int reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++)
		{
			if(lockedReels.Length > 0)
            { 
                LockedReelBuff lockedReel = System.Linq.Enumerable.FirstOrDefault(lockedReels, b => b.ReelIndex == reelIndex);
				if(lockedReel != null)
                {
					if (lockedReel.TurnsRemaining > 0)
                    {
                        // A non-empty entry means the effect is already showing from an earlier
                        // respin, so nothing is spawned twice.
                        if(SpawnedObjects[reelIndex].Count == 0)
                        {
                            // Spawn reel by default
					        GameObject reelPrefab = View.LoadAsset<GameObject>(config.Name + "Animations/VFX_Respin_Reel");
                            GameObject reelObject = Util.InstantiateOnParent(reelPrefab, View.Reels[reelIndex].transform);
                            SpawnedObjects[reelIndex].Add(reelObject);
                            reelObject.transform.localPosition = Vector3.zero;

                            // Create center symbol inside the reel
                            SimpleSymbol symbol = View.Reels[reelIndex].GetSymbolAtIndex(centerLine);
                            // The respin effect is named after the symbol's art asset with the
                            // symbol_ prefix removed. If no such prefab loads, only the reel
                            // effect is shown.
                            string symbolString = config.Name + "Animations/VFX_Respin_" + symbol.Symbol.ArtAsset.Replace("symbol_", string.Empty);
					        GameObject symbolPrefab = View.LoadAsset<GameObject>(symbolString);
                            if(symbolPrefab != null)
                            {
                                GameObject symbolObject = Util.InstantiateOnParent(symbolPrefab, symbol.transform);
                                SpawnedObjects[reelIndex].Add(symbolObject);
                                PlayAudioOnEvent audioEvent = symbolObject.GetComponent<PlayAudioOnEvent>();
                                if(audioEvent != null)
                                {
                                    audioEvent.OnEvent("Respin");
                                }
                            }
                        }
					}

					// A buff at zero turns marks the reel for clearing after the short delay
					// below.
					if (lockedReel.TurnsRemaining == 0)
					{
                        reelsToClear.Add(reelIndex);
					}
				}
			}
		}

        // Delay a bit to give the next stop visual to the next reel
        yield return new WaitForSeconds(0.02f);

        foreach(int reelIndex in reelsToClear)
        {
            foreach(GameObject obj in SpawnedObjects[reelIndex])
            {
                if(obj != null)
                {
                    // Unparenting first removes the object from the hierarchy at once, because
                    // Destroy takes effect only at the end of the frame.
                    obj.transform.parent = null;
                    Object.Destroy(obj);
                }
            }
            // The list is emptied, not removed, so a later respin on this reel can spawn effects
            // again.
            SpawnedObjects[reelIndex].Clear();
        }
    }
}

/// <summary>
/// Skippable step that, when skipped or completed, destroys the respin effects on all reels and
/// empties each list while keeping its slot.
/// </summary>
public class HideRespinOperation : MachineViewOperation
{
    public HideRespinOperation(SimpleMachineView view)
        : base(view)
    {
        Skippable = true;
    }
 
    protected override void OnSkippedOrCompleted()
    {
        foreach (var list in ShowRespinOperation.SpawnedObjects)
        {
            foreach(var obj in list)
            {
                if(obj != null)
                {
                    obj.transform.parent = null;
                    Object.Destroy(obj);
                }
            }
            list.Clear();
        }
    }
}
