/*
 * Keeps a lazily created, process-wide pool of SymbolView objects. GetSymbolView returns a queued
 * view when one exists and otherwise instantiates the given prefab. A queued view is returned
 * whichever prefab is passed. ReleaseSymbolView resets a view's transform, indices and symbol
 * data, deactivates it and queues it, and FlushAvailable destroys everything queued. The pool also
 * holds ExpValue and raises a change event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SymbolViewPool {

	private static SymbolViewPool instance;

	public static SymbolViewPool Instance {
		get {
			return instance ?? (instance = new SymbolViewPool ());
		}
	}

	private Queue<SymbolView> Available;

	public double ExpValue;

	public event System.Action ExpValueChanged;

	SymbolViewPool () {
		Available = new Queue<SymbolView>();
	}

	public SymbolView GetSymbolView(SymbolView symbolViewPrefab) {

		if (Available.Count > 0) {
			SymbolView symbolView = Available.Dequeue ();
			// Destroyed Unity objects compare equal to null, so dead entries are skipped by
			// recursing until a live view is found or the queue empties and a new one is
			// instantiated.
			if(symbolView == null) {
				return GetSymbolView(symbolViewPrefab);
			}
			symbolView.gameObject.SetActive(true);
			return symbolView;
		}
		else {
			GameObject prefab = Object.Instantiate(symbolViewPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			SymbolView symbolView = prefab != null ? prefab.GetComponent<SymbolView>() : null;
			return symbolView;
		}
	}

	public void FlushAvailable() {
		if (Available != null) {
			
			while(Available.Count > 0) {
				SymbolView view = Available.Dequeue();
				if(view != null) {
					Object.Destroy(view.gameObject);
				}
			}
			Available.Clear();
		}
	}

	public void ReleaseSymbolView(SymbolView view) {
		view.transform.parent = null;
		view.transform.position = Vector3.zero;
		view.transform.rotation = Quaternion.identity;
		view.transform.localPosition = Vector3.zero;
		view.transform.localRotation = Quaternion.identity;
		// -1 marks the view as not placed on any reel or sticky position.
		view.CurrentReelIndex = -1;
		view.CurrentStickyPos = -1;

		view.gameObject.SetActive (false);

		view.SetParts (0, 0, 0);
		view.SetSwappedParts (0, 0, 0);
		view.SwappedSymbol = null;
		view.Symbol = null;
		view.SymbolBGName = null;
			
		Available.Enqueue(view);
	}
	
	public void ChangeExpValue (double value) {
		ExpValue = value;
		if(ExpValueChanged != null)
			ExpValueChanged();
	}
}
