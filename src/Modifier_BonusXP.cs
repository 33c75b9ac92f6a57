/*
 * Splits a comma-separated machine list into trimmed names and stores an XP multiplier, under the
 * config key BonusXP.
 */
using System;

public class BonusXPModifier : Modifier
{
	public string[] Machines;
	public double XPMultiplier;
	public const string ConfigKey = "BonusXP";

	public BonusXPModifier(string machineList, double xpMultiplier)
	{
		Machines = machineList.Split(',');
		for(int i = 0; i < Machines.Length; i++)
		{
			Machines[i] = Machines[i].Trim();
		}
		XPMultiplier = xpMultiplier;
	}
}
