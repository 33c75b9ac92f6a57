/*
 * Parses a config stream into a JObject and reads typed values from it. Each scalar getter returns
 * its fallback when the key is missing or holds JSON null, and the list readers return an empty
 * list when the token is not an array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// Reads the plain JSON machine and bonus configs ("&lt;Name&gt;_config" data).
	/// </summary>
	internal static class ConfigReader
	{
		public static JObject Load(Stream stream)
		{
			// The reader detects a byte-order mark and leaves the stream open (the final true), so
			// the caller still owns and disposes the stream.
			using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
			using (var json = new JsonTextReader(reader))
			{
				return JObject.Load(json);
			}
		}

		public static string Str(JObject data, string key, string fallback = null)
		{
			JToken token = data[key];
			// Any other token is turned into text, so a JSON number 3 reads as "3".
			return token == null || token.Type == JTokenType.Null ? fallback : token.ToString();
		}

		public static double Num(JObject data, string key, double fallback = 0)
		{
			JToken token = data[key];
			// Only a missing key or null uses the fallback; a present value of the wrong type is
			// converted, not replaced by the fallback.
			return token == null || token.Type == JTokenType.Null ? fallback : token.Value<double>();
		}

		public static int Int(JObject data, string key, int fallback = 0)
		{
			JToken token = data[key];
			return token == null || token.Type == JTokenType.Null ? fallback : token.Value<int>();
		}

		public static bool Bool(JObject data, string key, bool fallback = false)
		{
			JToken token = data[key];
			return token == null || token.Type == JTokenType.Null ? fallback : token.Value<bool>();
		}

		public static JArray Array(JObject data, string key)
		{
			// A missing key, or one that holds a non-array value, yields an empty array, so List
			// reads nothing.
			return data[key] as JArray ?? new JArray();
		}

		public static List<T> List<T>(JObject data, string key, Func<JToken, T> read)
		{
			var result = new List<T>();
			foreach (JToken token in Array(data, key))
			{
				result.Add(read(token));
			}
			return result;
		}

		public static List<double> Numbers(JToken token)
		{
			var result = new List<double>();
			// A null or non-array token gives an empty list.
			if (token is JArray)
			{
				foreach (JToken item in (JArray)token)
				{
					result.Add(item.Value<double>());
				}
			}
			return result;
		}

		public static List<string> Strings(JToken token)
		{
			var result = new List<string>();
			if (token is JArray)
			{
				foreach (JToken item in (JArray)token)
				{
					result.Add(item.ToString());
				}
			}
			return result;
		}

		/// <summary>A list of {"Name","Count"} entries as resources.</summary>
		public static List<Resource> Resources(JToken token)
		{
			var result = new List<Resource>();
			if (token is JArray)
			{
				foreach (JObject item in ((JArray)token).Children<JObject>())
				{
					// Name defaults to "Credits" and Count to 0 when absent; array items that are
					// not objects are skipped by Children<JObject>().
					result.Add(new Resource { Name = Str(item, "Name", "Credits"), Count = Num(item, "Count") });
				}
			}
			return result;
		}
	}
}
