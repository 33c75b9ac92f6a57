using System;
using System.Collections.Generic;

namespace Engine
{
	public class Tournament
	{
		public double UserCurrentScore { get; set; }
		public int UserSpinCount { get; set; }
		public double UserTotalBet { get; set; }
		public bool HasWonOneSpin { get; set; }
		public List<TournamentDataPoint> UserRecording { get; set; }
		public TimeSpan Duration { get; set; }
		public DateTime StartTime { get; set; }
		public int UserLevelAtTournamentStart { get; set; }
		/// <summary>Kept sorted by CurrentScore, highest first (User.StepTournament).</summary>
		public List<TournamentEntrant> Opponents { get; set; }
		public double TotalRewardPool { get; set; }

		/// <summary>The pool fills up as the tournament runs: TotalRewardPool at the end.</summary>
		public double CurrentRewardPool
		{
			get
			{
				double progress = Duration.TotalSeconds <= 0 ? 1.0 : (DateTime.UtcNow - StartTime).TotalSeconds / Duration.TotalSeconds;
				return Math.Floor(TotalRewardPool * Math.Max(0.0, Math.Min(1.0, progress)));
			}
		}
	}
}
