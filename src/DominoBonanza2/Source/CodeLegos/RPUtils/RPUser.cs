/*
 * Extends the record wrapper for the _User class. It logs in through facebook auth data, keeps the
 * returned session token outside the field dictionary, and holds the logged-in user in the static
 * CurrentUser.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelveTec
{
	public class RPUser : RPObject
	{
		protected string sessionToken;
		
		public RPUser() : base() {}
		/// <summary>
		/// sessionToken and authData are taken out of data, so a later Save never sends them back
		/// in the body.
		/// </summary>
		public RPUser(string json) : base(json)
		{
			if(data.ContainsKey("sessionToken"))
			{
				sessionToken = data["sessionToken"] as string;
				data.Remove("sessionToken");
			}
			
			if(data.ContainsKey("authData"))
			{
				data.Remove("authData");	
			}
		}

		public static RPUser CurrentUser
		{
			get;
			set;	
		}
		
		public static IEnumerator LoginViaFacebook(string fbUserId, string fbAccessToken, System.DateTime accessTokenExpiresAt, System.Action<RPRequest, RPUser> onComplete)
		{
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{"authData", new Dictionary<string, object>
						{
							{"facebook", new Dictionary<string, object>
											{
												{"id", fbUserId},
												{"access_token", fbAccessToken},
												{"expiration_date", accessTokenExpiresAt.ToString("o")}
											}
							}
						}
				}
			};
			
			RPRequest request = new RPRequest("/classes/_User", body);
			
			RPUser user = null;
			// When a response cannot be turned into a user, the error is logged and the loop exits
			// with user null, which the callback then receives.
			do{
				Coroutine pending = UnityRunner.Instance.StartCoroutine( RPConnector.Instance.SendRequest(request) );
				yield return pending;
				
				try
				{
					user = new RPUser(request.ResponseBody);
					CurrentUser = user;
				}
				catch(System.Exception e)
				{
					Debug.LogError("Error processing response for user: "+e);
					Debug.LogError("Response was: "+request.ResponseBody);
					break;
				}
			}while(user == null);

			
			// onComplete is called without a null check, so callers must pass one.
			onComplete(request, user);
		}
		
		public string SessionToken{get{return sessionToken;}}
		
		/// <summary>
		/// Unlike the base Save, this only updates: an object without an ObjectId is refused and
		/// onComplete still runs, so it must not be null. The response is not read.
		/// </summary>
		public IEnumerator Save(System.Action onComplete)
		{
			if(string.IsNullOrEmpty(ObjectId))
			{
				Debug.LogError("BelveTec can't save user that wasn't retrieved by login!");
				onComplete();
				yield break;
			}
		
			Dictionary<string, object> dataCopy = new Dictionary<string,object>(data);
			dataCopy["_method"] = "PUT";
			dataCopy["_noBody"] = false;
			
			dataCopy.Remove("createdAt");
			dataCopy.Remove("updatedAt");
			dataCopy.Remove("username");
			
			RPRequest request = new RPRequest("/classes/_User/"+ObjectId, dataCopy);

			Coroutine pending = UnityRunner.Instance.StartCoroutine( RPConnector.Instance.SendRequest(request) );
			yield return pending;
			
			onComplete();
		}
	}
}
