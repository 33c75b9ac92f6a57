// How a legacy machine transition looks (GameLogic.CompleteTransition).
public enum TransitionType
{
	Instant,
	Flip,
	FlashWhite,
	FlashWhiteFast,
	FlashWhiteSuperFast,
	FadeBlack
}
