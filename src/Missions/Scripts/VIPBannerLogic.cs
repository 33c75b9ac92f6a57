/*
 * On a click, logs a VIP lobby card event, sets the user's current lobby to -1 and loads the
 * "LobbyLoader" scene.
 */
using UnityEngine;

public class VIPBannerLogic : MonoBehaviour {

    public tk2dUIItem Button;

	void Start () 
    {
        Button.OnClick += () => 
            {
                StatsManager.Instance.LogEvent("VIPLobbyCardClick", new System.Collections.Generic.Dictionary<string, object>(){{"source", "Lobby"}}, false);

                UserManager.Instance.User.CurrentLobby = -1;
                Application.LoadLevel("LobbyLoader");
            };
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
