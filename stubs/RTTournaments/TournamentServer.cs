// Stand-in for the live tournament service, in process (no socket). Tournaments are the ones a test or
// the host scheduled with AddTournament; each runs in rounds (wait until start, play for its duration,
// a grace period, then the next round). Scores are the credits won that players report with bets in a
// round's range (other players are a tournament's entrants, reported at each round's start, or entered
// with ReportScore); ranks come from the scores, and at the
// end of a round its prize total is paid out by the round's shares of rank. Weekly leaderboards sum
// each player's reported wins per week (Monday 00:00 UTC); the previous week's rank earns claims from
// the weekly prize settings (WeeklyJackpotPrize for first place, WeeklyPositionPayouts by rank,
// WeeklyRangePayouts for rank ranges), none unless set. The service clock starts at Now (default the wall
// clock) and advances with Time.deltaTime.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;
using UnityEngine;

namespace RTTournaments
{
	public static class TournamentServer
	{
		internal const int LeaderCount = 10;
		internal const int NeighbourCount = 2;

		internal sealed class Definition
		{
			public string Id;
			public int MinBet;
			public int MaxBet;
			public int DurationSeconds;
			public int GracePeriodSeconds;
			public long PrizeTotal;
			public float[] PrizeShares;
			public IDictionary<string, long> Entrants;
			public int Round;
		}

		internal sealed class Entry
		{
			public string Id;
			public string Name;
			public string FBId;
			public int VIPLevel;
			public long Score;
			public bool Paid;
		}

		internal sealed class Round
		{
			public Definition Definition;
			public TournamentInfo Info;
			public DateTime StartTime;
			public bool Started;
			public bool Ended;
			public readonly List<Entry> Entrants = new List<Entry>();
			readonly Dictionary<TournamentClient, Tournament> m_Views = new Dictionary<TournamentClient, Tournament>();

			public DateTime EndTime
			{
				get { return StartTime.AddSeconds(Info.DurationSeconds); }
			}

			public List<Entry> Ranked()
			{
				return Entrants.OrderByDescending(e => e.Score).ToList();
			}

			public Tournament View(TournamentClient client)
			{
				Tournament view;
				if (!m_Views.TryGetValue(client, out view))
				{
					view = new Tournament(this, client);
					m_Views[client] = view;
				}
				return view;
			}
		}

		static readonly List<Round> s_Rounds = new List<Round>();
		static readonly List<TournamentClient> s_Clients = new List<TournamentClient>();
		static readonly Dictionary<string, Entry> s_Players = new Dictionary<string, Entry>();
		static readonly Dictionary<DateTime, Dictionary<string, Entry>> s_Weeks = new Dictionary<DateTime, Dictionary<string, Entry>>();
		static readonly HashSet<string> s_Claimed = new HashSet<string>();
		static double s_Elapsed;
		static DateTime s_Epoch;
		static bool s_Running;

		public static long WeeklyJackpotPrize { get; set; }

		public static long[] WeeklyPositionPayouts { get; set; } = new long[0];

		public static RangePayout[] WeeklyRangePayouts { get; set; } = new RangePayout[0];

		public static DateTime Now
		{
			get { return s_Epoch.AddSeconds(s_Elapsed); }
			set
			{
				EnsureRunning();
				s_Epoch = value.AddSeconds(-s_Elapsed);
			}
		}

		internal static IEnumerable<Round> Rounds
		{
			get { return s_Rounds; }
		}

		public static void AddTournament(string id, int minBet, int maxBet, int durationSeconds, int gracePeriodSeconds, int secondsUntilStart, long prizeTotal, float[] prizeShares, IDictionary<string, long> entrants = null)
		{
			EnsureRunning();
			Definition definition = new Definition
			{
				Id = id, MinBet = minBet, MaxBet = maxBet, DurationSeconds = durationSeconds,
				GracePeriodSeconds = gracePeriodSeconds, PrizeTotal = prizeTotal, PrizeShares = prizeShares,
				Entrants = entrants ?? new Dictionary<string, long>(),
			};
			NewRound(definition, Now.AddSeconds(secondsUntilStart));
		}

