using UnityEngine;

public class PersistObject : MonoBehaviour {

	// Use this for initialization
	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	// Use this for initialization
	void Start() {
		DontDestroyOnLoad(gameObject);
	}

	// Update is called once per frame
	void Update() {
	
	}
}
