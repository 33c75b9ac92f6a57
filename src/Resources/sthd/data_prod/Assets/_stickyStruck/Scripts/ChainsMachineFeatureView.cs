/*
 * Shows chain graphics over reel symbols. Once the machine view reports init, it reads the chain
 * layout and spawns one chain prefab, chosen by chain count, at each cell whose count is above
 * zero. Chains are tracked in a list and in a map keyed "reel:symbol". BreakChain uses the map to
 * replace a cell's chain with its lower level, play a break transition and repeat the break on
 * SharedViews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

public class ChainsMachineFeatureView : MonoBehaviour
{
    public GameObject[] ChainLevelPrefabs;
    public SimpleTransition BreakGeneric;
    public SimpleTransition BreakFinal;
    public AudioClip BreakAudio;
    /// <summary>
    /// These views copy this view's breaks, but they are called with no callback, so they neither
    /// play transitions nor pass the break on.
    /// </summary>
    public ChainsMachineFeatureView[] SharedViews;

    private SimpleMachineView MachineView { get; set; }
    private List<GameObject> SpawnedInstances { get; set; }
    private Dictionary<string, GameObject> InstanceMap { get; set; }

    void Start()
    {
        MachineView = GetComponent<SimpleMachineView>();
        
        if (MachineView == null)
        {
            Debug.LogError("Failed to initialize Chains Mechanic because the machine view couldnt be found");
            return;
        }

        // add behavior
        MachineView.SubscribeToInit( () =>
        {
            // Init runs only if the machine has this feature with a chain state; otherwise nothing
            // spawns and the lists stay null.
            var chainFeature = MachineView.Machine.GetFeature<BreakingChainsSlotFeature>();
            if(chainFeature != null && chainFeature.ChainState != null)
            {
                Init(chainFeature.ChainState);
            }
        });  
    }

    protected void Init(ChainLayout layout)
    {
        if(layout == null) return;

        SpawnedInstances = new List<GameObject> ();
        InstanceMap = new Dictionary<string, GameObject>();

        for(int i = 0; i < layout.Width; i++)
        {
            var reel = MachineView.Reels[i];
            for(int j = 0; j < layout.Height; j++)
            {
                // Grid is indexed by reel, then row. For example, Grid[2][1] = 3 spawns a level-3
                // chain on reel 2, row 1.
                int chainCount = layout.Grid[i][j];
                
                if(chainCount > 0)
                {
                    SpawnChain(i, j, chainCount);
                }
            }
        }
    }
    
    /// <summary>
    /// Breaks the chain from this reel.
    /// </summary>
    /// <param name="reelIndex">Reel index, 0 based</param>
    /// <param name="newChainCount">The new chain count following the break.</param>
    public void BreakChain(int reelIndex, int symbolIndex, int newChainCount, Action onComplete)
    {
        if(MachineView == null) return;

        // see if there is anything to destroy, there might not be if we are updating
        // from a predict state because these wont be spawned
        var key = reelIndex + ":" + symbolIndex;
        // With no chain at this cell, nothing is destroyed or spawned, even for a count above
        // zero, but the callback still runs.
        if(!InstanceMap.ContainsKey(key))
        {
            if(onComplete != null)
            {
                onComplete();
            }

            return;
        }

        // destroy the previous chain
        var prevChain = InstanceMap[key];
        SpawnedInstances.Remove(prevChain);
        InstanceMap.Remove(key); 
        Destroy(prevChain);

        // pick the correct transition
        // the set may be null
        var snap = BreakGeneric;
        // A count of zero gets BreakFinal; any other count, such as 2 going to 1, gets
        // BreakGeneric.
        if(newChainCount == 0)
            snap = BreakFinal;

        // Only a call that carries a callback spawns the snap. Each snap destroys itself when it
        // ends and is never kept in SpawnedInstances.
        if(snap != null && onComplete != null)
        {
            // spawn the snap 
            var snapInstance = SpawnPrefab(reelIndex, symbolIndex, snap.gameObject);
            snap =  snapInstance.GetComponent<SimpleTransition>();

            // destroy it after this
            snap.OnComplete += () =>
            {
                Destroy(snapInstance);
            };

            snap.Trigger();
        }

        // spawn the new chain
        SpawnChain(reelIndex, symbolIndex, newChainCount);

        // Passing a null callback to shared views keeps views that list each other from calling
        // back and forth without end.
        if(onComplete != null)
        {
            onComplete();

            foreach(var v in SharedViews)
            {
                if(v != null)
                    v.BreakChain(reelIndex, symbolIndex, newChainCount, null);
            }
        }
    }


    public void PlayBreakChainAudio()
    {
        if (BreakAudio != null)
        {
            SlotsAudioManager.Instance.Play(BreakAudio);
        }
    }

    private void SpawnChain(int reelIndex, int symbolIndex, int chainCount)
    {
        if(chainCount == 0) return;

        // chain count is 1 based, index is 0 based
        // ie; 1 == index 0
        var chainIndex = chainCount - 1;

        // check the vfx is valid
        if(chainIndex >= ChainLevelPrefabs.Length)
        {
            // A count past the prefab array, such as 4 with three prefabs, is logged and leaves
            // the cell empty.
            Debug.LogError("ChainLayout contains a level " + chainCount + " chain but ChainLevelPrefabs only contains up to " + ChainLevelPrefabs.Length);
            return;
        }

        var baseVfx = ChainLevelPrefabs[chainIndex];
        var chainInstance = SpawnPrefab(reelIndex, symbolIndex, baseVfx);

        var key = reelIndex + ":" + symbolIndex;
        SpawnedInstances.Add(chainInstance);
        // The indexer replaces any earlier entry for this cell.
        InstanceMap[key] = chainInstance;
    }

    private GameObject SpawnPrefab(int reelIndex, int symbolIndex, GameObject prefab)
    {
        var reel = MachineView.Reels[reelIndex];
        // Each instance is parented to the reel's symbol holder and given the symbol's local
        // position, so it sits on that cell.
        var instance = Util.InstantiateOnParent(prefab, reel.SymbolHolder.transform);
        var symbolView = reel.GetSymbolAtIndex(symbolIndex);

        if (symbolView == null)
        {
            // With no symbol at that index, the instance is kept but stays where instantiation put
            // it.
            Debug.LogWarning("ChainsMachineFeatureView::SpawnPrefab - symbolView is null at index: " + symbolIndex + "!!!");
        }
        else
        {
            instance.transform.localPosition = symbolView.transform.localPosition;
        }
        
        return instance;
    }

    private void OnDestroy()
    {
        if(SpawnedInstances == null) return;
        
        foreach(var instance in SpawnedInstances)
        {
            Destroy(instance);
        }
    }



}
