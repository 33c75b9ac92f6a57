// The game state when the player is in the lobby.
public class LobbyGameState : GameState
{
    public LobbyGameState()
    {
    }
    
    public override void EnterState()
    {
        base.EnterState();
        if (Lobby != null)
        {
            Lobby.ReloadLobby += Lobby_ReloadLobby;
        }
    }
    
    private void Lobby_ReloadLobby()
    {
        // The lobby is done reloading, start initializing the game again.
        StateMachine.TransitionTo(new InitLoadingGameState());
    }
    
    public override void TransitionComplete()
    {
        StateMachine.TransitionTo(new PlayingGameState());
    }
    
    public override void ExitState()
    {
        if (Lobby != null)
        {
            Lobby.ReloadLobby -= Lobby_ReloadLobby;
        }
        base.ExitState();
    }
}
