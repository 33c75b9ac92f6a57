using UnityEngine;

// The first scene ("PreLobby": start-up pipeline and loading bar) and "PersistedElements" (the managers kept
// for the whole game).
public static class BootScenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("PreLobby", () =>
		{
			Scenes.CreateCamera();
			EngineHost.CreateRoot<PreLobbyLogic>("PreLobbyLogic");
		});
		EngineHost.RegisterScene("PersistedElements", () =>
		{
			EngineHost.CreateRoot<GameConfigTracker>("GameConfigTracker");
			EngineHost.CreateRoot<ChallengeConfigTracker>("ChallengeConfigTracker");
			EngineHost.CreateRoot<PushHandler>("PushHandler");
			EngineHost.CreateRoot<PersistedLogicManager>("PersistedLogicManager");
			EngineHost.CreateRoot<PersistenceSceneLogic>("PersistenceSceneLogic");
		});
	}
}
