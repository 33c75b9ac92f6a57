using Engine;
using UnityEngine;

/// <summary>
/// The lobby's missions: the display of the missions' secondary resource (the ResourceConfig resource, e.g. energy),
/// the campaign map (a StageCard per stage: the active one opens MissionSelectDialog), the free-play machines, and
/// MissionCompleteDialog on coming back from a completed mission. A chosen mission's machine is loaded from here.
/// </summary>
public class LobbyMissionLogic : MonoBehaviour
{
	public tk2dTextMesh SecondaryResource;
	public StageCard StageCardPrefab;
	public Transform StageMap;
	public tk2dUIItem FreePlayButton;

	private void Start()
	{
		UpdateSecondaryResource();

		// The running mission is paused first, even when no stages are loaded.
		MissionManager.Instance.PauseActiveMission();
		StageManager stages = StageManager.Instance;
		// With no stages Start stops here, so there are no stage cards, no free-play handler and
		// no completed-mission dialog.
		if (stages.Stages == null)
		{
			return;
		}
		foreach (Stage stage in stages.Stages)
		{
			StageCard card = Instantiate(StageCardPrefab);
			card.name = "Stage" + stage.ID;
			card.transform.parent = StageMap;
			// A stage without path points is placed at the map's origin.
			card.transform.localPosition = stage.PathData.Count > 0 ? (Vector3)stage.PathData[0].Coords : Vector3.zero;
			card.Init(stage);
			card.OnClick += StageCard_OnClick;
		}
		if (FreePlayButton != null)
		{
			FreePlayButton.OnClick += FreePlayButton_OnClick;
		}

		Mission completed = MissionManager.Instance.LastCompletedMission;
		if (completed != null)
		{
			// Cleared even when no stage is active; in that case the dialog is skipped.
			MissionManager.Instance.LastCompletedMission = null;
			Stage next = stages.GetActiveStage();
			if (next != null)
			{
				MissionCompleteDialog dialog = UI.DialogManager.CreateAndQueueDialog<MissionCompleteDialog>("MissionCompleteDialog");
				dialog.Init(completed.Stage, completed, next);
				dialog.OnMissionSelect += OnMissionSelect;
			}
		}
	}

	/// <summary>
	/// Looked up anew on every use; nothing is cached.
	/// </summary>
	private UILogic UI
	{
		get { return FindObjectOfType<UILogic>(); }
	}

	public void UpdateSecondaryResource()
	{
		ResourceConfig config = PlatformConstants.GetConfig<ResourceConfig>();
		if (SecondaryResource == null || config == null)
		{
			return;
		}
		SecondaryResource.text = Util.CreditFormat(UserManager.Instance.User.GetResource(config.ResourceName).Count, false, false, Util.DecimalFormat.NoDecimals);
		SecondaryResource.Commit();
	}

	private void StageCard_OnClick(Stage stage, DownloadableLobbyCard card)
	{
		MissionSelectDialog dialog = UI.DialogManager.CreateAndQueueDialog<MissionSelectDialog>("MissionSelectDialog");
		dialog.Init(stage);
		dialog.OnMissionSelect += OnMissionSelect;
	}

	private void FreePlayButton_OnClick()
	{
		MissionFreePlayDialog dialog = UI.DialogManager.CreateAndQueueDialog<MissionFreePlayDialog>("MissionFreePlayDialog");
		dialog.Init();
		dialog.OnMissionSelect += OnMissionSelect;
	}

	// The widget has started the mission (or none, in free play): off to its machine.
	private void OnMissionSelect(string machine, Mission mission, DownloadableLobbyCard card)
	{
		// Open dialogs are closed before the machine loads.
		UI.DialogManager.CloseAllDialogs();
		// A machine not found in the last bundle config is loaded as "Local".
		BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == machine);
		LobbyBaseBehaviour lobby = FindObjectOfType<LobbyBaseBehaviour>();
		lobby.TransitionToSlot(machine, bundle != null ? bundle.LoadType : "Local", card);
	}
}
