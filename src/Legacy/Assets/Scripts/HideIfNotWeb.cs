using UnityEngine;

// A simple behavior that can be attached to objects that you don't want visible
// unless you're on the WebPlayer
public class HideIfNotWeb : MonoBehaviour {

	// Use this for initialization
	void Start () {
		this.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
