/*
 * Implements IPersistence without storing anything: SaveUser only logs and calls its optional
 * callback, while LoadUser synchronously passes a new Engine.User to a callback that must not be
 * null.
 */
using Serialization;
using UnityEngine;
using System;

public class PlaceholderPersistence : IPersistence
{
    public PlaceholderPersistence()
    {
        // do nothing
    }

    public void SaveUser(Engine.User user, System.Action onComplete)
    {
        Debug.Log("Placeholder SaveUser called!");

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void LoadUser(System.Action<Engine.User> onComplete)
    {
        Engine.User user = new Engine.User();

        Debug.Log("Placeholder LoadUser called!");

        onComplete(user);

        Debug.Log("Placeholder LoadUser completed!");
    }
}
