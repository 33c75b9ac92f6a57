/*
 * Download whose result is the raw AssetBundle from the response, kept until Dispose. Dispose
 * unloads it with false, which frees the bundle but leaves objects already loaded from it in
 * place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoteAssetBundle : RemoteAsset
{
    public RemoteAssetBundle()
    {
    }

    public AssetBundle AssetBundle { get; set; }

    public override IEnumerator Process()
    {
        this.AssetBundle = this.WWW.assetBundle;

        yield return null;
    }

    public override void Dispose()
    {
        if(AssetBundle != null)
            this.AssetBundle.Unload(false);

        base.Dispose();
    }
}
