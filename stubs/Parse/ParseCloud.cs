// Stand-in for the Parse SDK: cloud functions, Facebook log-in, the push event, the start-up behaviour
// and the exception. Calls complete at once, answered by the in-process Parse server.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			try
			{
				return Task.FromResult((T)(object)ParseServer.CallFunction(name, parameters));
			}
			catch (Exception e)
			{
				return Task.FromException<T>(e);
			}
		}
	}

	public static class ParseFacebookUtils
	{
		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
		{
			ParseUser user = ParseServer.LogInWithFacebook(userId);
			ParseUser.CurrentUser = user;
			return Task.FromResult(user);
		}
	}

	public static class ParsePush
	{
		public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;
	}

	public class ParsePushNotificationEventArgs : EventArgs
	{
		public string StringPayload { get; private set; }
	}

	public class ParseException : Exception
	{
		internal ParseException(string message) : base(message)
		{
		}
	}

	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;

		public virtual void Awake()
		{
			ParseServer.Initialize(applicationID, dotnetKey);
		}
	}
}
