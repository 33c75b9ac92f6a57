/*
 * Downloads the bundle config from the content server in a coroutine and, on success, overwrites
 * the data-folder copy. It then compares the save's, Resources' and disk's versions and stores the
 * highest in the user's save before completing.
 */
using System;
using System.Collections;
using System.IO;
using Engine;
using UnityEngine;

namespace Common
{
	// Gives the player the newest bundle config (lobby layouts, machine bundles): the content server's
	// (kept in the data folder), the data folder's, the app's Resources "Bundles" or the one the save holds.
	public class LoadBundleConfig : IInitStep
	{
		private readonly UnityRunner runner;
		private readonly string fileName;

		public LoadBundleConfig(UnityRunner runner, string fileName)
		{
			this.runner = runner;
			this.fileName = fileName;
		}

		public string Name
		{
			get { return "LoadBundleConfig"; }
		}

		public void Run(Action onComplete)
		{
			runner.StartCoroutine(Load(onComplete));
		}

		private IEnumerator Load(Action onComplete)
		{
			string diskPath = Path.Combine(Application.persistentDataPath, fileName);

			// A failed or empty download leaves any earlier disk copy untouched, and the step
			// still goes on.
			using (var www = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + fileName))
			{
				yield return www;

				if (string.IsNullOrEmpty(www.error) && www.bytes != null && www.bytes.Length > 0)
				{
					File.WriteAllBytes(diskPath, www.bytes);
				}
			}

			User user = UserManager.Instance.User;
			BundleConfig newest = user.LastBundleConfig;

			// Candidates are checked in the order save, Resources, disk. For example, with save 5,
			// Resources 5 and disk 7, the disk copy wins; if all three were 5, the save's copy
			// would stay.
			newest = Newer(newest, Read(((TextAsset)Resources.Load("Bundles")).bytes));
			if (File.Exists(diskPath))
			{
				// An unreadable disk file is logged and skipped; only the disk read is guarded.
				try
				{
					newest = Newer(newest, Read(File.ReadAllBytes(diskPath)));
				}
				catch (Exception e)
				{
					Debug.LogWarning("Could not read " + diskPath + ": " + e.Message);
				}
			}

			user.LastBundleConfig = newest;
			onComplete();
		}

		private static BundleConfig Read(byte[] data)
		{
			using (var stream = new MemoryStream(data))
			{
				return BundleConfig.LoadConfig(stream);
			}
		}

		private static BundleConfig Newer(BundleConfig current, BundleConfig candidate)
		{
			// The candidate wins only when its version is strictly greater, so on a tie the
			// earlier one is kept.
			return current == null || candidate.ConfigVersion > current.ConfigVersion ? candidate : current;
		}
	}
}
