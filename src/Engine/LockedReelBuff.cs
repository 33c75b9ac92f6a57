namespace Engine
{
	/// <summary>A reel held in place while the other reels respin.</summary>
	public class LockedReelBuff : Buff
	{
		public int ReelIndex { get; set; }
		public int TurnsRemaining { get; set; }
		public int TotalTurns { get; set; }
	}
}
