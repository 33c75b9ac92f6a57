namespace Engine
{
	/// <summary>Pays when Count symbols line up on a payline from the first reel on (wilds substitute; a line of wilds only pays as wilds).</summary>
	public class OrderedLinePayout : Payout
	{
	}
}
