/*
 * Exposes a RemoteAsset's WWW download as a Texture2D; Texture stays unset until Process is
 * enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoteTexture : RemoteAsset
{
    public RemoteTexture()
    {
    }

    public Texture2D Texture { get; set; }

    public override IEnumerator Process()
    {
        this.Texture = this.WWW.texture;
        yield return null;
    }

    public override void Dispose()
    {
        // Releases the texture reference before base disposal runs.
        this.Texture = null;
        base.Dispose();
    }
}
