/*
 * The big-win tiers and a five-of-a-kind win, as enum values.
 */
namespace Engine
{
	public enum BigWinType
	{
		BigWin,
		MegaWin,
		EpicWin,
		FiveOfAKind
	}
}
