/*
 * Keeps a group of text meshes centered by shifting a holder sideways by half of how much their
 * combined width has changed since it was first measured.
 */
using UnityEngine;

public class CenteredText : MonoBehaviour {

	public Transform Holder;
	public float Width {get; set;}
	private float DefaultWidth {get; set;}
	public tk2dTextMesh[] TextFields;

	private void Start() {
		this.DefaultWidth = this.CalculateWidth();
	}

	// Moves the holder to center text
	public void Recenter() {
		// A zero default width, from texts that were empty at Start or a call before Start, is
		// measured again here.
		if(this.DefaultWidth == 0) {
			this.DefaultWidth = this.CalculateWidth();
		}

		this.Width = this.CalculateWidth();

		// Calc text width difference
		float newHolderX = (this.Width - this.DefaultWidth) / 2;

		// With a default width of 4 and a new width of 6, the holder moves to x = 1.
		if(this.Holder != null) {
			this.Holder.transform.localPosition = new Vector3(newHolderX, this.Holder.transform.localPosition.y, this.Holder.transform.localPosition.z);
		}
	}

	private float CalculateWidth() {
		// Calculate bounds of text
		Bounds totalBounds = new Bounds();
		// The union starts from an empty Bounds at the origin, so the measured span always
		// includes x = 0: text spanning 1 to 3 gives width 3, not 2.
		foreach(tk2dTextMesh textMesh in this.TextFields) {
			Bounds textBounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);

			// Check Min
			if(textBounds.min.x < totalBounds.min.x) {
				totalBounds.min = new Vector3(textBounds.min.x, 0f);
			}

			// Check Max
			if(textBounds.max.x > totalBounds.max.x) {
				totalBounds.max = new Vector3(textBounds.max.x, 0f);
			}
		}

		return totalBounds.max.x - totalBounds.min.x;
	}
}
