/*
 * Places a row of lights along a path of points and runs a chasing pattern over them. Start waits
 * Delay, then creates an active and an inactive prefab copy at each spaced point under a "Pairs"
 * child. Update then steps an offset at Speed steps per second and turns each light on or off from
 * the repeating Pattern. OnDrawGizmosSelected draws the path and the spaced positions in the
 * editor using the same spacing routine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightLine : MonoBehaviour {

	public Transform[] Points;
	public GameObject InactivePrefab;
	public GameObject ActivePrefab;
	public float Delay;

	[Range(0.1f, 50.0f)]
	public float Spacing = 1.0f;
	public int Speed = 5;
	public bool[] Pattern;

	private List<LightPair> Instances = new List<LightPair>();
	private int CurrentIndex;
	private float LastUpdate;

	IEnumerator Start () {
		// No Prefabs means we don't do anything
		if(InactivePrefab == null || ActivePrefab == null) {
			yield break;
		}

		yield return new WaitForSeconds(Delay);

		GameObject pairs = new GameObject("Pairs");
		pairs.transform.parent = this.transform;
		pairs.transform.localPosition = Vector3.zero;

		foreach(Vector3 point in this.GetSpacedPoints()) {
			GameObject active = GameObject.Instantiate(this.ActivePrefab) as GameObject;
			active.transform.position = point;
			active.transform.parent = pairs.transform;
			active.SetActive(false);

			GameObject inactive = GameObject.Instantiate(this.InactivePrefab) as GameObject;
			inactive.transform.position = point;
			inactive.transform.parent = pairs.transform;

			this.Instances.Add(new LightPair {
				Inactive = inactive,
				Active = active,
			});
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(this.Instances.Count == 0) {
			return;
		}

		if(this.Speed == 0) {
			return;
		}

		if(this.Pattern.Length == 0) {
			return;
		}

		// Steps once every 1/|Speed| seconds, so every 0.2 s at Speed 5; a negative Speed moves
		// the offset up and a positive one moves it down.
		if(Time.time >= this.LastUpdate + 1f / Mathf.Abs(this.Speed)) {
			this.LastUpdate = Time.time;
			
			if(this.Speed < 0) {
				this.CurrentIndex = (this.CurrentIndex + 1) % this.Instances.Count;
			} else {
				this.CurrentIndex--;
				if(this.CurrentIndex < 0) {
					this.CurrentIndex = this.CurrentIndex + this.Instances.Count;
				}
			}
			
			for(int i = 0; i<this.Instances.Count; i++) {
				// The pattern repeats along the row, so its length need not match the number of
				// lights: with a 4-entry pattern at offset 0, light 5 uses entry 1.
				int localIndex = (i + this.CurrentIndex) % this.Pattern.Length;
				this.Instances[i].SetActive(this.Pattern[localIndex]);
			}
		}
	}

	// Draw lines and spacing
	private void OnDrawGizmosSelected() {
		for(int i = 1; i<this.Points.Length; i++) {

			if(this.Points[i-1] == null || this.Points[i] == null) {
				continue;
			}

			// Draw lines between points
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(this.Points[i-1].position, this.Points[i].position);

			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(this.Points[i-1].position, 0.3f);
			Gizmos.DrawSphere(this.Points[i].position, 0.3f);
		}

		Gizmos.color = Color.red;
		foreach(Vector3 position in this.GetSpacedPoints()) {
			Gizmos.DrawWireSphere(position, 0.4f);
		}
	}

	private Vector3[] GetSpacedPoints() {
		List<Vector3> positions = new List<Vector3>();

		// Spacing is measured along the whole path rather than per edge, and the distance left
		// over at the end of one edge carries into the next. With Spacing 1, an edge of 2.5 gets
		// points at 0, 1 and 2, the carry becomes 0.5, and the next edge places its first point
		// 0.5 in.
		if(this.Spacing > 0) {
			float totalDistanceChecked = 0;

			// Iterate edges
			for(int i = 1; i<this.Points.Length; i++) {

				if(this.Points[i-1] == null || this.Points[i] == null) {
					continue;
				}

				Vector3 edge = this.Points[i].position - this.Points[i-1].position;
				float edgeMagnitude = edge.magnitude;
				Vector3 normalized = edge.normalized;

				edgeMagnitude -= totalDistanceChecked;

				// Calc num spaced objects that will fit into edge
				int count = Mathf.FloorToInt(edgeMagnitude / this.Spacing);
				for(int j = 0; j <= count; j++) {
					positions.Add(this.Points[i - 1].position + normalized * (j * this.Spacing + totalDistanceChecked));
				}

				float remainder = this.Spacing - (edgeMagnitude - (this.Spacing * count));
				totalDistanceChecked = remainder;
			}
		}

		return positions.ToArray();
	}

	// Container class for grouping light prefabs
	private class LightPair {
		public GameObject Inactive;
		public GameObject Active;

		public void SetActive(bool visible) {
			this.Inactive.SetActive(!visible);
			this.Active.SetActive(visible);
		}
	}
}
