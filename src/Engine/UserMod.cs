/*
 * Reads a JSON payload once in the constructor; TryExecuteMod then adds its resources to a user
 * and marks the version with a flag, so a repeat call for that version grants nothing.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>A reward link's payload ({Version, Message, Resources:[{Name, Count}]}): granted once per user and version.</summary>
	public class UserMod
	{
		public UserMod(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				JObject root = JObject.Parse(reader.ReadToEnd());
				Version = (int)root["Version"];
				Message = (string)root["Message"];
				// A missing Resources entry gives an empty list, so granting adds nothing.
				Resources = root["Resources"] == null ? new List<Resource>() : root["Resources"].ToObject<List<Resource>>();
			}
		}

		public int Version { get; private set; }
		public string Message { get; private set; }
		public List<Resource> Resources { get; private set; }

		public bool TryExecuteMod(User user)
		{
			string flag = "UserMod_" + Version;
			if (user.HasFlag(flag))
			{
				return false;
			}
			user.UpdateResources(Resources);
			user.SetFlag(flag);
			return true;
		}
	}
}
