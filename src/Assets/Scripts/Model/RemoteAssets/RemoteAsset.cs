/*
 * Base class for one download. The manager fills WWW and, if the response has no error, runs the
 * subclass's Process coroutine to turn it into a usable object, then fires OnComplete. Assets sort
 * by Priority in ascending order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class RemoteAsset : IDisposable, IComparable<RemoteAsset>
{
    protected RemoteAsset()
    {
    }

    public string Url { get; set; }
    public int Version { get; set; }
    public int Priority { get; set; }

    public int RetryCount { get; set; }
    public WWW WWW { get; set; }
    public Action<RemoteAsset> OnComplete { get; set; }

    public bool IsCached()
    {
        return Caching.IsVersionCached (this.Url, this.Version);
    }

    public abstract IEnumerator Process();

    public virtual void Dispose()
    {
        this.WWW.Dispose ();
    }

    public int CompareTo(RemoteAsset other)
    {
        return this.Priority.CompareTo(other.Priority);
    }
}