		// Test hook: the service's clock moves on (rounds and weeks follow it on the next frame).
		public static void AdvanceClock(double seconds)
		{
			EnsureRunning();
			s_Elapsed += seconds;
		}

		// Test hook: the service as new, without tournaments, players, weeks, claims or weekly prizes.
		public static void Reset()
		{
			s_Rounds.Clear();
			s_Clients.Clear();
			s_Players.Clear();
			s_Weeks.Clear();
			s_Claimed.Clear();
			s_Elapsed = 0;
			s_Epoch = DateTime.UtcNow;
			WeeklyJackpotPrize = 0;
			WeeklyPositionPayouts = new long[0];
			WeeklyRangePayouts = new RangePayout[0];
		}

		public static void ReportScore(string playerId, string name, string fbId, int vipLevel, int betAmount, long creditsWon)
		{
			EnsureRunning();
			Join(playerId, name, fbId, vipLevel);
			Report(playerId, betAmount, creditsWon);
		}

		internal static void Connect(TournamentClient client)
		{
			EnsureRunning();
			if (!s_Clients.Contains(client))
			{
				s_Clients.Add(client);
			}
		}

		internal static void Disconnect(TournamentClient client)
		{
			s_Clients.Remove(client);
		}

		internal static void Join(string playerId, string name, string fbId, int vipLevel)
		{
			Entry player;
			if (!s_Players.TryGetValue(playerId, out player))
			{
				player = new Entry { Id = playerId };
				s_Players[playerId] = player;
			}
			player.Name = name;
			player.FBId = fbId;
			player.VIPLevel = vipLevel;
		}

		internal static Round Report(string playerId, int betAmount, long creditsWon)
		{
			Entry player;
			if (playerId == null || !s_Players.TryGetValue(playerId, out player))
			{
				return null;
			}
			Dictionary<string, Entry> week = WeekEntries(WeekStart(Now));
			if (!week.ContainsKey(playerId))
			{
				week[playerId] = new Entry { Id = playerId };
			}
			Copy(player, week[playerId]).Score += creditsWon;
			Round round = s_Rounds.FirstOrDefault(r => r.Started && !r.Ended && r.Info.MinBet <= betAmount && betAmount <= r.Info.MaxBet);
			if (round != null)
			{
				EntryFor(round.Entrants, player).Score += creditsWon;
			}
			return round;
		}

		internal static Round FindRound(string id)
		{
			return s_Rounds.FirstOrDefault(r => r.Info.Id == id);
		}

		internal static long PayPrize(Round round, string playerId)
		{
			List<Entry> ranked = round.Ranked();
			int position = ranked.FindIndex(e => e.Id == playerId);
			if (position < 0 || ranked[position].Paid)
			{
				return 0;
			}
			ranked[position].Paid = true;
			float[] shares = round.Definition.PrizeShares ?? new float[0];
			return position < shares.Length ? (long)(round.Definition.PrizeTotal * shares[position]) : 0;
		}

		internal static WeeklyLeaderboardData Weekly(string playerId)
		{
			DateTime current = WeekStart(Now);
			DateTime last = current.AddDays(-7);
			return new WeeklyLeaderboardData
			{
				Current = Board(current, playerId, false),
				Last = s_Weeks.ContainsKey(last) ? Board(last, playerId, true) : null,
			};
		}

		internal static void Claim(string playerId, string claimId)
		{
			s_Claimed.Add(playerId + "/" + claimId);
		}

		internal static List<TournamentEntrant> Entrants(List<Entry> ranked, int from, int to)
		{
			List<TournamentEntrant> entrants = new List<TournamentEntrant>();
			for (int i = Math.Max(from, 0); i < Math.Min(to, ranked.Count); i++)
			{
				Entry e = ranked[i];
				entrants.Add(new TournamentEntrant { Name = e.Name, FBId = e.FBId, Score = e.Score, VIPLevel = e.VIPLevel, Rank = i });
			}
			return entrants;
		}

