using UnityEngine;

// The lobby scene ("LobbyLoader").
public static class LobbyScene
{
	public static void Register()
	{
		EngineHost.RegisterScene("LobbyLoader", () =>
		{
			Scenes.CreateCamera().gameObject.AddComponent<tk2dCamera>();
			EngineHost.CreateRoot<UILogic>("UILogic");
			EngineHost.CreateRoot<LobbyOrthoLogic>("LobbyOrthoLogic");
		});
	}
}
