/*
 * Keeps one persistent manager object that, once per session and only with network access, fetches
 * the game data file to persistent storage and pulls the lobby-cards bundle into Unity's cache. It
 * also reports whether a machine bundle is cached and how far a tracked download has got. Bundle
 * descriptions come from the user's last bundle config, and every bundle URL is built by
 * GetBundleUrl so cache checks and downloads use the same key.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;
using System;

public class AssetBundleManager : MonoBehaviour
{
	public event Action OnLoadError;
	private readonly string platformFolder;
	public bool PromotedDownloadFailure;
	/// <summary>
	/// Filled lazily by Instance and kept for later calls.
	/// </summary>
	private static AssetBundleManager instance;
	/// <summary>
	/// Keyed by bundle description; GetProgress scans it by bundle name.
	/// </summary>
	private readonly Dictionary<BundleDescription, WWW> CurrentDownloads;
	/// <summary>
	/// Stops DownloadNewGameDataAndLobbyCards from downloading more than once while this instance
	/// lives, even if the first attempt failed.
	/// </summary>
	private bool attemptedDownloadThisSession = false;

	private AssetBundleManager()
	{
		platformFolder = "Android/";
		PromotedDownloadFailure = false;
		CurrentDownloads = new Dictionary<BundleDescription, WWW>();
	}

	public static AssetBundleManager Instance
	{
		get
		{
			if (instance == null)
			{
				// Reuses a manager already in the scene; only when none exists is a new GameObject
				// created to host one.
				instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager ??
				           new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			}
			return instance;
		}
	}
	
	void Awake()
	{
		// Keeps the singleton alive across scene loads so coroutines and the download table
		// survive.
		DontDestroyOnLoad(gameObject);
	}

	void Start() 
	{
		DontDestroyOnLoad(gameObject);
	}

	public void DownloadNewData() 
	{
		// The coroutine needs a MonoBehaviour to run on, so this component hosts it.
		this.StartCoroutine(DownloadNewGameDataAndLobbyCards());
	}

	public IEnumerator DownloadNewGameDataAndLobbyCards()
	{
		// Download new game data
		if (Application.internetReachability != NetworkReachability.NotReachable && attemptedDownloadThisSession == false)
		{
			// Set before the first yield, so a second call made while this one waits skips the
			// downloads.
			attemptedDownloadThisSession = true;
			using (WWW gamewww = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/Game.bytes"))
			{
				yield return gamewww;
				if (string.IsNullOrEmpty(gamewww.error))
				{
					// Lets FindVersionNumber read the downloaded bytes; the version is only
					// logged.
					Stream s = new MemoryStream(gamewww.bytes);
					UnityEngine.Debug.Log("Game file loaded from Net");
					// write game file.
					System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + PreLobbyLogic.DISK_GAME_BYTES_NAME, gamewww.bytes);
					GameConfigTracker gameConfigTrackerScript = GameObject.Find("GameConfigTracker").GetComponent<GameConfigTracker>();
					int webVersion = Engine.GameConfig.FindVersionNumber(s);
					gameConfigTrackerScript.addExtraInfo("Found web version: " + webVersion);
				}
			}
			
			// Download new lobby cards.
			if (!Caching.IsVersionCached(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + this.platformFolder + "LobbyCards.unity3d", UserManager.Instance.User.LastBundleConfig.LobbyCardsVersion))
			{
				// Stores the bundle in Unity's cache under this URL and version, so a later
				// IsVersionCached check with the same pair succeeds; the bundle itself is not used
				// here.
				using (WWW cardswww = WWW.LoadFromCacheOrDownload(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + this.platformFolder + "LobbyCards.unity3d", UserManager.Instance.User.LastBundleConfig.LobbyCardsVersion))
				{
					yield return cardswww;
					if (string.IsNullOrEmpty(cardswww.error))
					{
						Debug.Log("Lobby cards loaded from net");
					}
				}
			}
		}
	}

	public bool IsMachineLoaded(string name)
	{
		// Takes the first config entry with a matching name; an unknown name returns false.
		BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == name);
		if (bundle != null)
		{
			string url = GetBundleUrl(bundle);
			// True only if this exact version is cached under the same URL the loader downloads
			// from.
			return Caching.IsVersionCached(url, bundle.Version);
		}
		return false;
	}

	public float GetProgress(string name)
	{
		foreach (BundleDescription bundle in this.CurrentDownloads.Keys)
		{
			if (bundle.Name == name)
			{
				return this.CurrentDownloads[bundle].progress;
			}
		}
		// Returns 0 when no tracked download has this name.
		return 0;
	}

	public static string GetBundleUrl(BundleDescription bundle)
	{
		// SlotLoader downloads through this URL too, so its cache entries match what
		// IsMachineLoaded checks.
		return bundle.GetURL("Android/", PlatformConstants.GAME_VERSION + "/");
	}
}