		static WeeklyLeaderboard Board(DateTime start, string playerId, bool withClaims)
		{
			List<Entry> ranked = WeekEntries(start).Values.OrderByDescending(e => e.Score).ToList();
			int rank = ranked.FindIndex(e => e.Id == playerId);
			List<CreditClaim> claims = new List<CreditClaim>();
			if (withClaims && rank >= 0)
			{
				string week = start.ToString("yyyyMMdd");
				if (rank == 0 && WeeklyJackpotPrize > 0)
				{
					claims.Add(new CreditClaim { Id = "jackpot-" + week, Amount = WeeklyJackpotPrize });
				}
				long payout = rank < WeeklyPositionPayouts.Length ? WeeklyPositionPayouts[rank] : WeeklyRangePayouts.Where(r => r.FromRank <= rank && rank <= r.ToRank).Select(r => r.PayoutAmount).FirstOrDefault();
				if (payout > 0)
				{
					claims.Add(new CreditClaim { Id = "rank-" + week, Amount = payout });
				}
				claims.RemoveAll(c => s_Claimed.Contains(playerId + "/" + c.Id));
			}
			return new WeeklyLeaderboard
			{
				StartTime = start,
				StopTime = start.AddDays(7),
				Leaders = Entrants(ranked, 0, LeaderCount).ToArray(),
				LocalPlayers = rank < 0 ? new TournamentEntrant[0] : Entrants(ranked, rank - NeighbourCount, rank + NeighbourCount + 1).ToArray(),
				PlayerRank = rank,
				PlayerScore = rank >= 0 ? ranked[rank].Score : 0,
				JackpotPrize = WeeklyJackpotPrize,
				PositionPayouts = WeeklyPositionPayouts,
				RangePayouts = WeeklyRangePayouts,
				Claims = claims.ToArray(),
			};
		}

		static Entry EntryFor(List<Entry> entries, Entry player)
		{
			Entry entry = entries.Find(e => e.Id == player.Id);
			if (entry == null)
			{
				entry = new Entry { Id = player.Id };
				entries.Add(entry);
			}
			return Copy(player, entry);
		}

		static Entry Copy(Entry player, Entry entry)
		{
			entry.Name = player.Name;
			entry.FBId = player.FBId;
			entry.VIPLevel = player.VIPLevel;
			return entry;
		}

		static Dictionary<string, Entry> WeekEntries(DateTime start)
		{
			Dictionary<string, Entry> entries;
			if (!s_Weeks.TryGetValue(start, out entries))
			{
				entries = new Dictionary<string, Entry>();
				s_Weeks[start] = entries;
			}
			return entries;
		}

		static DateTime WeekStart(DateTime time)
		{
			return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
		}

		static void NewRound(Definition definition, DateTime start)
		{
			definition.Round++;
			Round round = new Round
			{
				Definition = definition,
				StartTime = start,
				Info = new TournamentInfo
				{
					Id = definition.Id + "-" + definition.Round, MinBet = definition.MinBet, MaxBet = definition.MaxBet,
					DurationSeconds = definition.DurationSeconds, GracePeriodSeconds = definition.GracePeriodSeconds,
				},
			};
			s_Rounds.Add(round);
			foreach (TournamentClient client in s_Clients.ToArray())
			{
				NextFrame.Post(client.NewTournaments);
			}
		}

		static void EnsureRunning()
		{
			if (!s_Running)
			{
				s_Running = true;
				s_Epoch = DateTime.UtcNow;
				NextFrame.EveryFrame(Tick);
			}
			NextFrame.EnsureRunner();
		}

		static void Tick()
		{
			s_Elapsed += Time.deltaTime;
			foreach (Round round in s_Rounds.ToArray())
			{
				if (!round.Started && Now >= round.StartTime)
				{
					round.Started = true;
					foreach (KeyValuePair<string, long> entrant in round.Definition.Entrants)
					{
						ReportScore(entrant.Key, entrant.Key, null, 0, round.Info.MinBet, entrant.Value);
					}
					foreach (TournamentClient client in s_Clients.ToArray())
					{
						client.Started(round);
					}
				}
				if (round.Started && !round.Ended && Now >= round.EndTime)
				{
					round.Ended = true;
					foreach (TournamentClient client in s_Clients.ToArray())
					{
						client.Ended(round);
					}
				}
				if (round.Ended && Now >= round.EndTime.AddSeconds(round.Info.GracePeriodSeconds))
				{
					s_Rounds.Remove(round);
					NewRound(round.Definition, Now);
				}
			}
		}
	}
}
