using Engine;

// The state machine of a legacy bonus screen: its view, its bonus machine, the player and the bonus winnings.
public class BonusStateMachine : ScreenStateMachine
{
	public IBonusView View { get; set; }

	public BonusMachine Machine { get; set; }

	public User User { get; set; }

	public GameLogic UI { get; set; }

	public double TotalWinnings { get; set; }
}
