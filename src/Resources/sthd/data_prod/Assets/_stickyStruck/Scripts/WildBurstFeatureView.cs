/*
 * Holds a burst transition and a spawn interval; it has no behavior.
 */
using UnityEngine;
using Engine;

public class WildBurstFeatureView : MonoBehaviour
{
    public SimpleTransition BurstTransition;
    public float SpawnInterval;
}
