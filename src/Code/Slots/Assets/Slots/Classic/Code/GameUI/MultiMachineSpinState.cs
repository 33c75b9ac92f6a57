// The states of the multi-machine spin button (indices of its image states).
public enum MultiMachineSpinState
{
	Spin,
	FreeSpin,
	AutoSpin
}
