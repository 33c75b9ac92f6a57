// Holds one current state; TransitionTo exits it and enters the next.
public class BaseStateMachine
{
	public BaseState CurrentState { get; set; }

	public void TransitionTo(BaseState state)
	{
		if (CurrentState != null)
		{
			CurrentState.ExitState();
		}

		CurrentState = state;
		state.StateMachine = this;
		state.EnterState();
	}
}
