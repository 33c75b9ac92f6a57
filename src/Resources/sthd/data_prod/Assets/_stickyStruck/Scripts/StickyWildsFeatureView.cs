/*
 * Shows sticky wild graphics on reels as they stop, driven by the user's active StickySymbolBuff
 * entries, and removes them on clear. Start finds the SimpleMachineView on the same object,
 * creates the tracking lists and, for the ReelCover pattern, overlays each reel whose symbols are
 * all wild. Init subscribes OnReelStopped to every reel; the handler unsubscribes itself after one
 * call, so Init has to run again before the next spin for it to fire. StickyWildPoints records
 * cells that already hold a sticky prefab and drives the hiding passes, while ClearStickyWilds
 * destroys every instance, resets the lists and clears the buffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;


public class StickyWildsFeatureView : MonoBehaviour
{
     public GameObject StickyWildReelOverlay;
     public GameObject StickyWildSymbol;
     /// <summary>
     /// Z for reel overlays; sticky symbol prefabs use a fixed -1 instead.
     /// </summary>
     public float WildZCoord = -5;

    private SimpleMachineView MachineView { get; set; }
    private List<Point2> StickyWildPoints { get; set; }
    private List<GameObject> StickyWildOverlayGraphics { get; set; }
    private List<GameObject> StickyWildSymbols { get; set; }
    private List<int> ReelIndexesToOverlay { get; set; }
    private int ReelIndexToOverlay { get; set; }


    void Start()
    {
        MachineView = GetComponent<SimpleMachineView>();
        StickyWildSymbols = new List<GameObject>();
        StickyWildPoints = new List<Point2>();
        StickyWildOverlayGraphics = new List<GameObject>();
        StickyWildSymbols = new List<GameObject>();
        ReelIndexesToOverlay = new List<int>();
        
        if (MachineView == null)
        {
            Debug.LogError("Failed to initialize Sticky Wilds Mechanic because the machine view couldnt be found");
            return;
        }

        // Plain string compare against the config; other patterns skip overlay setup.
        if(MachineView.Machine.Config.StickyClearPattern == "ReelCover")
        {
            if (StickyWildReelOverlay != null) 
            {
                ApplyReelCoverBeforeSpin();
            }
            else
            {
                Debug.LogError("ReelCover stickyPattern is specified but StickyWildReelOverlay is not linked in machine prefab");
                return;
            }
        }
    } 

    public void Init()
    {
        // Needs Start to have set MachineView; subscribing twice before a stop makes the handler
        // run twice for that reel.
        for (int i = 0; i < MachineView.Reels.Count; i++)   
        {
            MachineView.Reels[i].OnReelStopped += OnReelStopped;
        }
    }


    private void ApplyReelCoverBeforeSpin()
    {
        
        if(MachineView.Machine.Config.StickyClearPattern == "ReelCover")
        {
            for (int reelIndex = 0; reelIndex < MachineView.Reels.Count; reelIndex++)
            {
                var wildCount = 0;
                // Every entry in ReelSymbols is counted, and the reel is covered only when all are
                // wild; an empty list also passes, since 0 equals 0.
                var reelSymbols = MachineView.Reels[reelIndex].ReelSymbols;
                for (int symbolIndex = 0; symbolIndex < reelSymbols.Count; symbolIndex++)
                {
                    if (reelSymbols[symbolIndex].Symbol.IsWild())
                    {
                        wildCount++;
                    }
                }
                if (wildCount == reelSymbols.Count)
                {
                    ReelIndexesToOverlay.Add(reelIndex);
                    var prefab = Util.InstantiateOnParent(StickyWildReelOverlay, MachineView.Reels[reelIndex].transform);
                    // Centered on the reel at WildZCoord.
                    prefab.transform.localPosition = new Vector3(0, 0, WildZCoord);
                    StickyWildOverlayGraphics.Add(prefab);
                }
            }
        }
    }

    public void OnReelStopped(SimpleReelView reel)
    {
        var reelIndex = MachineView.Reels.IndexOf(reel);
        // One-shot subscription, removed before any other work, so the throw below still leaves it
        // removed.
        MachineView.Reels[reelIndex].OnReelStopped -= OnReelStopped;
        if (StickyWildSymbol != null)
        {
            // Reactivates every visible symbol first, so only current sticky cells are hidden
            // again by the pass at the end.
            reel.SetAllVisibleSymbolsActive(true);   
            foreach (var currentSticky in UserManager.Instance.User.BuffManager.ActiveBuffs)
            {
                // Exact type match, so subclasses of StickySymbolBuff are ignored.
                if(currentSticky.GetType() == typeof(StickySymbolBuff))
                {
                    var actualCurrentSticky = ((StickySymbolBuff)currentSticky);
                    if (reelIndex == actualCurrentSticky.X)
                    {
                        // Skips cells already in StickyWildPoints, so a buff seen on an earlier
                        // stop adds no second prefab.
                        if(StickyWildPoints.FirstOrDefault(p => p.x == actualCurrentSticky.X && p.y == actualCurrentSticky.Y) == null)

                        {
                            // An overlaid reel has all its visible symbols hidden instead of
                            // getting a per-cell prefab; this branch records no point, so it
                            // repeats for each matching buff.
                            if (ReelIndexesToOverlay.Contains(reelIndex))
                            {
                                BlankOutOverlayReel(reel);
                            }
                            else
                            {
                                CreatePrefabAt(actualCurrentSticky.X, actualCurrentSticky.Y, reel);
                            }
                        }
                    }
                }
            }
            // Hides the symbol under every recorded point on this reel, both new points and those
            // from earlier stops.
            BlankOutStickySymbolsInReel(reel, reelIndex);
        }
        else
        {
            throw new Exception("StickyWildSymbol is not linked in machineprefab");
        }
    }
    private void BlankOutStickySymbolsInReel(SimpleReelView reel, int currentReelIndex)
    {
        for (int i = 0; i < StickyWildPoints.Count; i++)
        {
            if (currentReelIndex == StickyWildPoints[i].x)
            {
                reel.SetVisibleSymbolActive(false, (int)StickyWildPoints[i].y);
            }
        }
    }

    private void BlankOutOverlayReel(SimpleReelView reel)
    {
        // The config's VisibleSymbolsPerReel sets how many slots are hidden.
        for (int symbolIndex = 0; symbolIndex < MachineView.Machine.Config.VisibleSymbolsPerReel; symbolIndex++)
        {
            reel.SetVisibleSymbolActive(false, symbolIndex);
        }
    }

    private void CreatePrefabAt(int x, int y, SimpleReelView reel)
    {
        // Recorded before instantiating so the blank-out pass for this reel sees it; x is the
        // buff's X, which the caller has matched to this reel's index.
        StickyWildPoints.Add(new Point2(x, y));
        var prefab = Util.InstantiateOnParent(StickyWildSymbol, MachineView.Reels[x].transform);
        var symbol = reel.GetSymbolAtIndex(y);
        // Reel-local position: x is 0, y copies the symbol's y, and z is -1.
        prefab.transform.localPosition = new Vector3(0, symbol.transform.localPosition.y, -1);

        StickyWildSymbols.Add(prefab);
    }

	public void ClearStickyWilds()
	{  
        // StickyWildSymbols is null until Start runs, so a call before then does nothing.
        if(StickyWildSymbols != null)
        {
            int c = StickyWildSymbols.Count;

            for( int i = 0; i < c; ++i ) 
            {
                var symbol = StickyWildSymbols[i];
                Destroy(symbol);
            }

            StickyWildSymbols.Clear();
            StickyWildPoints.Clear();
            foreach (var overlay in StickyWildOverlayGraphics)
            {
                Destroy(overlay);
            }
            StickyWildOverlayGraphics.Clear();
            ReelIndexesToOverlay.Clear();
            StickyWildSymbols.Clear();

            foreach(var reel in MachineView.Reels)
            {
                reel.SetAllVisibleSymbolsActive(true);
            }
            // Drops the buffs for this machine name and bet resource, so the next OnReelStopped
            // finds none of them.
            UserManager.Instance.User.BuffManager.ClearBuffs(MachineView.Machine.Config.Name, ((MachineConfig)MachineView.Machine.Config).BetResource);
        }
	}


}
