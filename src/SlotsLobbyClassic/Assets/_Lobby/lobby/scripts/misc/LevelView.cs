/*
 * Shows the user's level and a progress bar. ListenForChanges starts a loop that re-reads
 * experience once a second. An ExpandToArea on the same object triggers a redraw after each
 * resize, so the fill follows the new bar width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class LevelView : MonoBehaviour {

	public tk2dTextMesh LevelText;
	public tk2dSlicedSprite FillSlice;
	public tk2dSlicedSprite BackgroundSlice;
	public bool LevelNumberOnly;
	private float BarWidth {get; set;}
	private User User {get; set;}

	// Use this for initialization
	void Start () {
		ExpandToArea expand = this.GetComponent<ExpandToArea>();

		if(expand != null) {
			expand.OnExpanded += delegate() {
				if(this.User != null) {
					OnExpChanged(this.User.Exp);
				}
			};
		}
	}

	public void ListenForChanges(Engine.User user) {
		this.User = user;
		this.StartCoroutine(this.CheckForXPUpdate());
	}

	private IEnumerator CheckForXPUpdate() {
		while(true) {
			OnExpChanged(this.User.Exp);
			yield return new WaitForSeconds(1.0f);
		}
	}

	private void OnExpChanged(double exp) {
		LevelWithPercentage level = GameConfig.Instance.CalculateLevelForExp(exp);

		// Update level text
		if(this.LevelText != null) {
			if(LevelNumberOnly) {
				this.LevelText.text = level.Level.LevelNum.ToString();
			} else {
				this.LevelText.text = string.Format("Level {0}", level.Level.LevelNum);
			}
		}

		// Update Progress Bar
		if(this.FillSlice != null) {
			// The fill is the background width times the level's fraction: a 200-wide background
			// at 0.25 gives a 50-wide fill.
			FillSlice.dimensions = new Vector2(this.GetBarWidth() * level.Percent, this.FillSlice.dimensions.y);
		}
	}

	private float GetBarWidth() {
		// Without a background slice, the last width read is reused, which is zero if none was
		// ever read.
		if(this.BackgroundSlice != null) {
			BarWidth = this.BackgroundSlice.dimensions.x;
		}
		return BarWidth;
	}
}
