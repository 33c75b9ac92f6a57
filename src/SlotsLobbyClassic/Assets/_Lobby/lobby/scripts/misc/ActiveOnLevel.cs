using UnityEngine;

// Set the active state of the game object
public class ActiveOnLevelScript : MonoBehaviour {
	public int Level;
	public bool Invert;

	// Use this for initialization
	void Start() {
		bool active = (UserManager.Instance.User.Level.LevelNum >= this.Level) ? true : false;

		if(this.Invert) {
			active = !active;
		}
		this.gameObject.SetActive(active);
	}
}
