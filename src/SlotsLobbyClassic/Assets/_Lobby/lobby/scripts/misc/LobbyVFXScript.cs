/*
 * Spawns one instance of flashVFX at a fixed world position on Start, if a prefab is set.
 */
using UnityEngine;

public class LobbyVFXScript : MonoBehaviour {
	
	public GameObject flashVFX;
	
	// Use this for initialization
	void Start () {
		Vector3 pos = new Vector3(61, 50, 586);
		
		if(flashVFX != null) {
			GameObject flashInstance = (GameObject)Instantiate(flashVFX);
			flashInstance.transform.position = pos;
		}
	}
}
