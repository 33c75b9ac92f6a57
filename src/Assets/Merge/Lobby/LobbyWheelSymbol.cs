using UnityEngine;

public class LobbyWheelSymbol : MonoBehaviour {

	public tk2dSprite Sprite = null;

	public tk2dTextMesh Text = null;

	public float OffsetRadians { get; set; }
	public int Index { get; set; }

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
