namespace Engine
{
	/// <summary>Pays when Count symbols appear anywhere on a payline (wilds do not count).</summary>
	public class UnorderedLinePayout : Payout
	{
	}
}
