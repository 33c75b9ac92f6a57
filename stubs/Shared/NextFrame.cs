// Shared by the service stand-ins (stores, Talvirio, RT tournaments): answers of a stand-in server are
// delivered on a later frame of the player loop, as a real network answer would be, by a hidden object
// kept across scene loads (created on first use, from the main thread).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
	internal static class NextFrame
	{
		static readonly Queue<Action> s_Queue = new Queue<Action>();
		static readonly List<Action> s_EveryFrame = new List<Action>();
		static NextFrameRunner s_Runner;

		public static void Post(Action action)
		{
			EnsureRunner();
			s_Queue.Enqueue(action);
		}

		public static void EveryFrame(Action action)
		{
			EnsureRunner();
			s_EveryFrame.Add(action);
		}

		internal static void EnsureRunner()
		{
			if (s_Runner == null)
			{
				// A runner destroyed by an engine restart: answers still on their way to that run are lost with it.
				if (!ReferenceEquals(s_Runner, null))
				{
					s_Queue.Clear();
				}
				GameObject go = new GameObject("StandInServices");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_Runner = go.AddComponent<NextFrameRunner>();
			}
		}

		internal static void RunPending()
		{
			foreach (Action action in s_EveryFrame.ToArray())
			{
				action();
			}
			for (int n = s_Queue.Count; n > 0; n--)
			{
				s_Queue.Dequeue()();
			}
		}
	}

	internal sealed class NextFrameRunner : MonoBehaviour
	{
		void Update()
		{
			NextFrame.RunPending();
		}
	}
}
