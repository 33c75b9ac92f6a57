/*
 * Holds the tournament record: the player, a played count, medal counts, past standings and
 * running tournaments keyed by name; the constructor starts all three collections empty, so none
 * is null.
 */
using System.Collections.Generic;

namespace Engine
{
	public class TournamentCollection
	{
		public TournamentPlayer UserPlayer { get; set; }
		public int TournamentsPlayed { get; set; }
		/// <summary>Medal counts by reward bracket: gold, silver, red, yellow (4-20), blue (21-50).</summary>
		public List<int> Stats { get; set; }
		public List<TournamentStanding> History { get; set; }
		public Dictionary<string, Tournament> Tournaments { get; set; }

		public TournamentCollection()
		{
			Stats = new List<int>();
			History = new List<TournamentStanding>();
			Tournaments = new Dictionary<string, Tournament>();
		}
	}
}
