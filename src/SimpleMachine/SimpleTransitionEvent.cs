/*
 * Marks a spawned transition prefab with a name that SimpleTransition forwards to its step's
 * OnEvent callback.
 */
using UnityEngine;

public class SimpleTransitionEvent : MonoBehaviour 
{
    /// <summary>
    /// Read only from the spawned root object, and only when OnEvent is set.
    /// </summary>
    public string EventName;
}
