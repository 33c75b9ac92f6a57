namespace Engine
{
	/// <summary>A reel held in place while the other reels respin.</summary>
	public class LockedReelBuff : Buff
	{
		public int ReelIndex { get; set; }
		public int TurnsRemaining { get; set; }
		public int TotalTurns { get; set; }
		/// <summary>The machine that locked it (machines of one name side by side each keep their own); not saved.</summary>
		internal SingleLineSlotMachine Machine { get; set; }
	}
}
