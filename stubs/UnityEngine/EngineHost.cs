// The host side of the Unity stand-in (not part of Unity): what start/ and the tests use to register scenes and
// prefabs, create scene roots, advance frames, press keys and read the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public interface IScreenText
	{
		string ScreenText { get; }
	}

	public static class EngineHost
	{
		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static bool Quiet { get; set; }

		public static bool HasQuit { get; private set; }

		public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static Vector3 MousePosition { get; set; }

		// Where every http(s) request the game makes to an address it names goes instead (path and query kept):
		// this machine. Env GAME_SERVER: "http://host:port" or a "file:///folder" read as the server's files.
		// The default port has no server, so such requests fail as offline.
		public static string ServerAddress { get; set; } = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:9";

		public static readonly List<string> OpenedUrls = new List<string>();

		public static readonly List<string> Errors = new List<string>();

		public static void RegisterScene(string name, Action build)
		{
			Runtime.s_Scenes[name] = build;
		}

		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			Resources.s_Prefabs[path] = build;
		}

		public static T CreateRoot<T>(string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.m_ActiveSelf = false;
			T component = go.AddComponent<T>();
			Wiring.Wire(component);
			go.SetActive(true);
			return component;
		}

		public static void Wire(Component component)
		{
			Wiring.Wire(component);
		}

		public static void LoadScene(string name)
		{
			Runtime.DoLoad(name, false);
		}

		public static string SceneName
		{
			get { return Runtime.s_SceneName; }
		}

		public static void Frame()
		{
			Runtime.Frame();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Runtime.Frame();
			}
		}

		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond())
				{
					return true;
				}
				Runtime.Frame();
			}
			return cond();
		}

		public static void Pause(bool paused)
		{
			Runtime.Broadcast("OnApplicationPause", paused);
		}

		public static void Quit()
		{
			if (!HasQuit)
			{
				HasQuit = true;
				Runtime.Broadcast("OnApplicationQuit", null);
			}
		}

		public static void PressKey(KeyCode key)
		{
			Input.Press(key);
		}

		public static GameObject Find(string nameOrPath)
		{
			return Runtime.FindByPath(nameOrPath);
		}

		public static void Reset()
		{
			Runtime.Reset();
			Resources.ClearCache();
			Caching.CleanCache();
			OpenedUrls.Clear();
			Errors.Clear();
			HasQuit = false;
		}

		public static string DumpScreen()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("scene {0}  frame {1}  time {2:F2}\n", Runtime.s_SceneName, Time.frameCount, Time.time);
			foreach (GameObject go in Runtime.SceneObjects().Where(g => g.transform.m_Parent == null && g.activeInHierarchy))
			{
				Dump(go.transform, 0, sb);
			}
			return sb.ToString();
		}

		static bool Dump(Transform t, int depth, StringBuilder sb)
		{
			string text = string.Join(" | ", t.m_GameObject.m_Components.OfType<IScreenText>()
				.Where(c => !((Component)c).m_Destroyed && (!(c is Behaviour b) || b.enabled))
				.Select(c => c.ScreenText).Where(s => !string.IsNullOrEmpty(s)));
			StringBuilder children = new StringBuilder();
			bool shown = false;
			foreach (Transform child in t.m_Children.ToArray())
			{
				if (child.m_GameObject.activeInHierarchy)
				{
					shown |= Dump(child, depth + 1, children);
				}
			}
			if (text.Length == 0 && !shown)
			{
				return false;
			}
			sb.Append(new string(' ', depth * 2));
			sb.Append(text.Length > 0 ? t.Path + ": " + text.Replace("\n", "\\n") : t.name);
			sb.Append('\n');
			sb.Append(children);
			return true;
		}
	}
}
