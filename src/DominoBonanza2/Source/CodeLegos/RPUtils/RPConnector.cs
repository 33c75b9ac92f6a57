/*
 * Sends an RPRequest to the remote REST API as a Unity coroutine. It adds the application and
 * platform key headers, and a session header when a user is signed in. It then yields on the WWW
 * transfer and copies the outcome back onto the request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

namespace BelveTec
{
	public class RPCloud
	{
		public RPCloud () {}		
	}
	
	public class RPConnector
	{
		protected static RPConnector instance;
		public static RPConnector Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new RPConnector();
				}
				return instance;
			}
		}
		
		protected string applicationID;
		protected string platformKey;
		/// <summary>
		/// Keys come from ParseConfig; if no config is returned, both stay null and are still set
		/// as header values.
		/// </summary>
		public RPConnector()
		{
			ParseConfig config = PlatformConstants.GetConfig<ParseConfig>();
			if(config != null)
			{
				applicationID = config.ApplicationKey;
				platformKey = config.DotNetKey;
			}
		}
		
		/// <summary>
		/// Run this as a coroutine; the request's Error and ResponseBody are filled only after the
		/// transfer completes.
		/// </summary>
		public IEnumerator SendRequest(RPRequest request)
		{
			request.SetHeader("X-Parse-Application-Id", applicationID);
			
			string platformHeader = "X-Parse-Windows-Key";
			
			request.SetHeader(platformHeader, platformKey);
			// Anonymous requests, or users with an empty token, go out without a session header.
			if(RPUser.CurrentUser != null && !string.IsNullOrEmpty(RPUser.CurrentUser.SessionToken))
			{
				request.SetHeader("X-Parse-Session-Token", RPUser.CurrentUser.SessionToken);	
			}
			
			WWW wwwInst = new WWW(request.URL, request.PostData, request.Headers);
			
			yield return wwwInst;
			request.SetResults( wwwInst );
		}
	}
}
