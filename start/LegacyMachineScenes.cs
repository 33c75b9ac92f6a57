using UnityEngine;

// The legacy machines (GameLogic prefabs) and the multi-slot scene.
public static class LegacyMachineScenes
{
	public static void Register()
	{
	}
}
