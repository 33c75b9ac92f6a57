// The free-spin screen's spinning state: starts the view autospinning; the view keeps spinning and
// raises OnCannotAffordSpin when the free spins are used up.
public class SpinningGameState : BaseState
{
	public override void EnterState()
	{
		var slots = (SlotsStateMachine)StateMachine;
		slots.Autospinning = true;
		slots.View.Spin();
	}
}
