// Stand-in for Unity's Application, Time, Screen, SystemInfo, Input and Debug: values the host controls,
// simulated time that advances per frame, logging to stdout/stderr.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					// Data lives in GAME_DATA_DIR or, when that is unset or empty, a fixed folder
					// under the home directory, created on every read if missing; Unity's Linux
					// player uses ~/.config/unity3d with the company and product names.
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ClassicQuest");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static string unityVersion
		{
			get { return "5.6.7f1"; }
		}

		public static NetworkReachability internetReachability
		{
			get { return EngineHost.Reachability; }
		}

		public static string loadedLevelName
		{
			get { return Runtime.s_SceneName; }
		}

		public static void LoadLevel(string name)
		{
			Runtime.RequestLoad(name, false, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Runtime.RequestLoad(name, true, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(int index)
		{
			return LoadLevelAdditiveAsync(Runtime.SceneName(index));
		}

		public static void ExternalEval(string script)
		{
			Debug.Log("ExternalEval: " + script);
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
			EngineHost.OpenedUrls.Add(url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineHost.Quit();
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Time
	{
		static float s_Time;
		static float s_DeltaTime;
		static float s_UnscaledTime;
		static float s_UnscaledDeltaTime;
		static int s_FrameCount;
		internal static float s_FixedTime;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		/// <summary>
		/// Simulated, not the real clock: it grows by Runtime.FrameStep on each call to Advance
		/// whatever timeScale is, where Unity reports real seconds since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static int frameCount { get { return s_FrameCount; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = Runtime.FrameStep;

		public static float timeSinceLevelLoad
		{
			get { return s_Time - Runtime.s_LevelLoadTime; }
		}

		internal static void Advance()
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = Runtime.FrameStep;
			s_DeltaTime = Runtime.FrameStep * timeScale;
			s_UnscaledTime += s_UnscaledDeltaTime;
			s_Time += s_DeltaTime;
		}

		internal static void Reset()
		{
			s_Time = 0f;
			s_DeltaTime = 0f;
			s_UnscaledTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_FrameCount = 0;
			s_FixedTime = 0f;
			timeScale = 1f;
			fixedDeltaTime = Runtime.FrameStep;
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public enum ScreenOrientation
	{
		LandscapeLeft = 3,
		AutoRotation = 5
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int maxTextureSize { get { return 4096; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "Headless"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();

		internal static void Press(KeyCode key)
		{
			s_Pressed.Add(key);
		}

		internal static void ClearPresses()
		{
			s_Pressed.Clear();
		}

		public static Vector3 mousePosition
		{
			get { return EngineHost.MousePosition; }
		}

		/// <summary>
		/// True for a key from the call to Press until ClearPresses empties the set, whereas Unity
		/// returns true only in the frame the key went down.
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return s_Pressed.Contains(key);
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			if (!EngineHost.Quiet)
			{
				Console.Out.WriteLine(message);
			}
		}

		public static void LogWarning(object message)
		{
			if (!EngineHost.Quiet)
			{
				Console.Out.WriteLine("Warning: " + message);
			}
		}

		public static void LogError(object message)
		{
			EngineHost.Errors.Add(Convert.ToString(message));
			Console.Error.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			EngineHost.Errors.Add(exception.ToString());
			Console.Error.WriteLine("Exception: " + exception);
		}
	}
}
