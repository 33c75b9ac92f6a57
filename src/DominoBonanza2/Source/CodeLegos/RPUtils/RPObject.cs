/*
 * Wraps a string-keyed field dictionary for a record stored remotely under /classes/<className>.
 * Save sends the fields as a create or an update and copies the returned objectId back, so later
 * saves update the same record. GetWhere queries a class and returns its first match. Both
 * coroutines start RPConnector.Instance.SendRequest on UnityRunner.Instance and yield until it
 * finishes before reading ResponseBody.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BelveTec
{
	public class RPObject
	{
		// analogous to NSDictionary
		protected Dictionary<string, object> data;

		public RPObject()
		{
			// can't put in null members since we'll have a problem later when removing some of them in save
			data = new Dictionary<string, object>();
		}
		
		/// <summary>
		/// If the decoded JSON is not an object, the as cast leaves data null.
		/// </summary>
		public RPObject( string json )
		{
			data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		}
		
		public RPObject( Dictionary<string, object> jsonData )
		{
			data = jsonData;
		}

		public RPObject( string className, Dictionary<string, object> jsonData )
		{
			data = jsonData;
			ClassName = className;
		}
		
		/// <summary>
		/// Reading a key that is absent throws, as with any Dictionary, so check ContainsKey first.
		/// </summary>
		public object this[string key]
		{
			get{
				return data[key];
			}
			set{
				data[key] = value;
			}
		}
		
		/// <summary>
		/// Returns null, with a log line, when no objectId has been set or the stored value is not
		/// a string; Save treats that as a new record.
		/// </summary>
		public string ObjectId {
			get {
				if(data.ContainsKey("objectId"))
				{
					return data["objectId"] as string;
				}
				else
				{
					Debug.Log("Asked for null ObjectId from RPObject.");
					return null;
				}
			}
		}
		
		public string ClassName {
			get {
			
				if(data.ContainsKey("className"))
				{
					return data["className"] as string;
				}
				else
				{
					Debug.Log("Asked for className for parse object that doesn't have one.");
					return null;
				}
			}
			set
			{
				if(data.ContainsKey("className"))
				{
					Debug.LogWarning("WARNING: You are changing the className of an existing Parse object from: "+data["className"]+" to: "+value+" and you should probably reconsider.");
				}
				data["className"] = value;
			}
		}
		
		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key);	
		}
		
		public IEnumerator Save(Action onComplete = null)
		{
			// For example, ClassName "Score" and ObjectId "abc" give a PUT to /classes/Score/abc;
			// without an ObjectId it becomes a POST to /classes/Score.
			string saveUrl = "/classes/"+ClassName+"/"+ObjectId;
			string method = "PUT";
			if(string.IsNullOrEmpty(ObjectId))
			{
				method = "POST";
				saveUrl = "/classes/"+ClassName;
			}
			
			// Works on a copy so that the request-only _method and _noBody entries and the
			// stripped keys never touch the object's own fields.
			Dictionary<string, object> dataCopy = new Dictionary<string,object>(data);
			dataCopy["_method"] = method;
			dataCopy["_noBody"] = false;
			
			// createdAt, updatedAt, username and className are stripped from the body; className
			// is carried in the URL instead.
			if(dataCopy.ContainsKey("createdAt"))
			{
				dataCopy.Remove("createdAt");
			}
			
			if(dataCopy.ContainsKey("updatedAt"))
			{
				dataCopy.Remove("updatedAt");
			}
			
			if(dataCopy.ContainsKey("username"))
			{
				dataCopy.Remove("username");
			}
			
			if(dataCopy.ContainsKey("className"))
			{
				dataCopy.Remove("className");		
			}
			
			RPRequest request = new RPRequest(saveUrl, dataCopy);

			Coroutine pending = UnityRunner.Instance.StartCoroutine( RPConnector.Instance.SendRequest(request) );
			yield return pending;
			
			Debug.Log(request.ResponseBody);
			// Only objectId is taken from the response, and only when the response decodes to an
			// object containing that key; other returned fields are ignored.
			Dictionary<string, object> responseDict = MiniJSON.Json.Deserialize(request.ResponseBody) as Dictionary<string, object>;
			if(responseDict != null && responseDict.ContainsKey("objectId"))
			{
				data["objectId"] = responseDict["objectId"];	
			}
			
			if(onComplete != null)
				onComplete();
		}
		
		#region static methods
		public static IEnumerator GetWhere(string className, Dictionary<string, object> whereConstraints, Action<RPRequest, RPObject> onComplete)
		{
			string whereString = null;
			if(whereConstraints != null)
			{
				whereString = Uri.EscapeUriString(MiniJSON.Json.Serialize(whereConstraints));
			}
			Dictionary<string, object> requestData = new Dictionary<string, object>
			{
				{"_method", "GET"},
				{"_noBody",true},
			};
			
			Debug.Log("Retrieving: /classes/"+className+"?where="+whereString);
			RPRequest request = new RPRequest("/classes/"+className+"?where="+whereString, requestData);
			
			Coroutine pending = UnityRunner.Instance.StartCoroutine(RPConnector.Instance.SendRequest(request));
			yield return pending;
			
			Debug.Log(request.ResponseBody);
			Dictionary<string, object> responseDict = MiniJSON.Json.Deserialize(request.ResponseBody) as Dictionary<string, object>;
			// A missing or undecodable response yields an empty list, so the callback then
			// receives null as its object.
			List<object> results = responseDict != null && responseDict.ContainsKey("results")?responseDict["results"] as List<object>:new List<object>();
			
			RPObject firstResult	=	results.Count > 0?new RPObject(className, results[0] as Dictionary<string, object>):null;
			
			if(onComplete != null)
				onComplete(request, firstResult);
		}
		
		/// <summary>
		/// Formats with the round-trip "o" pattern and tags the value with __type Date.
		/// </summary>
		public static Dictionary<string, object> ParseDateTime(DateTime dt)
		{
			return new Dictionary<string, object>
			{
				{"iso", dt.ToString("o")},
				{"__type", "Date"}
			};
		}
		#endregion
	}
}
