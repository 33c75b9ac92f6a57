/*
 * Holds one opponent's player, recorded run and current score; ScoreAt replays the run up to a
 * moment.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>A ghost opponent: a recorded run replayed against the clock.</summary>
	public class TournamentEntrant
	{
		public TournamentPlayer Player { get; set; }
		public List<TournamentDataPoint> Recording { get; set; }
		public double CurrentScore { get; set; }
		public double VIPPoints { get; set; }

		/// <summary>
		/// Returns the highest EndScore among points at or before elapsed, so points need not be in
		/// time order; it returns 0 with no recording or no point yet.
		/// </summary>
		public double ScoreAt(TimeSpan elapsed)
		{
			double score = 0;
			if (Recording != null)
			{
				foreach (TournamentDataPoint point in Recording)
				{
					if (point.Time <= elapsed)
					{
						score = Math.Max(score, point.EndScore);
					}
				}
			}
			return score;
		}
	}
}
