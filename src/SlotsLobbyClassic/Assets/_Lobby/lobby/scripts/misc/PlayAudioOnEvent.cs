/*
 * Plays the clip registered under an event name through the shared audio manager at Volume; the
 * first entry with an exactly matching name wins, and unknown names play nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class AudioEvent {
	public string Name;
	public AudioClip Audio;
}

public class PlayAudioOnEvent : MonoBehaviour {
	[SerializeField]
	public List<AudioEvent> Events;
	public float Volume = 1;

	// Use this for initialization
	void Start () {

	}

	public void OnEvent(string EventName) {
		AudioEvent audioEvent = Events.FirstOrDefault(e => e.Name == EventName);
		if(audioEvent != null) {
			SlotsAudioManager.Instance.Play(audioEvent.Audio, Volume);
		}
	}
}
