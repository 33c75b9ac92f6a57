/*
 * Turns a comma-separated machine list into trimmed names under the config key UnlockMachines, so
 * "a, b" gives "a" and "b".
 */
using System;

public class UnlockMachinesModifier : Modifier
{
	public string[] Machines;
	public const string ConfigKey = "UnlockMachines";

	public UnlockMachinesModifier(string machineList)
	{
		Machines = machineList.Split(',');
		for(int i = 0; i < Machines.Length; i++)
		{
			Machines[i] = Machines[i].Trim();
		}
	}
}
