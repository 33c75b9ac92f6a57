using Engine;

// The energy price of one more pick or bonus session in a machine visit: it starts at the mission
// config's StartingEnergyCost and grows by EnergyCostIncrement each time the player pays.
public static class MissionUtil
{
	public static double CurrentEnergyCost { get; private set; }

	public static void ResetCurrentEnergyCost()
	{
		MissionAppConfig config = PlatformConstants.GetConfig<MissionAppConfig>();
		CurrentEnergyCost = config == null ? 0 : config.StartingEnergyCost;
	}

	public static void IncrementCurrentEnergyCost()
	{
		MissionAppConfig config = PlatformConstants.GetConfig<MissionAppConfig>();
		if (config != null)
		{
			CurrentEnergyCost += config.EnergyCostIncrement;
		}
	}
}
