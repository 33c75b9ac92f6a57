// Stand-in for the Facebook Unity SDK (Facebook.Unity): a sign-in that is never logged in. Init
// completes at once; calls that need a login answer with an error result; purchases and app
// activations are recorded and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public static class FB
	{
		const string NotLoggedIn = "Not logged in to Facebook";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			// CurrentAccessToken is never assigned in this stub, so this is always false, unlike
			// the SDK, where a successful login sets the token.
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, string javascriptSDKLocale, InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			Record("activateApp");
		}

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
		{
			Record("purchase " + logPurchase + " " + (currency ?? "USD"));
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (callback != null)
			{
				callback(new Result("Facebook login is not available"));
			}
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			if (callback != null)
			{
				callback(new Result(NotLoggedIn));
			}
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			callback(new Result(null));
		}

		static void Record(string e)
		{
			Debug.Log("Facebook: " + e);
		}

		public static class Mobile
		{
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
			{
				callback(new Result(null));
			}
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public string UserId { get; private set; }

		public string TokenString { get; private set; }

		public DateTime ExpirationTime { get; private set; }
	}

	public interface IResult
	{
		string Error { get; }
	}

	public interface IGraphResult : IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }

		string TargetUrl { get; }
	}

	sealed class Result : IGraphResult, ILoginResult, IAppLinkResult
	{
		public Result(string error)
		{
			Error = error;
		}

		public string Error { get; private set; }

		public IDictionary<string, object> ResultDictionary
		{
			get { return null; }
		}

		public string Url
		{
			get { return null; }
		}

		public string TargetUrl
		{
			get { return null; }
		}
	}
}
