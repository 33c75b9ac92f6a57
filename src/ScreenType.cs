// The machine screens the background manager switches between.
public enum ScreenType
{
	MainSlot,
	FreeSpinSlot,
	Bonus,
	Progressive,
	DoubleOrNothing
}
