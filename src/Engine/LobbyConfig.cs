namespace Engine
{
	/// <summary>A downloadable lobby background bundle.</summary>
	public class LobbyConfig
	{
		public string Filename { get; set; }
		public int Version { get; set; }
	}
}
