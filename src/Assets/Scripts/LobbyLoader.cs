/*
 * Fetches a lobby asset bundle by URL and version, either from Unity's cache or by download, and
 * loads from it the prefab named after the file into LobbyBG. Load must run as a coroutine to its
 * end before LobbyBG is read, and IsCached checks the same URL and version.
 */
using Engine;
using UnityEngine;
using RTTournaments;
using System;
using System.Collections;
using System.Collections.Generic;

public class LobbyLoader
{
  public WWW Request { get; private set; }
  public GameObject LobbyBG { get; private set; }
  public LobbyConfig LobbyConfig { get; private set; }
  public AssetBundle Asset { get; private set; }

  public LobbyLoader(LobbyConfig lobbyConfig)
  {
    LobbyConfig = lobbyConfig;
  }

  public bool IsCached()
  {
    return Caching.IsVersionCached(GetAssetUrl(), LobbyConfig.Version);
  }

  public IEnumerator Load()
  {
    while (!Caching.ready)
    {
      yield return null;
    }

    Request = WWW.LoadFromCacheOrDownload(GetAssetUrl(), LobbyConfig.Version);
    yield return Request;
    Asset = Request.assetBundle;

    // On a failed download Asset is null and LobbyBG stays null.
    if (Asset != null)
    {
      // The prefab name is the filename up to its first dot, so "lobby.bundle" gives "lobby".
      string prefabName = LobbyConfig.Filename.Substring(0, LobbyConfig.Filename.IndexOf("."));
      AssetBundleRequest prefabRequest = Asset.LoadAssetAsync(prefabName);
      yield return prefabRequest;
      LobbyBG = prefabRequest.asset as GameObject;
      Asset.Unload(false);
    }
  }

  public string GetAssetUrl()
  {
    // {Base}/Content/{Game Version}/{Platform}/Lobbies/{Filename}
    return PlatformConstants.REMOTE_GAME_BASE + "/" +
        "Content/" +
        PlatformConstants.GAME_VERSION + "/" +
        Util.GetPromoPlatform() +
        "/Lobbies/" +
        LobbyConfig.Filename;
  }
}
