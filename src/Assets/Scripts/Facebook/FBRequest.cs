// A Facebook app request (a gift) received by the player.
public class FBRequest
{
	public string Id { get; set; }
}
