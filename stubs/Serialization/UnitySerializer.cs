// Stand-in for UnitySerializer (Serialization): JSON through Newtonsoft.Json (public fields and
// properties; type names where the declared type differs; collections replaced on load). Files are
// named relative to Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Serialization
{
	public static class UnitySerializer
	{
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static bool Verbose { get; set; }

		public static string JSONSerialize(object obj)
		{
			return JsonConvert.SerializeObject(obj, s_Settings);
		}

		public static T JSONDeserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, s_Settings);
		}

		public static void SerializeToFile(object obj, string fileName)
		{
			string path = PathOf(fileName);
			File.WriteAllText(path, JSONSerialize(obj));
			if (Verbose)
			{
				Debug.Log("UnitySerializer: saved " + path);
			}
		}

		public static T DeserializeFromFile<T>(string fileName) where T : class
		{
			string path = PathOf(fileName);
			if (!File.Exists(path))
			{
				return null;
			}
			if (Verbose)
			{
				Debug.Log("UnitySerializer: loading " + path);
			}
			return JSONDeserialize<T>(File.ReadAllText(path));
		}

		public static T DeserializeFromFiles<T>(IEnumerable<string> fileNames) where T : class
		{
			List<string> existing = fileNames.Where(f => File.Exists(PathOf(f))).OrderByDescending(f => File.GetLastWriteTimeUtc(PathOf(f))).ToList();
			Exception failure = null;
			foreach (string fileName in existing)
			{
				try
				{
					T value = DeserializeFromFile<T>(fileName);
					if (value != null)
					{
						return value;
					}
				}
				catch (Exception e)
				{
					failure = e;
				}
			}
			if (existing.Count > 0)
			{
				throw new InvalidDataException("UnitySerializer: none of " + string.Join(", ", existing) + " could be read", failure);
			}
			return null;
		}

		public static void CopySerializedFile(string fromFileName, string toFileName)
		{
			File.Copy(PathOf(fromFileName), PathOf(toFileName), true);
		}

		static string PathOf(string fileName)
		{
			return Path.Combine(Application.persistentDataPath, fileName);
		}
	}
}
