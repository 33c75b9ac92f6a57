using System;
using System.Collections;
using UnityEngine;

namespace Common
{
	// Starts the Parse plugin with the keys of the platform config (DynamicParseInitializeBehaviour, kept
	// for the whole game; ParseRequestManager waits for it) and completes once it has started.
	public class InitPlugins : IInitStep
	{
		public string Name
		{
			get { return "InitPlugins"; }
		}

		public void Run(Action onComplete)
		{
			var parseObject = new GameObject("ParseInitializeBehaviour");
			UnityEngine.Object.DontDestroyOnLoad(parseObject);
			DynamicParseInitializeBehaviour parse = parseObject.AddComponent<DynamicParseInitializeBehaviour>();
			UnityRunner.Instance.StartCoroutine(WaitForStart(parse, onComplete));
		}

		private static IEnumerator WaitForStart(DynamicParseInitializeBehaviour parse, Action onComplete)
		{
			while (!parse.Initialized)
			{
				yield return null;
			}

			onComplete();
		}
	}
}
