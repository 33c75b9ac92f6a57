// The state machine of a legacy free-spin screen, which spins by itself and sums its wins.
public class AutoSpinSlotsStateMachine : SlotsStateMachine
{
	public double TotalWinnings { get; set; }
}
