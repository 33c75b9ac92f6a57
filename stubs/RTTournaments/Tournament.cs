// Stand-in for the RTTournaments live tournament client: what the client shows of a tournament round
// (a live view of the in-process TournamentServer's round, seen by the joined player) and of the weekly
// leaderboards.
using System;
using System.Collections.Generic;

namespace RTTournaments
{
	public class Tournament
	{
		readonly TournamentServer.Round m_Round;
		readonly TournamentClient m_Client;

		internal Tournament(TournamentServer.Round round, TournamentClient client)
		{
			m_Round = round;
			m_Client = client;
		}

		string PlayerId
		{
			get { return m_Client.m_PlayerId; }
		}

		public TournamentInfo Info
		{
			get { return m_Round.Info; }
		}

		public bool Active
		{
			get { return TournamentServer.Now >= m_Round.StartTime; }
		}

		public int SecondsRemaining
		{
			get
			{
				DateTime until = Active ? m_Round.StartTime.AddSeconds(Info.DurationSeconds) : m_Round.StartTime;
				return Math.Max((int)Math.Ceiling((until - TournamentServer.Now).TotalSeconds), 0);
			}
		}

		public long PrizeTotal
		{
			get { return m_Round.Definition.PrizeTotal; }
		}

		public int PlayerCount
		{
			get { return m_Round.Entrants.Count; }
		}

		public int PlayerPosition
		{
			get { return m_Round.Ranked().FindIndex(e => e.Id == PlayerId); }
		}

		public long PlayerScore
		{
			get
			{
				TournamentServer.Entry entry = m_Round.Entrants.Find(e => e.Id == PlayerId);
				return entry != null ? entry.Score : 0;
			}
		}

		public List<TournamentEntrant> Leaders
		{
			get { return TournamentServer.Entrants(m_Round.Ranked(), 0, TournamentServer.LeaderCount); }
		}

		public List<TournamentEntrant> LocalPlayers
		{
			get
			{
				int position = PlayerPosition;
				return position < 0 ? new List<TournamentEntrant>() : TournamentServer.Entrants(m_Round.Ranked(), position - TournamentServer.NeighbourCount, position);
			}
		}
	}

	public class TournamentInfo
	{
		public string Id { get; internal set; }

		public int MinBet { get; internal set; }

		public int MaxBet { get; internal set; }

		public int DurationSeconds { get; internal set; }

		public int GracePeriodSeconds { get; internal set; }
	}

	public class TournamentEntrant
	{
		public string Name { get; internal set; }

		public string FBId { get; internal set; }

		public long Score { get; internal set; }

		public int VIPLevel { get; internal set; }

		public int Rank { get; internal set; }
	}

	public class WeeklyLeaderboardData
	{
		public WeeklyLeaderboard Current { get; internal set; }

		public WeeklyLeaderboard Last { get; internal set; }
	}

	public class WeeklyLeaderboard
	{
		public DateTime StartTime { get; internal set; }

		public DateTime StopTime { get; internal set; }

		public TournamentEntrant[] Leaders { get; internal set; }

		public TournamentEntrant[] LocalPlayers { get; internal set; }

		public int PlayerRank { get; internal set; }

		public long PlayerScore { get; internal set; }

		public long JackpotPrize { get; internal set; }

		public long[] PositionPayouts { get; internal set; }

		public RangePayout[] RangePayouts { get; internal set; }

		public CreditClaim[] Claims { get; internal set; }
	}

	public class RangePayout
	{
		public int FromRank { get; set; }

		public int ToRank { get; set; }

		public long PayoutAmount { get; set; }
	}

	public class CreditClaim
	{
		public string Id { get; internal set; }

		public long Amount { get; internal set; }
	}
}
