/*
 * Records one finished tournament: the place reached, prize paid, game and date.
 */
using System;

namespace Engine
{
	public class TournamentStanding
	{
		/// <summary>0-based place.</summary>
		public int Place { get; set; }
		public double Prize { get; set; }
		public string Game { get; set; }
		public DateTime Date { get; set; }
	}
}
