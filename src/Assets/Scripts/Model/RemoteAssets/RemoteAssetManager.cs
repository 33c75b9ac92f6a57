/*
 * Queues remote downloads, merges requests for the same URL and runs a limited number at once as
 * coroutines on UnityRunner. Load records an asset in PendingRequests and in the sorted
 * OutgoingQueue. ProcessQueue moves assets into InFlight and starts LoadAsset for each one.
 * LoadAsset downloads and processes the asset, removes it from both records, fires OnComplete and
 * calls ProcessQueue again. The lobby and machine helpers build URLs and set their extra fields on
 * the asset that Load returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class RemoteAssetManager
{
    /// <summary>
    /// The maximum number of concurrent requests to make
    /// </summary>
    private static int ConcurrentRequests = 6;

    /// <summary>
    /// All the requests that we need to make that haven't been converted into a WWW object
    /// </summary>
    private List<RemoteAsset> OutgoingQueue = new List<RemoteAsset>();
    /// <summary>
    /// All the requests that are waiting on their server response, so we can track the number of inflight requests,
    /// and don't dupe a request if is the same as an existing one
    /// </summary>
    private Dictionary<string, RemoteAsset> PendingRequests = new Dictionary<string, RemoteAsset>();
    /// <summary>
    /// All the active requests
    /// </summary>
    private List<RemoteAsset> InFlight = new List<RemoteAsset>();

    public T Load<T>(string url, int version = 0, int priority = 10) where T : RemoteAsset, new()
    {
        // A URL that is already pending returns the existing asset, so callers share one download.
        // If that asset is a different subclass, the as-cast gives null.
        if(this.PendingRequests.ContainsKey(url))
        {
            return this.PendingRequests[url] as T;
        }

        T asset = new T
        {
            Url = url,
            Version = version,
            Priority = priority
        };

        this.PendingRequests.Add(url, asset);
        this.OutgoingQueue.Add(asset);
        // An ascending sort by Priority puts the highest value last, which is where ProcessQueue
        // takes from. With queued priorities 5, 10 and 20, the 20 is sent first.
        this.OutgoingQueue.Sort();

        UnityRunner.Instance.QueueAction(this.ProcessQueue);

        // The asset comes back without waiting for the download, so callers attach OnComplete to
        // learn when it finishes.
        return asset;
    }

    public RemoteLobby LoadLobby(LobbyConfig config)
    {
        string url = PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + Util.GetPromoPlatform() + "/Lobbies/" + config.Filename;
        int version = config.Version;
        RemoteLobby asset = this.Load<RemoteLobby>(url, version);
        // Config is set after Load returns, and RemoteLobby.Process loads nothing while Config is
        // null.
        asset.Config = config;

        return asset;
    }

    public RemoteMachine LoadMachine(BundleDescription bundle)
    {
        string url = GetBundleUrl(bundle);
        int version = bundle.Version;
        RemoteMachine asset = this.Load<RemoteMachine>(url, version);
        asset.Bundle = bundle;

        return asset;
    }

    private static string GetPlatformFolder()
    {
        string platformFolder = "Android/";
        return platformFolder;
    }

    public static string GetPlatformUrl(string file)
    {
        string platform = GetPlatformFolder();

        return PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + platform + file;
    }

    public static string GetBundleUrl(BundleDescription bundle)
    {
        string platform = GetPlatformFolder();

        return bundle.GetURL(platform, PlatformConstants.GAME_VERSION + "/");
    }

    /// <summary>
    /// TallCard and the default size are plain PNGs at the LobbyCards root, and SmallCard is an
    /// asset bundle under the platform folder. A bundle named Foo gives FooTall.png,
    /// Android/FooLobbyCard.unity3d or Foo.png.
    /// </summary>
    public static string GetLobbyCardUrl(BundleDescription bundle, CardSize cardSize)
    {
        string url = PlatformConstants.REMOTE_GAME_BASE + "/Content/";
        url += "LobbyCards/";

        if (cardSize == CardSize.TallCard)
            return url + bundle.Name + "Tall.png";
        else if (cardSize == CardSize.SmallCard)
            return url + GetPlatformFolder() + bundle.Name + "LobbyCard.unity3d";
        else
            return url + bundle.Name + ".png";
    }

    private void ProcessQueue()
    { 
        while (this.OutgoingQueue.Count > 0 && this.InFlight.Count <= RemoteAssetManager.ConcurrentRequests)
        {
            // After the ascending sort, the last element holds the highest Priority value.
            int lastItemIndex = this.OutgoingQueue.Count - 1;
            RemoteAsset request = this.OutgoingQueue[lastItemIndex];
            this.OutgoingQueue.RemoveAt(lastItemIndex);
            this.InFlight.Add(request);

            UnityRunner.Instance.StartCoroutine(this.LoadAsset(request));
        }
    }

    private IEnumerator LoadAsset(RemoteAsset request)
    {
        request.WWW = new WWW(request.Url);
        yield return request.WWW;

        // A failed request is only logged and Process is skipped. The cleanup and OnComplete below
        // still run, so waiters see it finish with no result.
        if(!string.IsNullOrEmpty(request.WWW.error))
        {
            UnityEngine.Debug.LogWarning(request.WWW.error + " for " + request.Url);
        }
        else
        {
            yield return UnityRunner.Instance.StartCoroutine(request.Process());
        }

        // Removing the URL from PendingRequests makes a later Load of it start a new download
        // instead of returning this finished asset.
        this.InFlight.Remove(request);
        this.PendingRequests.Remove(request.Url);

        if(request.OnComplete != null)
        {
            request.OnComplete(request);
            // Clearing the delegate drops the subscribers held on this asset once they have been
            // told.
            request.OnComplete = null;
        }

        // Fills the slot this request freed with the next queued asset.
        this.ProcessQueue();
    }
}
