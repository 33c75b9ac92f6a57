// Stand-in for the Talvirio server (cross-game account service), in process: accounts are made on the
// first identify and found again by any of the network ids sent (device id, Facebook id); each game's
// data is saved per app id. Account and device ids are made from the device's login and push token, so a
// later start gets the same ones. The network config is the one a test put in NetworkConfig, else the JSON
// file named by the TALVIRIO_NETWORK_CONFIG setting (environment variable), else an empty experiment list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;

namespace Talvirio.Api
{
	public static class TalvirioServer
	{
		internal struct Answer
		{
			public ITalvirioResponse Response;
			public ErrorResponse Error;
		}

		sealed class Account
		{
			public string Id;
			public readonly HashSet<string> Logins = new HashSet<string>();
			public readonly Dictionary<string, NetworkGameData> Games = new Dictionary<string, NetworkGameData>();
		}

		static readonly List<Account> s_Accounts = new List<Account>();
		static readonly Dictionary<string, Account> s_Sessions = new Dictionary<string, Account>();

		public static NetworkConfigResponse NetworkConfig { get; set; }

		internal static Answer GetNetworkConfig()
		{
			NetworkConfigResponse config = NetworkConfig;
			string file = Environment.GetEnvironmentVariable("TALVIRIO_NETWORK_CONFIG");
			if (config == null && !string.IsNullOrEmpty(file))
			{
				config = JsonConvert.DeserializeObject<NetworkConfigResponse>(File.ReadAllText(file));
			}
			return Ok(config ?? new NetworkConfigResponse { Experiments = new NetworkConfigResponse.NetworkExperiment[0] });
		}

		internal static Answer Identify(RocketIdentifyRequest request)
		{
			if (request.Ids == null || request.Ids.Length == 0)
			{
				return Fail(400, "No network ids");
			}
			List<string> logins = request.Ids.Select(n => n.AuthNetwork + ":" + n.AuthData.NetworkId).ToList();
			Account account = s_Accounts.FirstOrDefault(a => logins.Any(a.Logins.Contains));
			if (account == null)
			{
				account = new Account { Id = IdOf(logins.Last()) };
				s_Accounts.Add(account);
			}
			account.Logins.UnionWith(logins);
			string session = Guid.NewGuid().ToString("N");
			s_Sessions[session] = account;
			return Ok(Network(account, session));
		}

		internal static Answer Save(string session, RocketSaveRequest request)
		{
			Account account;
			if (!TryGetAccount(session, out account))
			{
				return Fail(401, "Invalid session");
			}
			account.Games[TalvirioCore.Config.AppId] = new NetworkGameData { TotalSpend = request.TotalSpend, Level = request.Level, VipTier = request.VipTier };
			return Ok(Network(account, session));
		}

		internal static Answer Get(string session)
		{
			Account account;
			return TryGetAccount(session, out account) ? Ok(Network(account, session)) : Fail(401, "Invalid session");
		}

		internal static Answer RegisterDevice(string session, DeviceRegisterRequest request)
		{
			Account account;
			if (!TryGetAccount(session, out account))
			{
				return Fail(401, "Invalid session");
			}
			return Ok(new DeviceRegisterResponse { Id = IdOf(request.PushToken), PushToken = request.PushToken });
		}

		static string IdOf(string key)
		{
			return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key))).ToString("N");
		}

		static bool TryGetAccount(string session, out Account account)
		{
			account = null;
			return session != null && s_Sessions.TryGetValue(session, out account);
		}

		static RocketNetworkResponse Network(Account account, string session)
		{
			return new RocketNetworkResponse
			{
				Id = account.Id,
				SessionToken = session,
				NetworkData = account.Games.ToDictionary(g => g.Key, g => NetworkGameData.Copy(g.Value)),
			};
		}

		static Answer Ok(ITalvirioResponse response)
		{
			return new Answer { Response = response };
		}

		static Answer Fail(int code, string error)
		{
			return new Answer { Error = new ErrorResponse { Code = code, Error = error } };
		}
	}
}
