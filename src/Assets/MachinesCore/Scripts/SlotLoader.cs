/*
 * Runs the machine-loading scene. Start prepares the UI, reads the scene's LoadTarget and records
 * stats, then either loads the machine prefab from Resources or downloads its asset bundle, and
 * the loading bar follows progress in both cases. Both paths end in InstantiateMachine, which
 * removes the target and this loader and creates the machine. A missing target, bundle config
 * entry or downloaded machine sends the player back to the LobbyLoader scene.
 */
using UnityEngine;
using System.Collections;
using Engine;

using System;

public class SlotLoader : MonoBehaviour
{
	public LoadingBar Progress;
	public Camera LoadCam;
	/// <summary>
	/// Static so the values outlive this loader; any previous loader is cleaned up and cleared at
	/// the start of each load.
	/// </summary>
	public static AssetBundleLoader LatestLoader;
	public static string LatestMachine;

	public GameObject ReelPrefab;

	/// <summary>
	/// A coroutine so that yield break can stop the load early.
	/// </summary>
	private IEnumerator Start()
	{
		StatsManager.Instance.QuickEvent("MachineLoad_Started", false);

		UILogic ui = FindObjectOfType<UILogic>();
		if (ui != null)
		{
			ui.DialogManager.CloseForTransition();
		}
		
		if (LoadCam != null)
		{
			LoadCam.transparencySortMode = TransparencySortMode.Orthographic;
		}
		UILogic UI = (UILogic)FindObjectOfType(typeof(UILogic));
		if (UI != null)
		{
			UI.Camera.clearFlags = CameraClearFlags.SolidColor;
		}
		LoadTarget target = (LoadTarget)(FindObjectOfType(typeof(LoadTarget)));
		if (target == null)
		{
			StatsManager.Instance.QuickEvent("MachineLoad_CouldNotFindTarget", false);
			// With no target there is nothing to load, so control returns to the lobby.
			Application.LoadLevel("LobbyLoader");
			yield break;
		}
		Progress.Value = 0;

		// Machines whose name contains "Hourly" skip the load ad hook.
		if(!target.MachineName.Contains("Hourly"))
		{
			AdManager.Instance.TriggerAdHook("slot_machine_load");
		}

		// Set before loading so InstantiateMachine can pass the machine name to ChallengeManager.
		LatestMachine = target.MachineName;

		StatsManager.Instance.FTUEMilestone("ftue_load_" + target.MachineName);

		if (LatestLoader != null)
		{
			LatestLoader.Cleanup();
			LatestLoader = null;
		}

		IEnumerator downloadOp;
		// For a "Local" target named "Gold", the Resources asset "GoldMachine" is loaded; any
		// other load type downloads a bundle.
		if (target.LoadType == "Local")
		{
			downloadOp = LoadLocalAsync(Resources.LoadAsync(target.MachineName + "Machine"));
			
		} 
		else
		{
			downloadOp = Download(target);
		}

		// Started, not awaited, so Start finishes while the load runs.
		StartCoroutine(downloadOp);
	}

	private IEnumerator LoadLocalAsync(ResourceRequest targetRequest)
	{
		// Copies request progress, from 0 to 1, into the bar each frame until the load is done.
		while (!targetRequest.isDone)
        {
        	Progress.Value = targetRequest.progress;
			yield return null;
		}
        
		GameObject instantiateTarget = targetRequest.asset as GameObject;

		StartCoroutine(InstantiateMachine(instantiateTarget));		
	}

	private IEnumerator InstantiateMachine(GameObject instantiateTarget)
	{
		StatsManager.Instance.QuickEvent("MachineLoad_Completing", false);
		LoadTarget target = (LoadTarget)FindObjectOfType(typeof(LoadTarget));
		// Destroy takes effect at the end of the frame, so the rest of this step still runs before
		// the loader object goes away.
		Destroy(target.gameObject);
		Destroy(gameObject);

		GameLogic logic = ((GameObject)Instantiate(instantiateTarget)).GetComponentInChildren<GameLogic>();
		if (logic != null)
		{
			// Gives the machine's GameLogic, if it has one, the reel prefab set on this loader.
			logic.ReelPrefab = this.ReelPrefab;
		}

		ChallengeManager.Instance.OnEnterMachine(LatestMachine);
		StatsManager.Instance.QuickEvent("MachineLoad_Instantiated", false);
		yield return null;
	}

	private IEnumerator Download(LoadTarget target)
	{
		AssetBundleLoader loader = new AssetBundleLoader();
		BundleDescription bundle =
			UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == target.MachineName);
		Debug.Log("Downloading: " + target.MachineName);

		// Machine not listed in the user's bundle config, so return to the lobby.
		if (bundle == null)
		{
			Application.LoadLevel("LobbyLoader");
			yield break;
		}

		//Download the bundle for the requested slot machine game
		string url = AssetBundleManager.GetBundleUrl(bundle);
		// Waits for the bundle at the shared URL and version, then loads the asset named the
		// machine name plus "Machine".
		yield return this.StartCoroutine(loader.LoadBundle(url, bundle.Version, target.MachineName + "Machine", Progress));
		// Machine stays null if the download or asset load failed.
		if (loader.Machine != null)
		{
			StartCoroutine(InstantiateMachine((GameObject) loader.Machine));
		}
		else
		{
			Application.LoadLevel("LobbyLoader");
		}
	}
}
