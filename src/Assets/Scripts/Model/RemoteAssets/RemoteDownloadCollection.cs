/*
 * Tracks a group of downloads by hooking each asset's OnComplete and counting the callbacks
 * against the number of assets added. A deadline makes IsDownloading turn false even if some
 * assets are still outstanding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RemoteDownloadCollection
{
    private List<RemoteAsset> Assets { get; set; }
    private DateTime TimeoutDate { get; set; }
    public List<RemoteAsset> LoadedAssets { get; set; }

    /// <summary>
    /// With no timeout the deadline is ten minutes after construction. A 30-second timeout ends
    /// IsDownloading 30 seconds after construction, whatever the progress.
    /// </summary>
    public RemoteDownloadCollection(TimeSpan? timeout = null)
    {
        if (!timeout.HasValue)
            this.TimeoutDate = DateTime.Now + TimeSpan.FromMinutes(10);
        else
            this.TimeoutDate = DateTime.Now + timeout.Value;

        this.Assets = new List<RemoteAsset>();
        this.LoadedAssets = new List<RemoteAsset>();
    }

    public void Add(RemoteAsset asset)
    {
        asset.OnComplete += this.OnAssetLoaded;
        this.Assets.Add(asset);
    }

    private void OnAssetLoaded(RemoteAsset asset)
    {
        this.LoadedAssets.Add(asset);
    }

    public bool IsDownloading
    {
        get
        {
            return DateTime.Now < this.TimeoutDate && !this.DidComplete();
        }
    }

    public bool DidComplete()
    {
        // Failed downloads also fire OnComplete, so they count here. An empty collection is
        // complete at once.
        return this.LoadedAssets.Count >= this.Assets.Count;
    }
}
