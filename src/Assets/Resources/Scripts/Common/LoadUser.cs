/*
 * Runs UserManager.Instance.Initialize as a coroutine and completes only after it finishes, so
 * dependent steps see the loaded user.
 */
using System;
using System.Collections;

namespace Common
{
	// Loads the player's save, or makes a new player (UserManager.Initialize).
	public class LoadUser : IInitStep
	{
		private readonly UnityRunner runner;

		public LoadUser(UnityRunner runner)
		{
			this.runner = runner;
		}

		public string Name
		{
			get { return "LoadUser"; }
		}

		public void Run(Action onComplete)
		{
			runner.StartCoroutine(Load(onComplete));
		}

		private IEnumerator Load(Action onComplete)
		{
			yield return runner.StartCoroutine(UserManager.Instance.Initialize());
			onComplete();
		}
	}
}
