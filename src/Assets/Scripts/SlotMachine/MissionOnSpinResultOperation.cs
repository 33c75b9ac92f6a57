using System.Collections;
using Engine;

/// <summary>
/// Counts the spin toward the active mission of this machine (MissionManager.OnSpinResult); the HUD follows
/// the progress through MissionManager's events.
/// </summary>
public class MissionOnSpinResultOperation : MachineViewOperation
{
	public MissionOnSpinResultOperation(SimpleMachineView view, SlotLogic logic, Spin spin, User user)
		: base(view)
	{
		Logic = logic;
		Spin = spin;
	}

	private SlotLogic Logic { get; set; }
	private Spin Spin { get; set; }

	protected override IEnumerator Process()
	{
		bool isInFreeSpin = View.Machine.Config.MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN;
		MissionManager.Instance.OnSpinResult(Spin, Logic.Config, View.Machine, isInFreeSpin);
		yield break;
	}
}
