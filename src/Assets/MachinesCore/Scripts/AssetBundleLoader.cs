/*
 * Downloads a versioned asset bundle through Unity's cache-or-download request and retries failed
 * or empty results. It then either unloads the bundle again (cache warming) or loads the main
 * asset or a named asset into Machine. Optional progress coroutines run on UnityRunner alongside
 * the load: the bar's first half tracks the download and its second half tracks the asset load.
 * Stats events mark the start, each retry, a final failure and success. Cleanup is meant to follow
 * a successful non-warming load, since it relies on Bundle having been set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleLoader
{
	/// <summary>
	/// Reset to null at the start of every load and left null when the load does not succeed.
	/// </summary>
	public Object Machine = null;
	public AssetBundle Bundle;
	public WWW m_WWW = null;
	/// <summary>
	/// When true, an already cached version returns at once, and a fresh download is unloaded right
	/// after it lands in the cache.
	/// </summary>
	public bool warmCache = false;

	public IEnumerator LoadBundle(string url, int version, string machineName, LoadingBar progressBar = null)
	{
		Machine = null;
		StatsManager.Instance.LogEvent("MachineLoadStart", new Dictionary<string, object> { { "machine", machineName } });

		// Cache queries are only meaningful once the caching system is ready, so the coroutine
		// polls once per frame.
		while (!Caching.ready)
		{
			yield return null;
		}
		// Captured before any request so that the success event can say whether the bundle came
		// from cache or network.
		bool cached = Caching.IsVersionCached(url, version);
		if (cached && warmCache)
		{
			yield break;
		}
		m_WWW = WWW.LoadFromCacheOrDownload(url, version);

		if(progressBar != null)
			UnityRunner.Instance.StartCoroutine(this.UpdateDownloadProgress(m_WWW, progressBar));
		
		yield return m_WWW;
		int retryCount = 0;
		bool success = true;
		// The first pass does not log a retry. Passes with retryCount 0, 1 and 2 each issue a new
		// request; on the fourth pass retryCount is 3, so failure is logged and the loop ends
		// after at most three retries.
		while (m_WWW.error != null || m_WWW.assetBundle == null)
		{
			if (retryCount != 0)
			{
				StatsManager.Instance.LogEvent("MachineLoadRetry", new Dictionary<string, object> { { "machine", machineName } });
			}
			success = false;
			if(retryCount > 2)
			{
				StatsManager.Instance.LogEvent("MachineLoadFail", new Dictionary<string, object> { { "machine", machineName } });
				break;
			}
			retryCount++;
			//force try a new load
			UnityEngine.Debug.Log("[HTTP FAIL] ATTEMPTING RELOAD " + url + m_WWW.error);
			// Marks the path where a request with a deliberately wrong checksum is issued, so that
			// its CRC error is expected and handled below.
			bool suspectCorrupt = false;
			if (m_WWW.error == null)
			{
				UnityEngine.Debug.LogError("[HTTP FAIL] EMPTY BUNDLE, SUSPECT CORRUPT " + url);
				m_WWW.Dispose();
				suspectCorrupt = true;
				m_WWW = WWW.LoadFromCacheOrDownload(url, version, 1); //1 will always fail crc, but will remove old cache file
			}
			else
			{
				UnityEngine.Debug.LogWarning("[HTTP FAIL] RETRYING ON ERROR" + url + ":" + m_WWW.error);
				if (m_WWW.error.Contains("CRC"))
				{
					// The error text is split on spaces and its sixth word, with dots removed, is
					// parsed as a hexadecimal checksum for the next request.
					string[] parts = m_WWW.error.Split(' ');
					uint crc2 = 0;
					crc2 = System.Convert.ToUInt32(parts[5].Replace(".", string.Empty), 16);
					Debug.Log("NEW CRC2 IS " + crc2);
					m_WWW.Dispose();
					m_WWW = WWW.LoadFromCacheOrDownload(url, version, crc2);
				}
				else
				{
					m_WWW.Dispose();
					m_WWW = WWW.LoadFromCacheOrDownload(url, version);
				}
			}
			yield return m_WWW;
			UnityEngine.Debug.Log("[HTTP FAIL] RETRYING COMPLETED " + url);
			if (m_WWW.error != null)
			{
				//got a crc2 maybe?
				if (suspectCorrupt && m_WWW.error.Contains("CRC"))
				{
					UnityEngine.Debug.LogError("[HTTP FAIL] CRC CHECK " + url + m_WWW.error);
					string[] parts = m_WWW.error.Split(' ');
					uint crc = 0;
					crc = System.Convert.ToUInt32(parts[5].Replace(".", string.Empty), 16);
					m_WWW.Dispose();
					m_WWW = WWW.LoadFromCacheOrDownload(url, version, crc);
					yield return m_WWW;
					success = m_WWW.error == null && m_WWW.assetBundle != null;
				}
				else
				{
					UnityEngine.Debug.LogWarning("[HTTP FAIL] RETRY HIT ERROR " + url + m_WWW.error);
				}
			}
			else if (m_WWW.assetBundle != null)
			{
				UnityEngine.Debug.Log("[HTTP FAIL] RETRY SUCCEEDED " + m_WWW.assetBundle);
				success = true;
				break;
			}
		}
		// After a final failure nothing is assigned, so Machine stays null and LatestLoader is
		// unchanged.
		if (success)
		{
			if(cached)
				StatsManager.Instance.LogEvent("MachineLoadedFromCache", new Dictionary<string, object> { { "machine", machineName } });
			else
				StatsManager.Instance.LogEvent("MachineLoadedFromNet", new Dictionary<string, object> { { "machine", machineName } });

			if (this.warmCache)
			{
				Debug.Log("Request was only to warm the cache. Unloading assetBundle");
				m_WWW.assetBundle.Unload(true);
			}
			else
			{
				AssetBundle bundle = m_WWW.assetBundle;
				// With no asset name there is no asynchronous step, so the bar jumps straight to
				// full.
				if (machineName == string.Empty || machineName == null)
				{
					this.Machine = bundle.mainAsset;
					if(progressBar != null)
						progressBar.Value = 1;
				}
				else
				{
					AssetBundleRequest machineLoadRequest = bundle.LoadAssetAsync(machineName);

					if(progressBar != null)
					{
						UnityRunner.Instance.StartCoroutine(UpdateLoadAssetBundleProgress(machineLoadRequest, progressBar));
					}

					yield return machineLoadRequest;
					Machine = machineLoadRequest.asset;
				}

				Bundle = bundle;
				// Set only after a successful non-warming load.
				SlotLoader.LatestLoader = this;
			}

			// The request is disposed once the bundle has been taken; Bundle keeps the reference
			// for Cleanup.
			m_WWW.Dispose();
			m_WWW = null;
		}
	}
	
	public IEnumerator UpdateDownloadProgress(WWW www, LoadingBar progressBar)
	{
		while (!www.isDone)
		{
			// Download maps onto the first half of the bar; for example, progress 0.6 shows as
			// 0.3.
			progressBar.Value = www.progress * 0.5f;
			yield return null;
		}
    }

	public IEnumerator UpdateLoadAssetBundleProgress(AssetBundleRequest request, LoadingBar progressBar)
	{
		while (!request.isDone)
		{
			// Asset loading fills the second half; for example, progress 0.4 shows as 0.5 + 0.2 =
			// 0.7.
			progressBar.Value = 0.5f + (request.progress * 0.5f);
			yield return null;
		}

	}
	
	public void Cleanup()
	{
		// Passing false keeps assets already loaded, such as Machine, alive while releasing the
		// bundle itself.
		Bundle.Unload(false);
	}
}
