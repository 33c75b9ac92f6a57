/// <summary>
/// Holds a cooldown multiplier and a credits multiplier under the config key HourlyBonus; the
/// constructor only stores them.
/// </summary>
public class HourlyBonusModifier : Modifier
{
	public double CooldownMultiplier;
	public double CreditsMultiplier;
	public const string ConfigKey = "HourlyBonus";

	public HourlyBonusModifier(double cooldownMultiplier, double creditsMultiplier)
	{
		CooldownMultiplier = cooldownMultiplier;
		CreditsMultiplier = creditsMultiplier;
	}
}
