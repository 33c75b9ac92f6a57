using System.Collections.Generic;
using Engine;

/// <summary>
/// A bonus screen that reveals the winnings the engine drew, one pick at a time.
/// </summary>
public interface IPickRandomBonusView : IBonusView
{
	/// <summary>
	/// Each queue hands out its entries front first, in draw order.
	/// </summary>
	void InitWinnings(Queue<Resource> winnings, Queue<Resource> miniPayout);
}
