using System;

// The lobby as the game state machine sees it (GameStateMachine.Lobby), and the lobby card sprites
// loaded at start (PreLobbyLogic's LoadLobbyCards step).
public class LobbyLogic
{
	public static tk2dSpriteCollectionData LobbyCardData;

	public event Action ReloadLobby;
}
