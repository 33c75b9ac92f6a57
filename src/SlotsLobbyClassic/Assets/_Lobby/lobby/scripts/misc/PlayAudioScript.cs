/*
 * Plays one clip through the shared audio manager after an optional delay, as a one-off, a loop,
 * or via PlayUnique. On destroy it calls the manager's Stop and stops any source it kept.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayAudioScript : MonoBehaviour {

	public AudioClip Audio;
	public float Delay;
	public bool Loop;
	public float Volume = 1.0f;
	public bool OneShot = true;

	private AudioSource PlayingSource;

	// Use this for initialization
	IEnumerator Start () {

		if(this.Audio == null || SlotsAudioManager.Instance == null) {
			yield break;
		}

		if(this.Delay > 0.0f) {
			yield return new WaitForSeconds(this.Delay);
		}

		// Checked again because the clip or the manager can be gone after the delay.
		if(this.Audio == null || SlotsAudioManager.Instance == null) {
			yield break;
		}

		if(this.OneShot) {
			if(!this.Loop) {
				SlotsAudioManager.Instance.Play(this.Audio, this.Volume);
			} else {
				this.PlayingSource = SlotsAudioManager.Instance.Loop(this.Audio, this.Volume);
			}
		} else {
			this.PlayingSource = SlotsAudioManager.Instance.PlayUnique(this.Audio);
			this.PlayingSource.volume = this.Volume;
		}
	}
	
	private void OnDestroy() {
		if(SlotsAudioManager.Instance) {
			SlotsAudioManager.Instance.Stop();
		}

		if(this.PlayingSource != null) {
			this.PlayingSource.Stop();
			this.PlayingSource = null;
		}
	}
}
