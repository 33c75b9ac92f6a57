/*
 * Shows one SingleLineSlotMachine as a column of ReelViews taken from the prefab. Setup stores the
 * machine, and the machine's config then drives the per-reel setup in Start. The other methods
 * pass spin, dim, reset and highlight requests on to every reel. Setup must be called before
 * Start, because the Config property reads through Machine.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SingleMachineView : MonoBehaviour
{
    // VARS SET BY ARTIST (FROM PREFAB)
    // Pull from the children - the order specified here determines the vertical order on-screen
    public List<ReelView> Reels;
    public tk2dSpriteCollectionData SpriteCollection;

    /// <summary>
    /// Casts the machine's config on each access, so any config read while Machine is null throws.
    /// </summary>
    private SingleLineSlotConfig Config { get { return this.Machine.Config as SingleLineSlotConfig; } }
    public SingleLineSlotMachine Machine { get; set; }

    // Sets the model
    public void Setup(SingleLineSlotMachine machine)
    {
        this.Machine = machine;
    }

    /*
     * 
     * CONFIG AND INITIALIZATION
     * 
     */
    private void Start()
    {
        // See if our config overrides the random starting positions
        Int32[] reelStartPositions = null;
        // An optional comma-separated list in the config, such as "0,5,12" for three reels, fixes
        // each reel's starting index instead of a random one.
        if (!String.IsNullOrEmpty(this.Config.ReelStartPositions))
        {
            String[] positions = this.Config.ReelStartPositions.Split(',');
            // Mismatched counts and out-of-range indices are only logged; parsing and assignment
            // still go ahead.
            if (positions.Length != this.Config.ReelCount)
            {
                Debug.LogError("ReelStartPositions set but not matching ReelCount!");
            }

            reelStartPositions = new Int32[this.Config.ReelCount];
            for (Int32 i = 0; i < this.Config.ReelCount; ++i)
            {
                reelStartPositions[i] = System.Convert.ToInt32(positions[i]);
                if (reelStartPositions[i] < 0 ||
                    reelStartPositions[i] >= this.Config.Layout[i].Count)
                {
                    Debug.LogError("ReelStartPositions set but not a valid reel index: " + reelStartPositions[i]);
                }
            }
        }

        // Init the Reels according to the config paramters
        for (Int32 i = 0; i < this.Reels.Count; ++i)
        {
            ReelView reel = this.Reels[i];

            // Get our size from the prefab collider
            BoxCollider boxCollider = reel.GetComponent<BoxCollider>();
            // The reel's display size is taken from the x and y of the prefab's BoxCollider size,
            // so a reel is resized through its collider.
            Vector3 size = boxCollider.size;

            // Set up ReelView
            reel.ArtSet = this.SpriteCollection;
            reel.Size = new Vector2(size.x, size.y);
            reel.ReelIndex = i;
            reel.SlotConfig = this.Config;
            reel.VisibleSymbols = this.Config.VisibleSymbolsPerReel;
            reel.SymbolBG = this.Config.SymbolBG;
            reel.Symbols = this.Config.Layout[i];
            // Uses the configured index when the list was given, otherwise a random index from
            // Random.Range.
            reel.ReelPosition = reelStartPositions != null ? reelStartPositions[i] : UnityEngine.Random.Range(0, reel.Symbols.Count - 1);
            reel.MachineName = this.Config.Name;
        }
    }

    public void StartSpinning()
    {
        foreach (ReelView reel in this.Reels)
        {
            reel.StartSpin(this.Config.SpinningSpeed, true);
        }
    }

    // Dims the symbols on every reel
    public void DimEverything()
    {
        for (Int32 reelIndex = 0; reelIndex < this.Reels.Count; ++reelIndex)
        {
            ReelView reel = this.Reels[reelIndex];
            // Null entries in the reel list are skipped here, unlike in Start and StartSpinning,
            // which dereference every reel.
            if (reel != null)
            {
                reel.DimEverything();
            }
        }
    }

    public void ResetEverything()
    {
        for (Int32 reelIndex = 0; reelIndex < this.Reels.Count; ++reelIndex)
        {
            ReelView reel = this.Reels[reelIndex];
            if (reel != null)
            {
                reel.StopAllSymbolAnimations();
            }
        }
    }

    public void FocusCenterlineSymbols()
    {
        // The middle visible row is the centerline: with 3 visible symbols rowIndex is 1, and rows
        // 0 and 2 get 0.3; with 4 visible symbols rowIndex is 2.
        Int32 rowIndex = this.Config.VisibleSymbolsPerReel / 2;
        foreach (ReelView reel in this.Reels)
        {
            for (Int32 i = 0; i < this.Config.VisibleSymbolsPerReel; ++i)
            {
                SymbolView symbol = reel.GetSymbolAtRelative(i);
                if (i == rowIndex)
                {
                    symbol.ShaderAmount = 1f;
                }
                else
                {
                    symbol.ShaderAmount = .3f;
                }
            }
        }
    }
}
