/*
 * Describes one POST call to the REST API: a URL suffix, a header map preset to JSON, and a data
 * dictionary. The data is re-serialised to UTF-8 JSON on every PostData read. RPConnector adds the
 * auth headers and later fills Error and ResponseBody.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace BelveTec
{
	public class RPRequest
	{
		public const string BASE_URL = "https://api.parse.com/1";
		protected Dictionary<string, string> headers;

		protected string method;
		protected string urlSuffix;
		
		protected Dictionary<string, object> postData;
		
		protected string error;
		protected string responseBody;
		
		public RPRequest(string targetSuffix, Dictionary<string, object> data )
		{
			urlSuffix = targetSuffix;
			headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			
			method = "POST";
			// A null data argument becomes an empty dictionary, so serialisation never sees null.
			postData = (data != null)?data:new Dictionary<string, object>();
		}
		
		public Dictionary<string, string> Headers{get{return headers;}}
		public string Method{get{return method;}}
		/// <summary>
		/// The suffix is appended with no separator, so it must carry its own leading slash.
		/// </summary>
		public string URL{get{return BASE_URL + urlSuffix;}}
		public byte[] PostData{get{ return Encoding.UTF8.GetBytes(MiniJSON.Json.Serialize(postData));}	}
		
		public string Error{get{return error;}}
		public string ResponseBody{get{return responseBody;}}
		
		public void SetHeader( string headerKey, string headerValue )
		{
			Headers[headerKey] = headerValue;
		}
		
		public void SetResults( WWW inst )
		{
			// Until this runs, Error and ResponseBody are null.
			error = inst.error;
			responseBody = inst.text;
		}
	}
}
