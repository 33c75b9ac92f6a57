/// <summary>
/// What the code that fires a trigger knows about the moment (see Trigger.IsValid).
/// </summary>
public class TriggerParams
{
}

public class VIPLevelUpTriggerParams : TriggerParams
{
	public VIPLevelUpTriggerParams(int tier)
	{
		Tier = tier;
	}

	public int Tier { get; private set; }
}
