// Stand-in for Unity's native player loop: the scene's objects, the lifecycle messages (by reflection),
// coroutines, Invoke, deferred destroys and scene loads, advanced one frame at a time by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Runtime
	{
		internal const float FrameStep = 1f / 30f;

		internal static int BuildingAssets;
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static string s_SceneName = "";
		internal static float s_LevelLoadTime;

		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<PendingLoad> s_Loads = new List<PendingLoad>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int s_Tick;

		enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		class InvokeEntry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Time;
			public float Rate;
			public int Tick;
		}

		class PendingLoad
		{
			public string Name;
			public bool Additive;
			public AsyncOperation Operation;
		}

		internal static void Register(GameObject go)
		{
			if (!go.m_IsAsset)
			{
				s_Objects.Add(go);
			}
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return s_Objects.Where(g => !g.m_Destroyed).ToArray();
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		internal static GameObject FindByPath(string path)
		{
			bool rooted = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject go in SceneObjects())
			{
				if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
				{
					continue;
				}
				Transform t = go.transform;
				int i = parts.Length - 1;
				while (i > 0 && t.m_Parent != null && t.m_Parent.name == parts[i - 1])
				{
					t = t.m_Parent;
					i--;
				}
				if (i == 0 && (!rooted || t.m_Parent == null))
				{
					return go;
				}
			}
			return null;
		}

		// ---- lifecycle ----

		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			(Type, string, int) key = (type, name, argCount);
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
				found = argCount >= 0 ? candidates.FirstOrDefault(m => m.GetParameters().Length == argCount) : null;
				found = found ?? candidates.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
				if (found != null)
				{
					break;
				}
			}
			s_Methods[key] = found;
			return found;
		}

		internal static object Call(Object target, MethodInfo m, object arg)
		{
			try
			{
				object[] args = null;
				if (m.GetParameters().Length == 1)
				{
					Type pt = m.GetParameters()[0].ParameterType;
					args = new[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
				}
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		static object Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m == null || m.GetParameters().Length != 0)
			{
				return null;
			}
			return Call(mb, m, null);
		}

		internal static bool InvokeMessage(Component c, string name, object value)
		{
			MethodInfo m = FindMethod(c.GetType(), name, value == null ? 0 : 1);
			if (m == null)
			{
				return false;
			}
			object result = Call(c, m, value);
			if (result is IEnumerator routine && c is MonoBehaviour mb)
			{
				StartCoroutine(mb, routine, null);
			}
			return true;
		}

		internal static void Activate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
			{
				c.Activated();
				return;
			}
			if (!mb.m_Awakened)
			{
				mb.m_Awakened = true;
				Message(mb, "Awake");
			}
			if (mb.m_Destroyed || !mb.m_Enabled || mb.m_OnEnableCalled || !mb.m_GameObject.activeInHierarchy)
			{
				return;
			}
			mb.m_OnEnableCalled = true;
			Message(mb, "OnEnable");
			if (!mb.m_Started && !mb.m_StartQueued)
			{
				mb.m_StartQueued = true;
				s_StartQueue.Add(mb);
			}
		}

		internal static void Deactivate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Message(mb, "OnDisable");
			}
		}

		internal static void HierarchyActivationChanged(GameObject go, bool before)
		{
			bool after = go.activeInHierarchy;
			if (before == after)
			{
				return;
			}
			List<GameObject> changed = new List<GameObject>();
			Collect(go, changed);
			foreach (GameObject g in changed)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c.m_Destroyed)
					{
						continue;
					}
					if (after && g.activeInHierarchy)
					{
						Activate(c);
					}
					else if (!after)
					{
						Deactivate(c);
						if (c is MonoBehaviour mb)
						{
							StopCoroutines(mb, co => true);
						}
					}
				}
			}
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					Collect(child.m_GameObject, into);
				}
			}
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component c)
			{
				if (c.m_GameObject != null && c.m_GameObject.activeInHierarchy)
				{
					Deactivate(c);
				}
				Finish(c);
				c.m_GameObject?.m_Components.Remove(c);
			}
			else
			{
				// Any object that is neither a GameObject nor a Component, such as an asset, only
				// gets its destroyed flag set here, while Unity also frees the object's native
				// resources.
				obj.m_Destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = go.transform.SelfAndDescendants().Select(t => t.m_GameObject).ToList();
			if (go.activeInHierarchy)
			{
				bool keep = go.m_ActiveSelf;
				go.m_ActiveSelf = false;
				HierarchyActivationChanged(go, true);
				go.m_ActiveSelf = keep;
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					Finish(c);
				}
			}
			foreach (GameObject g in all)
			{
				g.m_Destroyed = true;
			}
			Transform parent = go.transform.m_Parent;
			if (parent != null)
			{
				parent.m_Children.Remove(go.transform);
			}
			s_Objects.RemoveAll(g => g.m_Destroyed);
		}

		static void Finish(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, co => true);
				CancelInvokes(mb, null);
				if (mb.m_Awakened && !mb.m_Destroyed)
				{
					Message(mb, "OnDestroy");
				}
			}
			c.m_Destroyed = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.m_Done)
			{
				return;
			}
			co.m_Wait = null;
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_Done)
			{
				return;
			}
			if (!more)
			{
				End(co);
				return;
			}
			object y = co.m_Routine.Current;
			co.m_YieldFrame = Time.frameCount;
			co.m_YieldTick = s_Tick;
			if (y is WaitForSeconds w)
			{
				co.m_ResumeTime = Time.time + w.m_Seconds;
				co.m_Wait = w;
			}
			else if (y is IEnumerator nested && !(y is CustomYieldInstruction))
			{
				Coroutine child = new Coroutine { m_Owner = co.m_Owner, m_Routine = nested, m_Waiter = co };
				co.m_Wait = child;
				s_Coroutines.Add(child);
				Step(child);
			}
			else if (y is Coroutine other)
			{
				co.m_Wait = other;
				if (!other.m_Done)
				{
					other.m_Waiter = co;
				}
			}
			else
			{
				co.m_Wait = y;
			}
		}

		static void End(Coroutine co)
		{
			co.m_Done = true;
			s_Coroutines.Remove(co);
			Coroutine waiter = co.m_Waiter;
			if (waiter != null && !waiter.m_Done && waiter.m_Wait == co)
			{
				Step(waiter);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Owner == (object)owner && match(co))
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
				}
			}
		}

		static bool Ready(Coroutine co, Phase phase, int tick)
		{
			if (co.m_YieldTick >= tick)
			{
				return false;
			}
			object w = co.m_Wait;
			switch (w)
			{
				case WaitForFixedUpdate _:
					return phase == Phase.Fixed;
				case WaitForEndOfFrame _:
					return phase == Phase.EndOfFrame;
			}
			if (phase != Phase.Update || Time.frameCount <= co.m_YieldFrame)
			{
				return false;
			}
			switch (w)
			{
				case WaitForSeconds _:
					return Time.time >= co.m_ResumeTime;
				case Coroutine other:
					return other.m_Done;
				case CustomYieldInstruction custom:
					return !custom.keepWaiting;
				case AsyncOperation op:
					return op.isDone;
				case WWW www:
					return www.isDone;
				default:
					return true;
			}
		}

		static void RunCoroutines(Phase phase)
		{
			int tick = ++s_Tick;
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (!co.m_Done && Ready(co, phase, tick))
				{
					Step(co);
				}
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
		{
			s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.time + delay, Rate = rate, Tick = s_Tick });
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			s_Invokes.RemoveAll(e => e.Target == (object)target && (method == null || e.Method == method));
		}

		static void RunInvokes()
		{
			int tick = ++s_Tick;
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (e.Tick >= tick || e.Time > Time.time || !s_Invokes.Contains(e))
				{
					continue;
				}
				if (e.Target.m_Destroyed)
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (e.Rate > 0f)
				{
					e.Time += e.Rate;
				}
				else
				{
					s_Invokes.Remove(e);
				}
				MethodInfo m = FindMethod(e.Target.GetType(), e.Method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
					continue;
				}
				Call(e.Target, m, null);
			}
		}

		// ---- the frame ----

		static MonoBehaviour[] LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_Objects.ToArray())
			{
				foreach (Component c in go.m_Components)
				{
					if (c is MonoBehaviour mb)
					{
						list.Add(mb);
					}
				}
			}
			return list.ToArray();
		}

		static void SendToAll(string message, bool requireStarted)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (!mb.m_Destroyed && (!requireStarted || mb.m_Started) && mb.isActiveAndEnabled)
				{
					Message(mb, message);
				}
			}
		}

		static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.isActiveAndEnabled)
					{
						continue;
					}
					mb.m_Started = true;
					if (Message(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled)
					{
						StartCoroutine(mb, routine, "Start");
					}
				}
			}
		}

		internal static void Frame()
		{
			WWW.WaitPending();
			Time.Advance();
			while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f && Time.fixedDeltaTime > 0f)
			{
				Time.s_FixedTime += Time.fixedDeltaTime;
				SendToAll("FixedUpdate", true);
				RunCoroutines(Phase.Fixed);
			}
			RunStarts();
			SendToAll("Update", true);
			RunInvokes();
			RunCoroutines(Phase.Update);
			// Components created during the frame get their Start before the frame's destroys, as in Unity.
			RunStarts();
			SendToAll("LateUpdate", true);
			RunStarts();
			RunDestroys();
			RunCoroutines(Phase.EndOfFrame);
			RunDestroys();
			RunLoads();
			Input.ClearPresses();
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
			{
				if (d.Value <= Time.time)
				{
					s_Destroys.Remove(d);
					if (!d.Key.m_Destroyed)
					{
						DestroyNow(d.Key);
					}
				}
			}
		}

		static void RunLoads()
		{
			while (s_Loads.Count > 0)
			{
				PendingLoad load = s_Loads[0];
				s_Loads.RemoveAt(0);
				DoLoad(load.Name, load.Additive);
				// An async load is carried out and completed at the end of the frame that
				// requested it, while Unity spreads an async load over later frames.
				load.Operation?.Complete();
			}
		}

		// ---- scenes ----

		// The build index of a scene is the order in which the host registered it.
		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_Scenes.Count ? s_Scenes.Keys.ElementAt(index) : "#" + index;
		}

		internal static AsyncOperation RequestLoad(string name, bool additive, bool async)
		{
			PendingLoad load = new PendingLoad { Name = name, Additive = additive, Operation = async ? new AsyncOperation() : null };
			s_Loads.Add(load);
			return load.Operation;
		}

		internal static void DoLoad(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in SceneObjects())
				{
					if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroy)
					{
						DestroyGameObject(go);
					}
				}
				s_SceneName = name;
				s_LevelLoadTime = Time.time;
			}
			Action build;
			// When the name has no registered builder, the current scene's root objects have
			// already been destroyed and the scene name already changed before the error is
			// logged, while Unity leaves the current scene in place when a load fails.
			if (!s_Scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
				{
					MethodInfo m = FindMethod(mb.GetType(), message, arg == null ? 0 : 1);
					if (m != null)
					{
						Call(mb, m, arg);
					}
				}
			}
		}

		internal static void Reset()
		{
			// Objects and components are only flagged as destroyed, so OnDisable and OnDestroy are
			// never sent, unlike Unity, which sends them when it tears the scene down at quit.
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
				{
					c.m_Destroyed = true;
				}
			}
			s_Objects.Clear();
			s_StartQueue.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
			s_Loads.Clear();
			s_SceneName = "";
			s_LevelLoadTime = 0f;
			s_Tick = 0;
			Time.Reset();
			// The random generator restarts from one fixed seed, whereas Unity seeds it
			// differently at each launch.
			Random.InitState(0);
			Input.ClearPresses();
		}
	}
}
