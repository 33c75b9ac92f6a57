using System.Collections.Generic;

namespace Engine
{
	public class SpinResult
	{
		/// <summary>What the spin cost (Count is zero or negative).</summary>
		public Resource SpinCost { get; set; }
		public List<Winning> Winnings { get; set; }
		/// <summary>The top stop index of each reel.</summary>
		public List<int> FinalPositions { get; set; }
		/// <summary>How far each reel slides after stopping (the grid is read after the slide).</summary>
		public List<int> PositionShifts { get; set; }
		public MachineSymbols MachineSymbols { get; set; }
		public MysteryRevealResult MysteryReveal { get; set; }
		/// <summary>How many times the reels replay and pay the same win again.</summary>
		public double ReplayCount { get; set; }
		public bool IsLockedReelsLastSpin { get; set; }
		public AnticipationResults AnticipationResults { get; set; }
		public List<DisplayMechanic> DisplayMechanics { get; set; }
		public HypeHint HypeHint { get; set; }
		public List<FlushVFXResult> FlushVFXResults { get; set; }

		public SpinResult()
		{
			Winnings = new List<Winning>();
			FinalPositions = new List<int>();
			PositionShifts = new List<int>();
			MachineSymbols = new MachineSymbols();
			AnticipationResults = new AnticipationResults();
			DisplayMechanics = new List<DisplayMechanic>();
			FlushVFXResults = new List<FlushVFXResult>();
		}
	}

	/// <summary>The symbols the mystery symbols on the centre line turned into, one per reel.</summary>
	public class MysteryRevealResult
	{
		public List<Symbol> ActualResults { get; set; }
	}
}
