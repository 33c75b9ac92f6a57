/// <summary>
/// What a lobby carousel banner offers (LobbyCarouselItem.CarouselType in the bundle config).
/// </summary>
public enum CarouselType
{
	/// <summary>
	/// Values follow declaration order, so add new members at the end to keep existing numbers.
	/// </summary>
	Xpromo,
	Sale,
	Challenge,
	Machine,
	Purchase,
	Promo,
}
