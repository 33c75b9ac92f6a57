// The suit of a playing card (SimplePlayingCard.SetCard, SimpleHiLoMachine).
public enum CardSuit
{
	Club,
	Diamond,
	Heart,
	Spade,
}
