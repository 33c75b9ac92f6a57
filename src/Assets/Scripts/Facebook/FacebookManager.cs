/*
 * Keeps one lazily created instance holding the signed-in player. It loads that player from the
 * Graph API when logged in, otherwise from a JSON cache in the data folder. Friend queries merge
 * their results into LocalUser.Friends, so LoadRemoteOrCachedUser should run first for friends to
 * be kept. Every result arrives through a callback once the API answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;

// The game's side of Facebook: the signed-in player's profile (fetched, or the copy cached on disk),
// their friends, and gift requests, all through the Graph API of the Facebook SDK.
public class FacebookManager
{
	private const string CacheFileName = "FBUser.json";
	private const string UserFields = "id,name,first_name,gender,age_range,email";
	private const string FriendFields = "id,name,first_name,gender";

	private static FacebookManager instance;

	public static FacebookManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new FacebookManager();
			}

			return instance;
		}
	}

	public FBUser LocalUser { get; private set; }

	private static string CachePath
	{
		get { return Path.Combine(Application.persistentDataPath, CacheFileName); }
	}

	public static string GenerateFBImageURL(string facebookId)
	{
		return "https://graph.facebook.com/" + facebookId + "/picture?width=128&height=128";
	}

	/// <summary>
	/// When not logged in, the cached user is returned, or null if nothing was cached.
	/// </summary>
	public void LoadRemoteOrCachedUser(Action<FBUser> onLoaded)
	{
		if (!FB.IsLoggedIn)
		{
			LocalUser = LoadCachedUser();
			onLoaded(LocalUser);
			return;
		}

		FB.API("me?fields=" + UserFields, HttpMethod.GET, result =>
		{
			if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null)
			{
				LocalUser = ToUser(result.ResultDictionary);
				// Friends is marked JsonIgnore on FBUser, so the cache holds only the profile
				// fields.
				File.WriteAllText(CachePath, JsonConvert.SerializeObject(LocalUser));
			}
			else
			{
				LocalUser = LoadCachedUser();
			}

			onLoaded(LocalUser);
		});
	}

	public void GetAppFriends(Action<List<FBUser>> onLoaded)
	{
		LoadFriends("me/friends?fields=" + FriendFields, onLoaded);
	}

	public void GetNonAppFriends(Action<List<FBUser>> onLoaded)
	{
		LoadFriends("me/invitable_friends?fields=" + FriendFields, onLoaded);
	}

	public void SendGift(string objectId, string message, string[] recipients, string title, string data, Action onSent)
	{
		// Recipients are joined with commas as given; the other values are URL-escaped.
		string query = "me/apprequests?to=" + string.Join(",", recipients)
			+ "&object_id=" + WWW.EscapeURL(objectId)
			+ "&message=" + WWW.EscapeURL(message)
			+ "&title=" + WWW.EscapeURL(title)
			+ "&data=" + WWW.EscapeURL(data);

		// onSent is called only on success; a failure is just logged and the caller gets no
		// callback.
		FB.API(query, HttpMethod.POST, result =>
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				onSent();
			}
			else
			{
				Debug.LogWarning("Facebook gift not sent: " + result.Error);
			}
		});
	}

	// Friends come back empty when not logged in, null when Facebook answers with an error.
	private void LoadFriends(string query, Action<List<FBUser>> onLoaded)
	{
		FB.API(query, HttpMethod.GET, result =>
		{
			object data = null;
			if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out data))
			{
				// The result is null when logged in and the call failed, or an empty list when not
				// logged in.
				onLoaded(FB.IsLoggedIn ? null : new List<FBUser>());
				return;
			}

			List<FBUser> friends = ((List<object>)data).Select(f => ToUser((IDictionary<string, object>)f)).ToList();
			if (LocalUser != null)
			{
				// Friends already known by Id are replaced, so loading app and invitable friends
				// repeatedly keeps one entry per Id.
				LocalUser.Friends.RemoveAll(known => friends.Any(f => f.Id == known.Id));
				LocalUser.Friends.AddRange(friends);
			}

			onLoaded(friends);
		});
	}

	private static FBUser ToUser(IDictionary<string, object> fields)
	{
		// age_range is a nested object whose values are joined with "-", for example values 18 and
		// 20 give "18-20".
		var ageRange = Field(fields, "age_range") as IDictionary<string, object>;
		return new FBUser
		{
			Id = Field(fields, "id") as string,
			Name = Field(fields, "name") as string,
			FirstName = Field(fields, "first_name") as string,
			Gender = Field(fields, "gender") as string,
			Email = Field(fields, "email") as string,
			AgeRange = ageRange == null ? null : string.Join("-", ageRange.Values)
		};
	}

	private static object Field(IDictionary<string, object> fields, string key)
	{
		object value;
		return fields.TryGetValue(key, out value) ? value : null;
	}

	private static FBUser LoadCachedUser()
	{
		// Gives null when no cache file exists.
		return File.Exists(CachePath) ? JsonConvert.DeserializeObject<FBUser>(File.ReadAllText(CachePath)) : null;
	}
}
