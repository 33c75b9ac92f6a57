/// <summary>
/// Platform setting (PlatformConstants.GetConfig) for the progressive jackpot win: seconds the jackpot meter takes to drain.
/// </summary>
public class JackpotVisualConfig
{
	public int JackpotDrainTime;
}
