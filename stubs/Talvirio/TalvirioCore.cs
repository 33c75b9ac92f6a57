// Stand-in for the Talvirio.Api client (cross-game account service): the entry point, its settings,
// handlers and cancel handles. Requests go to the in-process TalvirioServer; answers arrive on the
// next frame unless the request was cancelled first.
using System;
using System.Collections.Generic;
using Talvirio.Api.Responses;
using UnityEngine;

namespace Talvirio.Api
{
	public static class TalvirioCore
	{
		static TalvirioCache s_Cache;

		public static TalvirioConfig Config
		{
			get { return TalvirioConfig.Current; }
		}

		public static TalvirioApi Api { get; } = new TalvirioApi();

		public static TalvirioCache Cache
		{
			get
			{
				if (s_Cache == null)
				{
					s_Cache = TalvirioCache.Load();
				}
				return s_Cache;
			}
		}

		public static void Start()
		{
			Log("Started for " + (Config != null ? Config.AppId : "(no config)") + " (in-process server)");
		}

		public static void Log(string message)
		{
			Debug.Log("Talvirio: " + message);
		}

		public static float CalculateExponentialBackoff(int retries)
		{
			return Mathf.Min(0.5f * Mathf.Pow(2, Mathf.Max(retries - 1, 0)), 30f);
		}
	}

	public class TalvirioConfig
	{
		internal static TalvirioConfig Current;

		public static readonly Dictionary<string, string> GameToNetworkCodes = new Dictionary<string, string>();

		public TalvirioConfig(string url, string app, float postInterval, int eventsPerPost, int accountsPerPage, int rankingsPerPage)
		{
			AppId = app;
			Current = this;
		}

		public string AppId { get; private set; }
	}

	public interface ITalvirioResponse
	{
	}

	public class TalvirioHandler
	{
		internal readonly Action<ITalvirioResponse> m_OnSuccess;
		internal readonly Action<ErrorResponse> m_OnError;

		public TalvirioHandler(Action<ITalvirioResponse> onSuccess, Action<ErrorResponse> onError, Action<ErrorResponse> onTimeout)
		{
			m_OnSuccess = onSuccess;
			m_OnError = onError;
		}
	}

	public class TalvirioCancelable
	{
		bool m_Done;
		string m_CancelReason;

		internal TalvirioCancelable(TalvirioHandler handler, Func<TalvirioServer.Answer> request)
		{
			StandIns.NextFrame.Post(() =>
			{
				if (m_Done)
				{
					return;
				}
				m_Done = true;
				if (m_CancelReason != null)
				{
					handler.m_OnError(new ErrorResponse { Code = int.MinValue, Error = m_CancelReason });
					return;
				}
				TalvirioServer.Answer answer = request();
				if (answer.Response != null)
				{
					handler.m_OnSuccess(answer.Response);
				}
				else
				{
					handler.m_OnError(answer.Error);
				}
			});
		}

		public void Invoke(string reason)
		{
			if (!m_Done && m_CancelReason == null)
			{
				m_CancelReason = reason;
			}
		}
	}

	public class NetworkGameData
	{
		public float TotalSpend { get; set; }

		public int Level { get; set; }

		public int VipTier { get; set; }

		public static NetworkGameData Copy(NetworkGameData data)
		{
			return new NetworkGameData { TotalSpend = data.TotalSpend, Level = data.Level, VipTier = data.VipTier };
		}
	}
}
