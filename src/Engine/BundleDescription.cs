namespace Engine
{
	/// <summary>A machine bundle: unlocked at Level, loaded from Resources ("Local") or as an asset bundle.</summary>
	public class BundleDescription
	{
		public string Name { get; set; }
		public int Version { get; set; }
		public int Level { get; set; }
		public string LoadType { get; set; }
		public string Description { get; set; }

		public string GetURL(string platform, string version)
		{
			return PlatformConstants.REMOTE_GAME_BASE + "/Content/" + version + platform + Name + ".unity3d";
		}
	}
}
