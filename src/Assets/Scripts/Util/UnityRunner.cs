using System;
using System.Collections.Generic;
using UnityEngine;

// A persistent MonoBehaviour that runs coroutines for plain classes, and runs actions queued from any
// thread on the main thread (in its Update, in the order they were queued).
public class UnityRunner : MonoBehaviour
{
	private static UnityRunner instance;
	private static readonly Queue<Action> QueuedActions = new Queue<Action>();

	public static UnityRunner Instance
	{
		get
		{
			if (instance == null)
			{
				var runnerObject = new GameObject("UnityRunner");
				DontDestroyOnLoad(runnerObject);
				instance = runnerObject.AddComponent<UnityRunner>();
			}

			return instance;
		}
	}

	public static void QueueActionStatic(Action action)
	{
		lock (QueuedActions)
		{
			QueuedActions.Enqueue(action);
		}
	}

	public void QueueAction(Action action)
	{
		QueueActionStatic(action);
	}

	private void Update()
	{
		int count;
		lock (QueuedActions)
		{
			count = QueuedActions.Count;
		}

		// Actions queued while these run wait for the next frame.
		for (int i = 0; i < count; i++)
		{
			Action action;
			lock (QueuedActions)
			{
				action = QueuedActions.Dequeue();
			}

			action();
		}
	}
}
