// Stand-in for the RTTournaments live tournament client. There is no socket: Connect joins the
// in-process TournamentServer whatever address it is given; answers and pushes arrive on a later
// frame through the same events the real client raises.
using System;
using System.Linq;
using StandIns;
using UnityEngine;

namespace RTTournaments
{
	public class TournamentClient
	{
		internal string m_PlayerId;

		public event Action<bool> OnConnected;
		public event Action OnDisconnected;
		public event Action OnNewTournaments;
		public event Action<Tournament> OnTournamentStarted;
		public event Action<Tournament> OnTournamentUpdated;
		public event Action<Tournament, int, long> OnTournamentEnded;
		public event Action<WeeklyLeaderboardData> OnWeeklyLeaderboardPosition;

		public bool IsConnected { get; private set; }

		public void Connect(string address, int port)
		{
			Debug.Log("RTTournaments: connecting to the in-process tournament service (asked for " + address + ":" + port + ")");
			IsConnected = true;
			TournamentServer.Connect(this);
			NextFrame.Post(() => Raise(OnConnected, true));
		}

		public void Disconnect()
		{
			IsConnected = false;
			TournamentServer.Disconnect(this);
			NextFrame.Post(() =>
			{
				if (OnDisconnected != null)
				{
					OnDisconnected();
				}
			});
		}

		public void JoinAs(string userId, string name, bool payer, string fbId, int vipLevel, string gameVersion)
		{
			m_PlayerId = userId;
			TournamentServer.Join(userId, name, fbId, vipLevel);
			NextFrame.Post(NewTournaments);
		}

		public void UpdateRank(int betAmount, long creditsWon, long credits)
		{
			TournamentServer.Round round = TournamentServer.Report(m_PlayerId, betAmount, creditsWon);
			if (round != null)
			{
				NextFrame.Post(() => Raise(OnTournamentUpdated, View(round)));
			}
		}

		public void RequestPosition(string tournamentId, bool includeLeaders, bool includeLocalPlayers)
		{
			TournamentServer.Round round = TournamentServer.FindRound(tournamentId);
			if (round == null)
			{
				return;
			}
			NextFrame.Post(() =>
			{
				if (round.Ended)
				{
					Ended(round);
				}
				else
				{
					Raise(OnTournamentUpdated, View(round));
				}
			});
		}

		public Tournament[] GetAllTournaments()
		{
			return TournamentServer.Rounds.Select(View).ToArray();
		}

		public Tournament GetTournamentForBet(int betAmount)
		{
			TournamentServer.Round round = TournamentServer.Rounds.FirstOrDefault(r => !r.Ended && r.Info.MinBet <= betAmount && betAmount <= r.Info.MaxBet);
			return round != null ? View(round) : null;
		}

		public void RequestWeeklyLeaderboard()
		{
			WeeklyLeaderboardData data = TournamentServer.Weekly(m_PlayerId);
			NextFrame.Post(() =>
			{
				if (OnWeeklyLeaderboardPosition != null)
				{
					OnWeeklyLeaderboardPosition(data);
				}
			});
		}

		public void Claim(string claimId)
		{
			TournamentServer.Claim(m_PlayerId, claimId);
		}

		internal void NewTournaments()
		{
			if (IsConnected && OnNewTournaments != null)
			{
				OnNewTournaments();
			}
		}

		internal void Started(TournamentServer.Round round)
		{
			Raise(OnTournamentStarted, View(round));
		}

		internal void Ended(TournamentServer.Round round)
		{
			int position = round.Ranked().FindIndex(e => e.Id == m_PlayerId);
			if (position < 0 || OnTournamentEnded == null)
			{
				return;
			}
			OnTournamentEnded(View(round), position, TournamentServer.PayPrize(round, m_PlayerId));
		}

		Tournament View(TournamentServer.Round round)
		{
			return round.View(this);
		}

		void Raise<T>(Action<T> handler, T value)
		{
			if (IsConnected && handler != null)
			{
				handler(value);
			}
		}
	}
}
