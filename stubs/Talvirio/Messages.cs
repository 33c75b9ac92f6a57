// Stand-in for the Talvirio.Api client (cross-game account service): request and response messages.
using System;
using System.Collections.Generic;

namespace Talvirio.Api.Requests
{
	public class RocketIdentifyRequest
	{
		public class NetworkData
		{
			public class NetworkAuthData
			{
				public string NetworkId { get; set; }

				public string AccessToken { get; set; }

				public DateTime ExpirationDate { get; set; }
			}

			public int AuthNetwork { get; set; }

			public NetworkAuthData AuthData { get; set; }
		}

		public NetworkData[] Ids { get; set; }
	}

	public class DeviceRegisterRequest
	{
		public string PushToken { get; set; }

		public string AppVersion { get; set; }

		public string AppPlatform { get; set; }
	}

	public class RocketSaveRequest
	{
		public float TotalSpend { get; set; }

		public int Level { get; set; }

		public int VipTier { get; set; }
	}
}

namespace Talvirio.Api.Responses
{
	public class ErrorResponse
	{
		public int Code { get; set; }

		public string Error { get; set; }
	}

	public class RocketNetworkResponse : ITalvirioResponse
	{
		public string Id { get; set; }

		public string SessionToken { get; set; }

		public Dictionary<string, NetworkGameData> NetworkData { get; set; }
	}

	public class DeviceRegisterResponse : ITalvirioResponse
	{
		public string Id { get; set; }

		public string PushToken { get; set; }
	}

	public class NetworkConfigResponse : ITalvirioResponse
	{
		public class NetworkExperiment
		{
			public enum ExperimentType
			{
				Fixed,
				Split,
			}

			public string Name { get; set; }

			public string Salt { get; set; }

			public ExperimentType Type { get; set; }

			public int Value { get; set; }

			public string[] WhiteList { get; set; }

			public string[] BlackList { get; set; }
		}

		public int FileVersion { get; set; }

		public NetworkExperiment[] Experiments { get; set; }

		public NetworkExperiment[] PlatformExperiments { get; set; }
	}
}
