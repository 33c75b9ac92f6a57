// Stand-in for Unity's Instantiate: a deep copy of the hierarchy with the serialized fields of each component,
// references into the copied hierarchy remapped to the copies; placeholder wiring of unset inspector references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CopyTree(source, map);
			root.name = source.name + "(Clone)";
			root.m_ActiveSelf = false;
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			Transform t = root.transform;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			else if (!placed && source.transform.m_Parent != null)
			{
				t.localPosition = source.transform.position;
				t.localRotation = source.transform.rotation;
			}
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			if (source.m_ActiveSelf)
			{
				root.SetActive(true);
			}
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.m_Children)
			{
				if (child.m_Destroyed)
				{
					continue;
				}
				GameObject copy = CopyTree(child.m_GameObject, map);
				copy.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(copy.transform);
			}
			return go;
		}

		static bool IsStandIn(Type t)
		{
			return t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins";
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b)
			{
				((Behaviour)to).m_Enabled = b.m_Enabled;
			}
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
				{
					continue;
				}
				bool standIn = IsStandIn(t);
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!standIn && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))))
					{
						continue;
					}
					if (Serialized(f.FieldType, standIn))
					{
						f.SetValue(to, CopyValue(f.GetValue(from), map));
					}
				}
			}
		}

		internal static bool Serialized(Type t, bool standIn)
		{
			// Any struct counts here, and so do arrays or lists of arrays or lists, such as
			// List<List<int>> or int[][], where Unity skips game structs without [Serializable]
			// and collections nested directly in collections.
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serialized(t.GetElementType(), standIn);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serialized(t.GetGenericArguments()[0], standIn);
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsGenericType || typeof(IEnumerable).IsAssignableFrom(t))
			{
				return false;
			}
			return standIn || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			if (value != null && !(value is string) && value.GetType().IsClass && !IsStandIn(value.GetType()) && Serialized(value.GetType(), false))
			{
				// a [Serializable] class of the game is serialized by value, as Unity does: each copy gets its own
				object copy = Activator.CreateInstance(value.GetType(), true);
				for (Type t = value.GetType(); t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Fields))
					{
						if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serialized(f.FieldType, false))
						{
							f.SetValue(copy, CopyValue(f.GetValue(value), map));
						}
					}
				}
				return copy;
			}
			// A null field of a [Serializable] class of the game stays null in the copy, unlike
			// Unity, whose deserializer fills it with a fresh instance.
			return value;
		}
	}

	internal static class Wiring
	{
		static bool Serialized(Type t, bool standIn)
		{
			return Cloner.Serialized(t, standIn);
		}

		const int Depth = 3;

		internal static void Wire(Component c)
		{
			Wire(c, Depth);
		}

		/// <summary>
		/// Unity leaves an unset object reference null; here, for up to three levels of made
		/// components, every null public or [SerializeField] field of GameObject, Transform or a
		/// concrete component type other than the Component, Behaviour and MonoBehaviour bases gets
		/// an object from Make, and a null serializable field of another type gets Empty's value.
		/// </summary>
		static void Wire(Component c, int depth)
		{
			if (depth <= 0)
			{
				return;
			}
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft))
					{
						if (f.GetValue(c) == null && Serialized(ft, false))
						{
							f.SetValue(c, Empty(ft));
						}
						continue;
					}
					if (ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour))
					{
						continue;
					}
					if (!Object.IsNull(f.GetValue(c) as Object))
					{
						continue;
					}
					f.SetValue(c, Make(c, f.Name, ft, depth));
				}
			}
		}

		// What Unity's deserializer leaves in a serialized field that holds no value: empty arrays, lists and
		// strings, a fresh instance of a serializable class.
		static object Empty(Type t)
		{
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (t == typeof(string))
			{
				return "";
			}
			if (t.IsClass && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(t, true);
			}
			return null;
		}

		static Object Make(Component owner, string name, Type type, int depth)
		{
			// A field named for a prefab stands for an asset: it gets an inactive template outside the scene.
			bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			if (!prefab && typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly && type.Assembly.GetName().Name != "Plugins")
			{
				Object existing = Runtime.FindObjects(type).FirstOrDefault();
				if (existing != null)
				{
					return existing;
				}
			}
			bool asset = owner.gameObject.m_IsAsset || prefab;
			if (asset)
			{
				Runtime.BuildingAssets++;
			}
			try
			{
				GameObject go = new GameObject(name);
				go.m_ActiveSelf = false;
				if (!prefab)
				{
					go.transform.SetParent(owner.transform, false);
				}
				Object made = go;
				if (type == typeof(Transform))
				{
					made = go.transform;
				}
				else if (type != typeof(GameObject))
				{
					Component c = go.AddComponent(type);
					Wire(c, depth - 1);
					made = c;
				}
				go.SetActive(true);
				return made;
			}
			finally
			{
				if (asset)
				{
					Runtime.BuildingAssets--;
				}
			}
		}
	}
}
