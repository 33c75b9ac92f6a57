using System;

namespace Engine
{
	/// <summary>One scoring spin of a recorded run: at Time after the start the score went from StartScore to EndScore.</summary>
	public class TournamentDataPoint
	{
		public TimeSpan Time { get; set; }
		public double StartScore { get; set; }
		public double EndScore { get; set; }

		public TournamentDataPoint DeepCopy()
		{
			return new TournamentDataPoint { Time = Time, StartScore = StartScore, EndScore = EndScore };
		}
	}
}
