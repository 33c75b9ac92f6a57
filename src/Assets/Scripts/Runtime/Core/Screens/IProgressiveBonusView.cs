using System.Collections.Generic;
using Engine;

/// <summary>
/// A progressive bonus screen that reveals the winnings (credits and jackpots) the engine drew.
/// </summary>
public interface IProgressiveBonusView : IBonusView
{
	/// <summary>
	/// Each queue hands out its entries front first, in draw order.
	/// </summary>
	void InitWinnings(Queue<Resource> winnings, Queue<Resource> miniPayout);
}
