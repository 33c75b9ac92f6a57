/*
 * Loads a lobby prefab from a downloaded asset bundle, using the Config that the manager's
 * LoadLobby attaches after Load returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class RemoteLobby : RemoteAsset
{
    public RemoteLobby()
    {
    }

    public LobbyConfig Config { get; set; }
    public GameObject LobbyPrefab { get; set; }

    public override IEnumerator Process()
    {
        if(this.Config != null)
        {
            // The prefab name is the file name up to its first dot, so Beach.unity3d loads the
            // asset Beach.
            string prefabName = this.Config.Filename.Substring(0, this.Config.Filename.IndexOf("."));
            AssetBundle bundle = this.WWW.assetBundle;

            // Loading is asynchronous. The coroutine yields on the request, so the manager fires
            // OnComplete only after the prefab is set.
            AssetBundleRequest bundleRequest = bundle.LoadAssetAsync(prefabName);

            yield return bundleRequest;

            this.LobbyPrefab = bundleRequest.asset as GameObject;

            //Unload false because our lobby machine is from this bundle file
            bundle.Unload(false);
        }

    }

    public override void Dispose()
    {
        this.LobbyPrefab = null;
        this.Config = null;

        base.Dispose();
    }
}
