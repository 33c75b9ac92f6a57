using UnityEngine;

// The first scene ("PreLobby": start-up pipeline, its camera and loading bar, the push handler) and
// "PersistedElements" (the managers kept for the whole game).
public static class BootScenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("PreLobby", () =>
		{
			Camera loadCam = Scenes.CreateCamera();
			LoadingBar progressBar = EngineHost.CreateRoot<LoadingBar>("ProgressBar");
			progressBar.Background.dimensions = new Vector2(400, 20);
			progressBar.Background.SetSprite("loading_bar_bg");
			progressBar.Fill.dimensions = new Vector2(0, 20);
			progressBar.Fill.SetSprite("loading_bar_fill");
			GameObject logic = new GameObject("PreLobbyLogic");
			logic.SetActive(false);
			PreLobbyLogic preLobby = logic.AddComponent<PreLobbyLogic>();
			preLobby.LoadCam = loadCam;
			preLobby.ProgressBar = progressBar;
			logic.SetActive(true);
			EngineHost.CreateRoot<PushHandler>("PushHandler");
		});
		EngineHost.RegisterScene("PersistedElements", () =>
		{
			EngineHost.CreateRoot<GameConfigTracker>("GameConfigTracker");
			EngineHost.CreateRoot<ChallengeConfigTracker>("ChallengeConfigTracker");
			GameObject manager = new GameObject("PersistedLogicManager");
			manager.SetActive(false);
			PersistedLogicManager logic = manager.AddComponent<PersistedLogicManager>();
			logic.UI = CreateUI(manager.transform);
			logic.profilePicYou = new Texture2D(2, 2) { name = "ProfilePicYou" };
			logic.profilePicLoading = new Texture2D(2, 2) { name = "ProfilePicLoading" };
			manager.SetActive(true);
			EngineHost.CreateRoot<PersistenceSceneLogic>("PersistenceSceneLogic");
		});
	}

	// The game's one UILogic (dialogs, modal background, toasters, the machines' HUD and tournament panels), the
	// inspector's PersistedLogicManager.UI: its child, so it is kept with it from the lobby to the machines.
	static UILogic CreateUI(Transform manager)
	{
		GameObject go = new GameObject("UI");
		go.transform.SetParent(manager, false);
		UILogic ui = go.AddComponent<UILogic>();
		ui.ModalBG = Sprite(go.transform, "ModalBG");
		ui.ModalBG.AddComponent<tk2dUIItem>(); // the dimmed background is clickable (tournament windows close on it)
		ui.ModalPrefab = Sprite(go.transform, "ModalPrefab");
		ui.ModalPrefab.SetActive(false);
		ProgressPrefabs.TournamentWindows(ui);
		EngineHost.Wire(ui);
		ui.SlotUI = new[] { ui.SlotMachineUIParent }; // the HUD that a bonus game hides
		LegacyMachineScenes.AddLegacyUI(ui);
		return ui;
	}

	static GameObject Sprite(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.AddComponent<tk2dSprite>();
		return go;
	}
}
