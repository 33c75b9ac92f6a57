using System;
using System.Collections;
using UnityEngine;

namespace Common
{
	// Loads the remote config from the content server; when that has not succeeded within the timeout
	// (or failed), from the newer of the data folder's copy and the app's Resources "Config".
	public class LoadRemoteConfig : IInitStep
	{
		private readonly RemoteConfig config;
		private readonly UnityRunner runner;
		private readonly float timeoutSeconds;

		public LoadRemoteConfig(RemoteConfig config, UnityRunner runner, float timeoutSeconds)
		{
			this.config = config;
			this.runner = runner;
			this.timeoutSeconds = timeoutSeconds;
		}

		public string Name
		{
			get { return "LoadRemoteConfig"; }
		}

		public void Run(Action onComplete)
		{
			runner.StartCoroutine(Load(onComplete));
		}

		private IEnumerator Load(Action onComplete)
		{
			bool webDone = false;
			runner.StartCoroutine(LoadFromWeb(() => webDone = true));

			float deadline = Time.realtimeSinceStartup + timeoutSeconds;
			while (!webDone && Time.realtimeSinceStartup < deadline)
			{
				yield return null;
			}

			if (!config.Loaded)
			{
				config.CancelWebLoad = true;
				config.LoadFromDisk();
			}

			onComplete();
		}

		private IEnumerator LoadFromWeb(Action onDone)
		{
			yield return runner.StartCoroutine(config.LoadFromWeb());
			onDone();
		}
	}
}
