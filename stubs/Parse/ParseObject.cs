// Stand-in for the Parse SDK: an object of a Parse class. SaveAsync stores a copy of its fields in the
// in-process Parse server (ParseServer); nothing goes over the network.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		internal readonly Dictionary<string, object> m_Data = new Dictionary<string, object>();

		public ParseObject(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; private set; }

		public string ObjectId { get; internal set; }

		public object this[string key]
		{
			get { return m_Data[key]; }
			set { m_Data[key] = value; }
		}

		public bool ContainsKey(string key)
		{
			return m_Data.ContainsKey(key);
		}

		public T Get<T>(string key)
		{
			object value = m_Data[key];
			if (value is T)
			{
				return (T)value;
			}
			return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
		}

		public Task SaveAsync()
		{
			ParseServer.Save(this);
			return Task.CompletedTask;
		}

		internal ParseObject Copy()
		{
			ParseObject copy = ParseServer.Create(ClassName);
			copy.ObjectId = ObjectId;
			foreach (KeyValuePair<string, object> entry in m_Data)
			{
				copy.m_Data[entry.Key] = entry.Value;
			}
			return copy;
		}
	}

	public class ParseUser : ParseObject
	{
		public ParseUser() : base("_User")
		{
		}

		public static ParseUser CurrentUser { get; internal set; }
	}

	public class ParseInstallation : ParseObject
	{
		static ParseInstallation s_Current;

		public ParseInstallation() : base("_Installation")
		{
		}

		public static ParseInstallation CurrentInstallation
		{
			get
			{
				if (s_Current == null)
				{
					s_Current = new ParseInstallation();
					// A new installationId is made each time the process starts, because this
					// installation lives only in the static field. The Parse SDK instead keeps its
					// installation on the device, so later launches reuse the same one.
					s_Current["installationId"] = Guid.NewGuid().ToString();
					s_Current["deviceToken"] = ParseServer.RegisterForPush();
					// The device of the game's Android build (PlatformConstants holds Google Play's config).
					s_Current["deviceType"] = "android";
				}
				return s_Current;
			}
		}

		public string DeviceToken
		{
			get { return ContainsKey("deviceToken") ? (string)this["deviceToken"] : null; }
		}

		public string DeviceType
		{
			get { return (string)this["deviceType"]; }
		}

		public int Badge
		{
			get { return ContainsKey("badge") ? Get<int>("badge") : 0; }
			set { this["badge"] = value; }
		}
	}
}
