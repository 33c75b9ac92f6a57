using System.Collections.Generic;

// A promotion of another game: where it may show (each placement with its image) and the store link.
public class CrossPromotion
{
	public enum Placement
	{
		Ooc,
		OocDialog,
		LobbyDialog,
		LobbyCard,
		CarouselTall
	}

	public string Id { get; set; }

	public string Url { get; set; }

	public Dictionary<Placement, string> Placements { get; set; }
}
