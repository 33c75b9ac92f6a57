using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A HypeEffect is a special change in the anticipatino experience.
/// 
/// During an ordinary spin, the reels stop spinning one by one from left to right. Sometimes that linear accumulation
/// of tension is interrupted in dramatic ways. Sometimes one reel stops earlier, only to wait a long time to
/// allows its diasplayed result to be confirmed. Sometimes the last reel keeps spinning very fast before it stops.
/// Sometimes more than one reel changes at the same time.
/// 
/// These events are sent to the machine view as special objects that contain a sequence of instructions to the reels.
/// </summary>
public abstract class HypeEffect
{
	public Engine.ISlotMachine Machine { get; set; }
	public SlotConfig SlotConfig { get; set; }
	public bool IsHit { get; set; }
	public SpinResult Result { get; set; }
	public HypeType Type { get; set; }
	
	public abstract IEnumerator BeginHype(SlotMachineView view);
	
	protected List<GameObject> ActiveVFX = new List<GameObject>();
	protected static System.Random Rand = new System.Random();

	protected GameObject GetVFX(string action) {

		string name = string.Format ("VFX_{0}_{1}_{2}", SlotConfig.Name, Type.ToString().ToLower(), action);

        GameObject vfx = null;

        if (SlotLoader.LatestLoader != null)
        {
            vfx = SlotLoader.LatestLoader.Bundle.LoadAsset(name) as GameObject;
        }
        else
        {
            //--- Without a loader, try an asset load
            vfx = Resources.Load<GameObject>(name);
        }

        return vfx;
	}
	
	protected GameObject AttachVFXToReel(GameObject prefab, ReelView reel) {
		if( prefab == null ) {
			return null;
		}
		var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
		obj.transform.parent = reel.transform.parent;
		obj.transform.localPosition = reel.transform.localPosition;
		ActiveVFX.Add (obj);
		return obj;
	}
	
	protected GameObject AttachMachineVFX(GameObject prefab, SlotMachineView view) {
		if( prefab == null ) {
			return null;
		}
		var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
		obj.transform.parent = view.Content.transform;
		obj.transform.localPosition = new Vector3(0,0,0);
		ActiveVFX.Add (obj);
		return obj;
	}
	
	protected GameObject AttachVFXToParent(GameObject prefab, Transform parent) {
		if( prefab == null ) {
			return null;
		}
		var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
		obj.transform.parent = parent;
		obj.transform.localPosition = new Vector3(0,0,0);
		ActiveVFX.Add (obj);
		return obj;
	}
	
	protected void RemoveVFX(GameObject instance) {
		if( instance == null ) {
			return;
		}
		ActiveVFX.Remove(instance);
		GameObject.Destroy(instance);
	}
	
	protected void ClearVFX() {
		foreach( var go in ActiveVFX ) {
			GameObject.Destroy(go);
		}
		ActiveVFX.Clear();
	}
}
