// The state machine of one legacy machine screen (ScreenBehavior.GetStateMachine).
public class ScreenStateMachine : BaseStateMachine
{
}
