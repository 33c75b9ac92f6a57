/*
 * Parses the response bytes as JSON after removing a byte-order mark. Data holds the top-level
 * object, or null when the JSON is not an object.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;

public class RemoteJSON : RemoteAsset
{
    public RemoteJSON()
    {

    }

    public Dictionary<string, object> Data { get; private set; }

    public override IEnumerator Process()
    {
        string jsonText = Util.RemoveBOMFromData(this.WWW.bytes);
        this.Data = (MiniJSON.Json.Deserialize(jsonText) as Dictionary<string, object>);

        yield return null;
    }
}
