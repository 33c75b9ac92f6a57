// Stand-in for Unity's Resources and asset types: TextAssets from the files of the Resources folder,
// prefabs the host registered, else blank placeholders (missing art); AssetBundle and Caching as plain holders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".csv" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, Func<GameObject>> s_Prefabs = new Dictionary<string, Func<GameObject>>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				TextAsset text = LoadText(path);
				if (text != null || type == typeof(TextAsset))
				{
					return text;
				}
			}
			GameObject prefab = LoadPrefab(path);
			if (prefab != null)
			{
				if (type.IsInstanceOfType(prefab))
				{
					return prefab;
				}
				if (typeof(Component).IsAssignableFrom(type))
				{
					return prefab.GetComponent(type);
				}
			}
			// Unity returns null when nothing is found at the path, but here a cached blank
			// placeholder of the requested type is returned instead.
			return Placeholder(path, type);
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			// This loads at once and completes before returning, while Unity's request finishes
			// over later frames.
			request.m_Asset = Load(path, type);
			request.Complete();
			return request;
		}

		internal static bool Exists(string path)
		{
			return s_Prefabs.ContainsKey(path) || TextFile(path) != null;
		}

		static string TextFile(string path)
		{
			foreach (string ext in s_TextExtensions)
			{
				string file = Path.Combine(EngineHost.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar) + ext);
				if (File.Exists(file))
				{
					return file;
				}
			}
			return null;
		}

		static TextAsset LoadText(string path)
		{
			string file = TextFile(path);
			if (file == null)
			{
				return null;
			}
			return new TextAsset(File.ReadAllBytes(file)) { name = LastPart(path) };
		}

		static GameObject LoadPrefab(string path)
		{
			Func<GameObject> build;
			if (!s_Prefabs.TryGetValue(path, out build))
			{
				return null;
			}
			string key = "prefab:" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached != null)
			{
				return (GameObject)cached;
			}
			GameObject prefab;
			Runtime.BuildingAssets++;
			try
			{
				prefab = build();
				foreach (Transform t in prefab.transform.SelfAndDescendants())
				{
					t.m_GameObject.m_IsAsset = true;
				}
				Runtime.s_Objects.RemoveAll(g => g.m_IsAsset);
				foreach (Component c in prefab.GetComponentsInChildren<Component>(true))
				{
					Wiring.Wire(c);
				}
			}
			finally
			{
				Runtime.BuildingAssets--;
			}
			s_Cache[key] = prefab;
			return prefab;
		}

		static string LastPart(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash < 0 ? path : path.Substring(slash + 1);
		}

		internal static Object Placeholder(string path, Type type)
		{
			if (type == typeof(Object))
			{
				bool audio = path.Split('/').Reverse().Skip(1).Any(part => part.EndsWith("Audio"));
				type = audio ? typeof(AudioClip) : typeof(GameObject);
			}
			if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform))
			{
				type = typeof(GameObject);
			}
			string key = type.FullName + ":" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached != null)
			{
				return cached;
			}
			Object made;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				Runtime.BuildingAssets++;
				try
				{
					GameObject go = new GameObject(LastPart(path));
					made = go;
					if (type != typeof(GameObject))
					{
						Component c = go.AddComponent(type);
						Wiring.Wire(c);
						made = c;
					}
				}
				finally
				{
					Runtime.BuildingAssets--;
				}
			}
			else if (type == typeof(Texture))
			{
				made = new Texture2D(2, 2);
			}
			else
			{
				made = (Object)Activator.CreateInstance(type, true);
			}
			made.name = LastPart(path);
			s_Cache[key] = made;
			return made;
		}

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}
	}

	public class TextAsset : Object
	{
		byte[] m_Bytes;

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_Done;

		public bool isDone
		{
			get { return m_Done; }
		}

		public float progress
		{
			get { return m_Done ? 1f : 0f; }
		}

		internal void Complete()
		{
			m_Done = true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}

	public class AssetBundle : Object
	{
		bool m_Unloaded;

		public Object mainAsset
		{
			get { return Resources.Load(name, typeof(GameObject)); }
		}

		public bool Contains(string name)
		{
			// This answers from the Resources folder and registered prefabs, not from bundle
			// contents as Unity does.
			return !m_Unloaded && Resources.Exists(name);
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			return Contains(name) ? Resources.Load(name, type) : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.m_Asset = LoadAsset(name, type);
			request.Complete();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// The argument is ignored here, while Unity destroys already loaded assets when it is
			// true.
			m_Unloaded = true;
		}
	}

	public static class Caching
	{
		static readonly HashSet<string> s_Cached = new HashSet<string>();

		public static bool ready
		{
			get { return true; }
		}

		public static bool IsVersionCached(string url, int version)
		{
			return s_Cached.Contains(url + "#" + version);
		}

		internal static void MarkCached(string url, int version)
		{
			s_Cached.Add(url + "#" + version);
		}

		public static bool CleanCache()
		{
			s_Cached.Clear();
			return true;
		}
	}
}
