using UnityEngine;

// The machine scene ("SlotLoader", which Util.LoadSlotLevel loads) and the machine prefabs "<Name>Machine".
public static class MachineScenes
{
	public static void Register()
	{
	}
}
