using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

// A Facebook person: the signed-in player (FacebookManager.LocalUser) or one of their friends.
public class FBUser
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string FirstName { get; set; }
	public string Gender { get; set; }
	public string AgeRange { get; set; }
	public string Email { get; set; }

	/// <summary>The friends loaded so far (app friends and invitable friends).</summary>
	[JsonIgnore]
	public List<FBUser> Friends { get; private set; }

	public FBUser()
	{
		Friends = new List<FBUser>();
	}

	public List<FBUser> SearchFriends(string term)
	{
		return Friends.Where(f => f.Name != null && f.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
	}
}
