using Engine;

// The state machine of a legacy slot screen: its view, its machine, the last spin and autospin.
public class SlotsStateMachine : ScreenStateMachine
{
	public SlotMachineView View { get; set; }

	public ISlotMachine SlotMachine { get; set; }

	public Spin LastSpin { get; set; }

	public bool Autospinning { get; set; }
}
