/*
 * Describes one lobby card by its name, size, new flag and VIP tier.
 */
namespace Engine
{
	public class LobbyItem
	{
		public string Name { get; set; }
		public CardSize Size { get; set; }
		public bool IsNew { get; set; }
		public int VIPTier { get; set; }
	}
}
