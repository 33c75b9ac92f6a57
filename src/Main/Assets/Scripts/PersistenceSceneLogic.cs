using UnityEngine;
public class PersistenceSceneLogic : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Application.LoadLevel("LobbyLoader");
	}
}
