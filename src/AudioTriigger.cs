using UnityEngine;
using System.Collections.Generic;

public class AudioTrigger : MonoBehaviour {

	public static List<string> PlayedKeys = new List<string>();
	public string Key;
	public bool OncePerSession;
	public float Probability;

	// Use this for initialization
	void Start () {
		if(Random.Range(0f,1f)<Probability)
		{
			bool played = PlayedKeys.Contains(Key);
			if(!(OncePerSession && played))
			{
				GetComponent<AudioSource>().Play();
				PlayedKeys.Add(Key);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
