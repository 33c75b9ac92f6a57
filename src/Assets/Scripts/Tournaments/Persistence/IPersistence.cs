using System;

// A place the player's save lives (UserManager.Persistence).
public interface IPersistence
{
	void LoadUser(Action<Engine.User> onComplete);

	void SaveUser(Engine.User user, Action onComplete);
}
