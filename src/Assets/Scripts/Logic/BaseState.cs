// A state of a BaseStateMachine: entered and exited by the machine's TransitionTo.
public class BaseState
{
	public BaseStateMachine StateMachine { get; set; }

	public virtual void EnterState()
	{
	}

	public virtual void ExitState()
	{
	}
}
