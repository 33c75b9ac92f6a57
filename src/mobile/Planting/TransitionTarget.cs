// The screen a legacy machine transition goes to (GameLogic.Transition).
public enum TransitionTarget
{
	MainSlot,
	FreeSpinSlot,
	Bonus,
	Progressive
}
