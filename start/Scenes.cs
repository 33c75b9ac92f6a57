using UnityEngine;

// The scenes and prefabs the game loads, holding what the Unity project's scene and prefab files would hold.
public static class Scenes
{
	public static void RegisterAll()
	{
		BootScenes.Register();
		LobbyScene.Register();
		MachineScenes.Register();
		LegacyMachineScenes.Register();
		EconomyPrefabs.Register();
		ProgressPrefabs.Register();
		EngagementPrefabs.Register();
	}

	// A scene's main camera, as Camera.main finds it.
	public static Camera CreateCamera()
	{
		Camera camera = EngineHost.CreateRoot<Camera>("Main Camera");
		camera.tag = "MainCamera";
		return camera;
	}
}
