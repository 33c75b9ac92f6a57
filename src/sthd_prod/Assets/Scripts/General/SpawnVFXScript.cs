/*
 * Keeps copies of a VFX object while this component is enabled. Each enable starts a new list and
 * spawns one copy, putting the VFX's world position into the copy's local position. Each disable
 * destroys every listed copy. SpawnEffectAt adds further copies to the same list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnVFXScript : MonoBehaviour 
{
	public GameObject VFX;
    public bool World = false;
    public List<GameObject> Effects { get; set; }


    void OnEnable()
    {
        InitEffects(true);
    }

    public void InitEffects(bool reinitialize = false)
    {
        if( reinitialize || Effects == null )
        {
            Effects = new List<GameObject>();

			if( VFX != null )
			{
                var position = VFX.transform.position;
				SpawnEffectAt(position);
			}
        }
    }

    void OnDisable()
    {
		if( VFX != null )
			CleanEffects();
    }

    private void CleanEffects()
    {
        int c = Effects.Count;

        for( int i = 0; i < c; ++i ) 
        {
            var effect = Effects[i];
            Destroy(effect);
        }

        Effects.Clear();
    }

    public void SpawnEffectAt(Vector3 position)
    {
		if( VFX != null )
		{
			// With World set, the copy goes under this object's parent, so it does not move with
			// this transform.
			var go = Util.InstantiateOnParent(VFX, World ? transform.parent : transform);

            go.transform.localPosition = position;
            Effects.Add(go);
        }
    }
}
