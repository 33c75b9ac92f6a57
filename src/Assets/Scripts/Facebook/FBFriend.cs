using System;

// What the save remembers of a Facebook friend (User.FBFriends): invites sent and bounties collected.
public class FBFriend
{
	public string ID { get; set; }
	public string Name { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public string Gender { get; set; }
	public bool Installed { get; set; }
	/// <summary>
	/// Null when no invite to this friend is recorded.
	/// </summary>
	public DateTime? LastInvite { get; set; }
	public string InstallBounty { get; set; }
	public bool CollectedInstallBounty { get; set; }
	public bool CollectedInviteBounty { get; set; }
}
