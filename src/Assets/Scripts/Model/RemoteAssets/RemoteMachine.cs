/*
 * Extracts a machine prefab from a downloaded asset bundle described by Bundle, which LoadMachine
 * sets after Load returns.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class RemoteMachine : RemoteAsset
{
    public RemoteMachine()
    {
    }

    public BundleDescription Bundle { get; set; }
    public GameObject Machine { get; set; }

    public override IEnumerator Process()
    {
        AssetBundle assetBundle = this.WWW.assetBundle;

        // An empty bundle name uses the bundle's main asset instead of a lookup by name. The
        // bundle is not unloaded here.
        if (string.IsNullOrEmpty(this.Bundle.Name))
            this.Machine = assetBundle.mainAsset as GameObject;
        else
        {
            AssetBundleRequest request = assetBundle.LoadAssetAsync(this.Bundle.Name);

            yield return request;

            this.Machine = request.asset as GameObject;
        }
    }
}
