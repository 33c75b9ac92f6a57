// The game state when the game is initialized and loading all the assets needed.
public class InitLoadingGameState : GameState
{
    public InitLoadingGameState()
    {
    }
}
