/*
 * Resizes sliced sprites to span the distance between an anchor and a target, and centers other
 * objects between them, whenever the target moves. LateUpdate also runs in edit mode and remembers
 * the last target position, so unchanged frames do nothing. It raises OnExpanded after each resize
 * for listeners that depend on the new size.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
// Expands a number of tk2dSlicedSprites to match the area between an anchor and a target
public class ExpandToArea : MonoBehaviour {
	public Entry[] SlicesToExpand;
	public Transform AnchorPosition;
	public Transform TargetPosition;
	public Transform[] ObjectsToCenter;
	public bool ExpandX;
	public bool ExpandY;
	
	public Action OnExpanded {get; set;}

	private Vector3 CurrentPosition {get; set;}

	private float PixelsPerUnit {
		get {
			tk2dCamera camera = Camera.main.GetComponent<tk2dCamera>();
			return camera.TargetResolution.y / camera.CameraSettings.orthographicSize;
		}
	}

	// Use this for initialization
	void Start () {
	
	}
	
	void LateUpdate () {
		// If no target, no expand
		if(TargetPosition == null) {
			return;
		}
		
		// If no change, don't update
		if(CurrentPosition == TargetPosition.position) {
			return;
		}
		
		Vector3 delta = TargetPosition.position - AnchorPosition.position;
		// Only the absolute distance is used for sizes, so the target may sit on either side of
		// the anchor.
		Vector2 absDelta = new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
		
		float textureWidthPixels = 36;
		
		for(int i = 0; i<SlicesToExpand.Length; i++) {
			tk2dSlicedSprite slice = SlicesToExpand[i].Slice;
			
			if(slice == null) {
				continue;
			}
			
			Vector2 cachedDimension = slice.dimensions;			
			
			if(ExpandX) {
				// Sets the width to the distance times 36 pixels per unit, divided by the slice's
				// scale, minus the inset on both sides: a 2-unit gap at scale 1 with an inset of 4
				// gives 72 - 8 = 64.
				cachedDimension.x = absDelta.x * textureWidthPixels * (1.0f / slice.scale.x);
				cachedDimension.x -= SlicesToExpand[i].InsetPixels.x * 2;
			}
			
			if(ExpandY) {
				cachedDimension.y = absDelta.y * textureWidthPixels * (1.0f / slice.scale.y);
				cachedDimension.y -= SlicesToExpand[i].InsetPixels.y * 2;
			}
			
			slice.dimensions = cachedDimension;
		}
		
		for(int i = 0; i<ObjectsToCenter.Length; i++) {
			Vector3 pos = ObjectsToCenter[i].transform.position;
			
			if(ExpandX) {
				// Only x is centered; y and z keep their values.
				pos.x = AnchorPosition.position.x + (delta.x / 2);
			}
			
			ObjectsToCenter[i].transform.position = pos;
		}
		
		if(OnExpanded != null) {
			OnExpanded();
		}
		
		CurrentPosition = TargetPosition.position;
	}
	
	[Serializable]
	public class Entry {
		public tk2dSlicedSprite Slice;
		public Vector2 InsetPixels;
	}
}
