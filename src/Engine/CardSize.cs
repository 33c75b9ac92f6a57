namespace Engine
{
	/// <summary>Lobby card sizes. Tall/TallCard are other files' names for the double-height card, SmallCard for the single one.</summary>
	public enum CardSize
	{
		Single,
		Double,
		DeluxeSmall,
		DeluxeTall,
		DeluxeBig,
		Tall = Double,
		TallCard = Double,
		SmallCard = Single
	}
}
