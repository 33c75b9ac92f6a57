/*
 * Holds one lobby page as a list of its lobby items.
 */
using System.Collections.Generic;

namespace Engine
{
	/// <summary>One lobby page.</summary>
	public class LobbyLayoutConfig
	{
		public List<LobbyItem> LobbyItems { get; set; }
	}
}
