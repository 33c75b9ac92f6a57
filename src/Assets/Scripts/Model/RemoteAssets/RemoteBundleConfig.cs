/*
 * A RemoteAsset subtype holding no state of its own, built by a parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Engine;

public class RemoteBundleConfig : RemoteAsset
{
    public RemoteBundleConfig()
    {
    }

    public override IEnumerator Process()
    {
        throw new NotImplementedException();
    }
}
