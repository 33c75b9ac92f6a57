using System;
using System.IO;
using UnityEngine;

// The host's part of Unity: registers the scenes, loads the first one, then reads commands from standard input
// (or a redirected command file) and drives the stand-in engine frame by frame.
public static class Program
{
	const string FirstScene = "PreLobby";

	public static int Main(string[] args)
	{
		EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		RegisterScenes();
		TournamentService.Apply();
		EngineHost.LoadScene(FirstScene);
		string line;
		while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null)
		{
			string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#"))
			{
				continue;
			}
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			int frames;
			switch (parts[0])
			{
				case "frames":
					if (!int.TryParse(arg, out frames) || frames < 0)
					{
						Usage();
						break;
					}
					EngineHost.RunFrames(frames);
					Console.WriteLine("ran " + frames + " frames (frame " + Time.frameCount + ", time " + Time.time.ToString("F2") + ")");
					break;
				case "click":
					Press(parts[0], arg, item => item.SimulateClick());
					break;
				case "hold":
					Press(parts[0], arg, item => item.SimulatePress());
					break;
				case "release":
					Press(parts[0], arg, item => item.SimulateRelease());
					break;
				case "pause":
				case "resume":
					EngineHost.Pause(parts[0] == "pause");
					break;
				case "key":
					KeyCode key;
					if (Enum.TryParse(arg, true, out key))
					{
						EngineHost.PressKey(key);
					}
					else
					{
						Usage();
					}
					break;
				case "screen":
					Console.Write(EngineHost.DumpScreen());
					break;
				case "quit":
					EngineHost.Quit();
					break;
				default:
					Usage();
					break;
			}
		}
		// The end of the input closes the game too. Like a phone app's process, the program then stays a moment
		// so that the game's background save thread (it writes once a second) can write what the quit saved.
		EngineHost.Quit();
		System.Threading.Thread.Sleep(1500);
		return 0;
	}

	// The scene builders: one per scene name the game loads, creating that scene's root objects.
	static void RegisterScenes()
	{
		Scenes.RegisterAll();
	}

	static void Press(string command, string nameOrPath, Action<tk2dUIItem> press)
	{
		GameObject target = EngineHost.Find(nameOrPath);
		if (target == null)
		{
			Console.WriteLine(command + ": no active object '" + nameOrPath + "'");
			return;
		}
		Console.WriteLine(command + ": found " + nameOrPath);
		tk2dUIItem item = target.GetComponent<tk2dUIItem>();
		if (item == null)
		{
			Console.WriteLine(command + ": '" + nameOrPath + "' has no tk2dUIItem");
			return;
		}
		try
		{
			press(item);
		}
		catch (Exception e)
		{
			// As in Unity, an exception in an input handler is logged and the game goes on.
			Debug.LogException(e);
		}
	}

	static void Usage()
	{
		Console.WriteLine("commands: frames N | click|hold|release <object name or path> | pause | resume | key <KeyCode> | screen | quit");
	}
}
