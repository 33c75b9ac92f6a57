// Stand-in for the Parse server, in process: it keeps what the game saved (per class, as copies) and
// answers the game's cloud functions from it. It starts with the stored records of the JSON file named by
// env PARSE_DATA (class name -> list of records, e.g. "PushData" for getPushData, "TournamentPlayer" and
// "TournamentRun" for the ghost tournaments; example start/parse-data.json). Tests read records with Find.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Parse
{
	public static class ParseServer
	{
		public const string PushDataClass = "PushData";
		public const string PlayerClass = "TournamentPlayer";
		public const string RunClass = "TournamentRun";
		const int MaxOpponents = 9;

		static readonly object s_Lock = new object();
		static readonly Dictionary<string, List<ParseObject>> s_Classes = new Dictionary<string, List<ParseObject>>();
		static int s_NextId;

		public static List<ParseObject> Find(string className)
		{
			lock (s_Lock)
			{
				return Stored(className).Select(o => o.Copy()).ToList();
			}
		}

		internal static void Initialize(string applicationId, string dotnetKey)
		{
			Debug.Log("Parse: initialized for application " + applicationId + " (in-process server)");
			string file = Environment.GetEnvironmentVariable("PARSE_DATA");
			lock (s_Lock)
			{
				// Every call wipes all stored classes and reloads only the PARSE_DATA records
				// (none when the variable is unset or empty), so saves from an earlier launch are
				// gone, unlike a Parse server, which keeps its database.
				s_Classes.Clear();
				foreach (JProperty records in string.IsNullOrEmpty(file) ? new JProperty[0] : JObject.Parse(File.ReadAllText(file)).Properties())
				{
					foreach (JObject record in records.Value)
					{
						ParseObject obj = Create(records.Name);
						obj.ObjectId = (string)record["objectId"];
						foreach (JProperty field in record.Properties().Where(f => f.Name != "objectId"))
						{
							obj[field.Name] = ((JValue)field.Value).Value;
						}
						Save(obj);
					}
				}
			}
		}

		internal static string RegisterForPush()
		{
			return "push-" + Guid.NewGuid().ToString("N");
		}

		internal static ParseObject Create(string className)
		{
			switch (className)
			{
				case "_User": return new ParseUser();
				case "_Installation": return new ParseInstallation();
				default: return new ParseObject(className);
			}
		}

		internal static void Save(ParseObject obj)
		{
			lock (s_Lock)
			{
				List<ParseObject> stored = Stored(obj.ClassName);
				if (obj.ObjectId == null)
				{
					// The counter runs for the whole process and is written as ten lowercase hex
					// digits, so the 26th id is 000000001a, where Parse makes random ten-character
					// ids.
					obj.ObjectId = (++s_NextId).ToString("x10");
				}
				stored.RemoveAll(o => o.ObjectId == obj.ObjectId);
				stored.Add(obj.Copy());
			}
		}

		internal static ParseUser LogInWithFacebook(string facebookId)
		{
			lock (s_Lock)
			{
				// Only facebookId is matched, since the token and expiry are dropped before this
				// call, so any id logs in and an unknown one gets a new user, where Parse checks
				// the token with Facebook.
				ParseObject found = Stored("_User").FirstOrDefault(o => o.ContainsKey("facebookId") && (string)o["facebookId"] == facebookId);
				if (found != null)
				{
					return (ParseUser)found.Copy();
				}
			}
			ParseUser user = new ParseUser();
			user["facebookId"] = facebookId;
			Save(user);
			return user;
		}

		internal static Dictionary<string, object> CallFunction(string name, IDictionary<string, object> args)
		{
			lock (s_Lock)
			{
				switch (name)
				{
					case "getPushData":
						return Answer("success", "results", Stored(PushDataClass).Select(o => (object)o.Copy()).ToList());
					case "getPlayer":
						ParseObject player = FindPlayer((string)args["gameUserId"]);
						return player == null ? Answer("playerNotFound") : Answer(new Dictionary<string, object> { { "player", player.Copy() } });
					case "createPlayer":
						SavePlayer(args, true);
						return Answer("success");
					case "updatePlayer":
						return Answer(SavePlayer(args, false) != null ? "success" : "playerNotFound");
					case "uploadScore":
						UploadScore(args);
						return Answer("success");
					case "getMachineLeaderboard":
						return MachineLeaderboard(args);
				}
			}
			throw new ParseException("Invalid function: \"" + name + "\"");
		}

		static List<ParseObject> Stored(string className)
		{
			List<ParseObject> list;
			if (!s_Classes.TryGetValue(className, out list))
			{
				list = new List<ParseObject>();
				s_Classes[className] = list;
			}
			return list;
		}

		static Dictionary<string, object> Answer(object response, string key = null, object value = null)
		{
			Dictionary<string, object> answer = new Dictionary<string, object> { { "response", response } };
			if (key != null)
			{
				answer[key] = value;
			}
			return answer;
		}

		static ParseObject FindPlayer(string gameUserId)
		{
			return Stored(PlayerClass).FirstOrDefault(o => (string)o["gameUserId"] == gameUserId);
		}

		static ParseObject SavePlayer(IDictionary<string, object> data, bool create)
		{
			ParseObject player = FindPlayer((string)data["gameUserId"]);
			if (player == null)
			{
				if (!create)
				{
					return null;
				}
				player = new ParseObject(PlayerClass);
			}
			foreach (string key in new[] { "screenName", "networkId_Facebook", "gameUserId" })
			{
				player[key] = data[key];
			}
			Save(player);
			return player;
		}

		static void UploadScore(IDictionary<string, object> args)
		{
			ParseObject player = SavePlayer((IDictionary<string, object>)args["player"], true);
			ParseObject run = new ParseObject(RunClass);
			foreach (KeyValuePair<string, object> arg in args)
			{
				run[arg.Key] = arg.Value;
			}
			run["player"] = player.ObjectId;
			Save(run);
		}

		static Dictionary<string, object> MachineLeaderboard(IDictionary<string, object> args)
		{
			string userId = (string)((IDictionary<string, object>)args["player"])["gameUserId"];
			string machine = (string)args["machineName"];
			double target = Convert.ToDouble(args["queryAmount"]);
			Dictionary<string, ParseObject> players = Stored(PlayerClass).ToDictionary(p => p.ObjectId);
			List<ParseObject> runs = Stored(RunClass)
				.Where(r => (string)r["machineName"] == machine && players.ContainsKey((string)r["player"]) && (string)players[(string)r["player"]]["gameUserId"] != userId)
				.GroupBy(r => (string)r["player"]).Select(g => g.Last())
				.OrderBy(r => Math.Abs(Convert.ToDouble(r["finalScore"]) / Math.Max(Convert.ToDouble(r["level"]), 1) - target))
				.Take(MaxOpponents).ToList();
			List<object> opponents = runs.Select(r => (object)new Dictionary<string, object>
			{
				{ "player", players[(string)r["player"]].Copy() },
				{ "runData", r["runData"] },
				{ "vipPoints", r["vipPoints"] },
			}).ToList();
			return new Dictionary<string, object> { { "opponents", opponents }, { "pool", runs.Sum(r => Convert.ToDouble(r["finalSpend"])) } };
		}
	}
}
