/*
 * Keeps the top-level state machine as a lazily created singleton along with the game logic and
 * lobby it uses; CurrentStateMachine reads through Game, so Game must be set first.
 */
using Engine;
using UnityEngine;

// The top level state machine of the game program. 
public class GameStateMachine : BaseStateMachine
{
    private static GameStateMachine instance;
	
    private GameStateMachine() { }

    public GameStateMachine(GameLogic game)
    {
        Game = game;
    }

    public static GameStateMachine Instance
    {
        get
        {
            // The private constructor creates this instance, so Game starts out null here.
            if (instance == null)
            {
                instance = new GameStateMachine();
            }
            return instance;
        }
    }

    public GameLogic Game { get; set; }

    public ScreenStateMachine CurrentStateMachine { get { return Game.CurrentScreenStateMachine; } }
    public LobbyLogic Lobby { get; set; }
}
