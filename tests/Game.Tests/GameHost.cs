using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Starts the game as start/ does, each test on a fresh data folder and a fresh engine: the player loop, the
// scenes and the game's singletons and static events are reset (nothing else in the game is).
public static class GameHost
{
	static bool s_Registered;

	public static string DataDir { get; private set; }

	public static void Start(string firstScene = "PreLobby", bool newDataDir = true)
	{
		EngineHost.Reset();
		EngineHost.Quiet = true;
		ResetStatics();
		if (newDataDir || DataDir == null)
		{
			DataDir = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		}
		if (!s_Registered)
		{
			Scenes.RegisterAll();
			s_Registered = true;
		}
		EngineHost.LoadScene(firstScene);
	}

	// Boots from the first scene until the lobby has run its first frames.
	public static void BootToLobby(bool newDataDir = true)
	{
		Start("PreLobby", newDataDir);
		if (!EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 1800))
		{
			throw new InvalidOperationException("the lobby was not reached: " + string.Join("\n", EngineHost.Errors));
		}
		EngineHost.RunFrames(30);
	}

	public static void Click(string nameOrPath)
	{
		GameObject target = EngineHost.Find(nameOrPath);
		if (target == null)
		{
			throw new InvalidOperationException("no active object " + nameOrPath + "\n" + EngineHost.DumpScreen());
		}
		target.GetComponent<tk2dUIItem>().SimulateClick();
	}

	// Singletons and static events of the game's classes: set back to null, as in a new process.
	static void ResetStatics()
	{
		Assembly game = typeof(UILogic).Assembly;
		foreach (Type type in game.GetTypes().Where(t => !t.ContainsGenericParameters))
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsLiteral || field.IsInitOnly)
				{
					continue;
				}
				Type ft = field.FieldType;
				if (typeof(Delegate).IsAssignableFrom(ft) || (ft.Assembly == game && ft.IsClass && (ft == type || typeof(UnityEngine.Object).IsAssignableFrom(ft))))
				{
					field.SetValue(null, null);
				}
			}
		}
	}
}
