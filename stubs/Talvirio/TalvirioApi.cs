// Stand-in for the Talvirio.Api client (cross-game account service): the calls the game makes, and the
// cache of ids, network data and experiments kept on the device (a JSON file under
// Application.persistentDataPath).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Talvirio.Api.Requests;
using UnityEngine;

namespace Talvirio.Api
{
	public class TalvirioApi
	{
		string m_SessionToken;

		public TalvirioCancelable GetNetworkConfig(TalvirioHandler handler)
		{
			return new TalvirioCancelable(handler, TalvirioServer.GetNetworkConfig);
		}

		public TalvirioCancelable IdentifyRocketAccount(RocketIdentifyRequest request, TalvirioHandler handler)
		{
			return new TalvirioCancelable(handler, () =>
			{
				TalvirioServer.Answer answer = TalvirioServer.Identify(request);
				if (answer.Response != null)
				{
					m_SessionToken = ((Responses.RocketNetworkResponse)answer.Response).SessionToken;
				}
				return answer;
			});
		}

		public TalvirioCancelable RegisterDevice(DeviceRegisterRequest request, TalvirioHandler handler)
		{
			return new TalvirioCancelable(handler, () => TalvirioServer.RegisterDevice(m_SessionToken, request));
		}

		public TalvirioCancelable SaveRocketAccount(RocketSaveRequest request, TalvirioHandler handler)
		{
			return new TalvirioCancelable(handler, () => TalvirioServer.Save(m_SessionToken, request));
		}

		public TalvirioCancelable GetRocketAccount(TalvirioHandler handler)
		{
			return new TalvirioCancelable(handler, () => TalvirioServer.Get(m_SessionToken));
		}
	}

	public class TalvirioCache
	{
		public class CacheData
		{
			public string RocketId;
			public string InstallationId;
			public NetworkGameData NetworkData;
			public Dictionary<string, int> NetworkExperiments;
			public int ConfigVersion;
		}

		public CacheData Data { get; private set; }

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "talvirio_cache.json"); }
		}

		internal static TalvirioCache Load()
		{
			CacheData data = File.Exists(FilePath) ? JsonConvert.DeserializeObject<CacheData>(File.ReadAllText(FilePath)) : null;
			return new TalvirioCache { Data = data ?? new CacheData() };
		}

		public void UpdateRocketId(string rocketId)
		{
			Data.RocketId = rocketId;
			Save();
		}

		public void UpdateInstallationId(string installationId)
		{
			Data.InstallationId = installationId;
			Save();
		}

		public void UpdateNetworkData(NetworkGameData networkData)
		{
			Data.NetworkData = NetworkGameData.Copy(networkData);
			Save();
		}

		public void UpdateExperiments(Dictionary<string, int> experiments)
		{
			Data.NetworkExperiments = new Dictionary<string, int>(experiments);
			Save();
		}

		public void UpdateConfigVersion(int version)
		{
			Data.ConfigVersion = version;
			Save();
		}

		void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));
		}
	}
}
