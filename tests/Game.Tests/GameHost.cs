using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.adjust.sdk;
using Engine;
using UnityEngine;

// Starts the game as start/ does, each test on a fresh data folder and a fresh engine: the player loop, the
// scenes, the game's singletons and static events, the cross-game account, the live tournament service (set up
// from RT_TOURNAMENTS as Program does) and what the stand-ins cached from the data folder are reset (nothing
// else in the game is).
public static class GameHost
{
	const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	static bool s_Registered;
	static readonly string s_DefaultServer = EngineHost.ServerAddress;

	public static string DataDir { get; private set; }

	// firstScene null: no scene (rule tests that build what they need).
	// server: where the game's requests go (GAME_SERVER), for a new data folder; else nothing listens.
	public static void Start(string firstScene = "PreLobby", bool newDataDir = true, string server = null)
	{
		// Settles the save thread before anything below changes the data folder, so a pending save
		// is written to the folder it belongs to (folder kept) or dropped (new folder).
		FinishSave(!newDataDir);
		EngineHost.Reset();
		EngineHost.Quiet = true;
		ResetStatics();
		// A first start always makes a folder, even with newDataDir false.
		if (newDataDir || DataDir == null)
		{
			DataDir = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDir);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
			// s_DefaultServer is read once when the class loads, so a server given to one test
			// does not carry over to the next new folder.
			EngineHost.ServerAddress = server ?? s_DefaultServer;
			// Needs DataDir set first, since it writes the device id into it.
			NewDevice(0);
		}
		// Runs after the folder and GAME_DATA_DIR are set, so the caches read the new folder.
		ResetDataFolderCaches();
		if (!s_Registered)
		{
			Scenes.RegisterAll();
			s_Registered = true;
		}
		RTTournaments.TournamentServer.Reset();
		TournamentService.Apply();
		if (firstScene != null)
		{
			EngineHost.LoadScene(firstScene);
		}
	}

	// A new device (its id kept in the data folder as the analytics SDK keeps it) whose player falls in the given
	// variant of the E3 split (Config.json): 0 the hourly bonus, 1 the lobby bonus wheel.
	public static void NewDevice(int e3Variant)
	{
		string id;
		do
		{
			id = Guid.NewGuid().ToString();
		}
		while (UserManager.CalculateVariant(new Experiment { Name = "E3", Value = 2 }, id) != e3Variant);
		File.WriteAllText(Path.Combine(DataDir, "amplitude_device_id"), id);
	}

	// Boots from the first scene until the lobby has run its first frames.
	public static void BootToLobby(bool newDataDir = true, string server = null)
	{
		Start("PreLobby", newDataDir, server);
		RunToLobby();
	}

	public static void RunToLobby()
	{
		if (!EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 1800))
		{
			throw new InvalidOperationException("the lobby was not reached: " + string.Join("\n", EngineHost.Errors));
		}
		EngineHost.RunFrames(30);
	}

	// An example file or folder of start/ (as the README names it), found from the tests' folder upward.
	public static string StartFile(string name)
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		// With no start folder above, dir reaches the root, Parent becomes null and the loop
		// throws NullReferenceException.
		while (!Directory.Exists(Path.Combine(dir.FullName, "start")))
		{
			dir = dir.Parent;
		}
		return Path.Combine(dir.FullName, "start", name);
	}

	// The content server on this machine (start/Server), as the README's GAME_SERVER names it.
	public static string ContentServer
	{
		get { return "file://" + StartFile("Server"); }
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
		// Open generic types are skipped: their static fields cannot be read or set without type
		// arguments.
		foreach (Type type in game.GetTypes().Where(t => !t.ContainsGenericParameters))
		{
			foreach (FieldInfo field in type.GetFields(AnyStatic))
			{
				// Constants cannot be set, and readonly fields are left as they are.
				if (field.IsLiteral || field.IsInitOnly)
				{
					continue;
				}
				Type ft = field.FieldType;
				// Only delegates (static events) and fields of the game's own classes holding the
				// declaring type (a singleton) or a UnityEngine.Object are cleared; numbers,
				// strings and collections keep their values.
				if (typeof(Delegate).IsAssignableFrom(ft) || (ft.Assembly == game && ft.IsClass && (ft == type || typeof(UnityEngine.Object).IsAssignableFrom(ft))))
				{
					field.SetValue(null, null);
				}
			}
		}
		// The cross-game account and network experiments (static classes): not signed in, nothing pending.
		foreach (Type type in new[] { typeof(Talvirio.RocketNetwork), typeof(Talvirio.NetworkConfig) })
		{
			foreach (FieldInfo field in type.GetFields(AnyStatic).Where(f => !f.IsLiteral))
			{
				// Every readonly static of these two types needs a public Clear() method, or the
				// reflection call throws.
				if (field.IsInitOnly)
				{
					field.FieldType.GetMethod("Clear").Invoke(field.GetValue(null), null);
				}
				else
				{
					// Value-type fields go to their default (0, false), the others to null.
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
			}
		}
	}

	// What the game and the stand-ins read once from the data folder (as a new process would read it again),
	// and the analytics records.
	static void ResetDataFolderCaches()
	{
		LocalFilePersistence.DataPath = Application.persistentDataPath;
		typeof(Talvirio.Api.TalvirioCore).GetField("s_Cache", AnyStatic).SetValue(null, null);
		// Cleared so the next read takes the id NewDevice wrote to amplitude_device_id.
		typeof(RocketAmplitude).GetField("m_DeviceId", AnyInstance).SetValue(RocketAmplitude.Instance, null);
		// Each test sees only the analytics events it caused.
		RocketAmplitude.Instance.Events.Clear();
		RocketAmplitude.Instance.Parameters.Clear();
		Adjust.TrackedEvents.Clear();
		Singular.Instance.Events.Clear();
	}

	// Waits until the player's save (UserManager.Save) is on disk.
	public static void WaitForSave()
	{
		FinishSave(true);
	}

	// LocalFilePersistence writes on its own thread up to a second (real time) after Save: what it still holds
	// is written before a second start on the same data folder, or dropped before a run on a new one.
	static void FinishSave(bool keep)
	{
		LocalFilePersistence persistence = PlatformConstants.Persistence[0] as LocalFilePersistence;
		if (persistence == null)
		{
			return;
		}
		FieldInfo pending = typeof(LocalFilePersistence).GetField("UserToSave", AnyInstance);
		object saveLock = typeof(LocalFilePersistence).GetField("SaveLock", AnyInstance).GetValue(persistence);
		Thread thread = (Thread)typeof(LocalFilePersistence).GetField("SaveThread", AnyInstance).GetValue(persistence);
		// No lock or thread yet means nothing was ever saved, so there is nothing to wait for.
		if (saveLock == null || thread == null)
		{
			return;
		}
		if (!keep)
		{
			// Cleared under the thread's lock so it cannot take the user halfway through.
			lock (saveLock)
			{
				pending.SetValue(persistence, null);
			}
		}
		Stopwatch waited = Stopwatch.StartNew();
		// Waits while the thread still holds a user or is running (not blocked in a wait, sleep or
		// join), polling every 5 ms; after 5 s of real time it returns without error.
		while (thread.IsAlive && (pending.GetValue(persistence) != null || (thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0)
			&& waited.Elapsed < TimeSpan.FromSeconds(5))
		{
			Thread.Sleep(5);
		}
	}
}
