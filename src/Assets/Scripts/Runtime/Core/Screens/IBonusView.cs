using System;

/// <summary>
/// A legacy bonus screen: the bonus states drive it and it tells them when the player has finished.
/// </summary>
public interface IBonusView
{
	/// <summary>
	/// The bonus states listen to this to leave the bonus screen.
	/// </summary>
	event Action OnComplete;

	void Reset();
}
