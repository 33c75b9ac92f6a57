using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Config;
using Newtonsoft.Json;
using Serialization;

namespace Engine
{
	/// <summary>
	/// The player: every bit of state the game keeps between sessions. Saved whole (public properties) through
	/// UnitySerializer by the IPersistence back-ends. Credits and Exp live in Resources ("Credits", "Exp").
	/// </summary>
	public class User
	{
		private const string CreditsKey = "Credits";
		private const string ExpKey = "Exp";
		private const string WinPointsKey = "WinPoints";

		public event Action<double, double> OnCreditsChanged;

		public User()
		{
			Resources = new Dictionary<string, Resource>();
			Flags = new HashSet<string>();
			Dates = new Dictionary<string, DateTime>();
			Strings = new Dictionary<string, string>();
			SaleTimestamps = new Dictionary<string, DateTime>();
			PendingGiftSends = new Dictionary<string, DateTime>();
			PendingIncentives = new List<Incentive>();
			FBFriends = new Dictionary<string, FBFriend>();
			FeaturedMachines = new List<string>();
			Missions = new Dictionary<string, MissionData>();
			Stages = new Dictionary<int, StageData>();
			Challenges = new Dictionary<string, ChallengeData>();
			PiggyBanksPurchased = new Dictionary<string, int>();
			PotentiallyUnconsumedSkus = new Dictionary<string, LeftOverPurchase>();
			Stats = new Stats();
			BuffManager = new BuffManager();
			TournamentCollection = new TournamentCollection();
			BetMultiplier = 1;
			CurrentLobby = 1;
			LastCollection = DateTime.MinValue;
		}

		public string UserID { get; set; }
		public string LegacyUserId { get; set; }
		public string CurrentVersion { get; set; }
		public bool IsFBUser { get; set; }
		public int ResultMode { get; set; }

		public Level Level { get; set; }
		public int HighestGrantedLevel { get; set; }
		public double BetAmount { get; set; }
		public double BetMultiplier { get; set; }

		public bool MuteAll { get; set; }
		public bool MuteMusic { get; set; }
		public bool MuteSound { get; set; }
		public bool QuickAutoSpin { get; set; }
		public bool AutoDownloadDisabled { get; set; }
		public bool TournamentsDisabled { get; set; }

		/// <summary>Lobby shown by LobbyLoader: 1.., -1 = VIP lobby.</summary>
		public int CurrentLobby { get; set; }
		public double LastLobbyPosition { get; set; }
		public bool LobbyPositionSaved { get; set; }
		public List<string> FeaturedMachines { get; set; }

		/// <summary>Local time of the last hourly/daily bonus.</summary>
		public DateTime LastCollection { get; set; }

		public Dictionary<string, Resource> Resources { get; set; }
		public HashSet<string> Flags { get; set; }
		public Dictionary<string, DateTime> Dates { get; set; }
		public Dictionary<string, string> Strings { get; set; }
		public Dictionary<string, DateTime> SaleTimestamps { get; set; }
		public Dictionary<string, DateTime> PendingGiftSends { get; set; }
		public List<Incentive> PendingIncentives { get; set; }
		public Dictionary<string, FBFriend> FBFriends { get; set; }

		public Dictionary<string, MissionData> Missions { get; set; }
		public Dictionary<int, StageData> Stages { get; set; }
		public Dictionary<string, ChallengeData> Challenges { get; set; }

		public double MoneyInThePiggyBank { get; set; }
		public Dictionary<string, int> PiggyBanksPurchased { get; set; }
		/// <summary>Store product id -> purchase started but not yet consumed.</summary>
		public Dictionary<string, LeftOverPurchase> PotentiallyUnconsumedSkus { get; set; }

		public BundleConfig LastBundleConfig { get; set; }
		public Stats Stats { get; set; }
		public BuffManager BuffManager { get; set; }
		public TournamentCollection TournamentCollection { get; set; }

		[JsonIgnore]
		public double Credits
		{
			get { return GetResource(CreditsKey).Count; }
			set
			{
				Resource credits = GetResource(CreditsKey);
				double old = credits.Count;
				credits.Count = value;
				if (OnCreditsChanged != null)
				{
					OnCreditsChanged(old, value);
				}
			}
		}

		[JsonIgnore]
		public double Exp
		{
			get { return GetResource(ExpKey).Count; }
			set { GetResource(ExpKey).Count = value; }
		}

		#region Resources, flags, dates, strings

		public Resource GetResource(string name)
		{
			Resource resource;
			if (!Resources.TryGetValue(name, out resource))
			{
				resource = new Resource { Name = name, Count = 0 };
				Resources[name] = resource;
			}
			return resource;
		}

		public void SetResource(string name, double count)
		{
			if (name == CreditsKey)
			{
				Credits = count;
			}
			else
			{
				GetResource(name).Count = count;
			}
		}

		/// <summary>Adds resource.Count to the user's resource of that name.</summary>
		public void UpdateResource(Resource resource)
		{
			if (resource.Name == CreditsKey)
			{
				Credits += resource.Count;
			}
			else
			{
				GetResource(resource.Name).Count += resource.Count;
			}
		}

		public void UpdateResources(List<Resource> resources)
		{
			foreach (Resource resource in resources)
			{
				UpdateResource(resource);
			}
		}

		public bool HasFlag(string flag)
		{
			return Flags.Contains(flag);
		}

		public void SetFlag(string flag)
		{
			Flags.Add(flag);
		}

		public void UnsetFlag(string flag)
		{
			Flags.Remove(flag);
		}

		public DateTime? GetDate(string key)
		{
			DateTime date;
			return Dates.TryGetValue(key, out date) ? date : (DateTime?)null;
		}

		public void SetDate(string key, DateTime date)
		{
			Dates[key] = date;
		}

		public bool HasString(string key)
		{
			return Strings.ContainsKey(key);
		}

		public string GetString(string key)
		{
			string value;
			return Strings.TryGetValue(key, out value) ? value : null;
		}

		public void SetString(string key, string value)
		{
			Strings[key] = value;
		}

		public void SetViewedHelpForMachine(string machineName)
		{
			SetFlag("ViewedHelp_" + machineName);
		}

		#endregion

		#region Setup and saving

		/// <summary>Makes a loaded (or blank) user usable: id, level from exp, granted level, a bet.</summary>
		public void EnsureSetup(string deviceId)
		{
			if (string.IsNullOrEmpty(UserID))
			{
				UserID = string.IsNullOrEmpty(deviceId) ? Guid.NewGuid().ToString("N") : deviceId;
			}
			if (Stats == null)
			{
				Stats = new Stats();
			}
			if (BuffManager == null)
			{
				BuffManager = new BuffManager();
			}
			if (TournamentCollection == null)
			{
				TournamentCollection = new TournamentCollection();
			}
			if (BetMultiplier <= 0)
			{
				BetMultiplier = 1;
			}
			UpdateLevel();
			if (HighestGrantedLevel < 1)
			{
				HighestGrantedLevel = Level.LevelNum;
			}
			if (BetAmount <= 0)
			{
				BetAmount = GameConfig.Instance.GetBetsForLevel(Level.LevelNum)[0].BetAmount;
			}
		}

		/// <summary>First-start state: level 1 rewards counted as granted, lowest bet; the bonus ready at once or after a cooldown.</summary>
		public void SetupNewUser(bool bonusReady)
		{
			UpdateLevel();
			HighestGrantedLevel = Level.LevelNum;
			BetAmount = GameConfig.Instance.GetBetsForLevel(Level.LevelNum)[0].BetAmount;
			LastCollection = bonusReady ? DateTime.MinValue : DateTime.Now;
		}

		public void PrepForSave()
		{
			UpdateLevel();
		}

		/// <summary>An independent copy for the save thread, made the way the save itself is written.</summary>
		public User ToSavableDeepCopy()
		{
			return UnitySerializer.JSONDeserialize<User>(UnitySerializer.JSONSerialize(this));
		}

		/// <summary>A copy for a cloud save: the bundle config is read again from the data at every start.</summary>
		public User ToSerializableCopy()
		{
			User copy = ToSavableDeepCopy();
			copy.LastBundleConfig = null;
			return copy;
		}

		#endregion

		#region Level, exp, bonus, win points

		public void UpdateLevel()
		{
			Level = GameConfig.Instance.CalculateLevelForExp(Exp).Level;
		}

		/// <summary>
		/// Brings Level up to Exp. For each level above HighestGrantedLevel the player gets its CreditGrant and VIP
		/// points, unless skipRewards (the exp came from another device that granted them). True on a new level.
		/// </summary>
		public bool CheckLevelUp(bool skipRewards = false)
		{
			UpdateLevel();
			if (Level.LevelNum <= HighestGrantedLevel)
			{
				return false;
			}

			if (!skipRewards)
			{
				GameConfig config = GameConfig.Instance;
				foreach (Level level in config.Levels.Where(l => l.LevelNum > HighestGrantedLevel && l.LevelNum <= Level.LevelNum))
				{
					Credits += level.CreditGrant;
					VIPPointsConfig vipPoints = config.VIPPoints.FirstOrDefault(p => p.Level == level.LevelNum);
					if (vipPoints != null)
					{
						this.AddVIPPoints(vipPoints.Points, "levelUp");
					}
				}
			}
			HighestGrantedLevel = Level.LevelNum;
			return true;
		}

		public double GetExpRewardForSpin(double bet, double multiplier)
		{
			return bet * Level.ExpSpinMultiplier * multiplier;
		}

		/// <summary>Cooldown of the hourly bonus, scaled by an active HourlyBonus modifier.</summary>
		[JsonIgnore]
		public double DailyBonusMinuteDuration
		{
			get { return GameConfig.Instance.ManagedGameConfig.DailyBonusMinutes * ResourceOrOne("DailyBonusTimeMultiplier"); }
		}

		/// <summary>The part of the bonus that an active HourlyBonus modifier adds.</summary>
		[JsonIgnore]
		public double DailyBonusCreditBuff
		{
			get { return Math.Round(Level.DailyBonus * (ResourceOrOne("DailyBonusCreditMultiplier") - 1.0)); }
		}

		/// <summary>Pays the level's daily bonus (plus buff) once the cooldown is over; null while it runs.</summary>
		public Resource CollectBonus()
		{
			if (DateTime.Now - LastCollection <= TimeSpan.FromMinutes(DailyBonusMinuteDuration))
			{
				return null;
			}
			Resource bonus = new Resource { Name = CreditsKey, Count = Level.DailyBonus + DailyBonusCreditBuff };
			UpdateResource(bonus);
			LastCollection = DateTime.Now;
			return bonus;
		}

		public void GrantWinPoints(double points)
		{
			GetResource(WinPointsKey).Count += points;
		}

		/// <summary>Credits won use up win points.</summary>
		public void DrainWinPoints(List<Resource> winnings)
		{
			double won = winnings.Where(r => r.Name == CreditsKey).Sum(r => r.Count);
			Resource points = GetResource(WinPointsKey);
			points.Count = Math.Max(0, points.Count - won);
		}

		private double ResourceOrOne(string name)
		{
			Resource resource;
			return Resources.TryGetValue(name, out resource) ? resource.Count : 1.0;
		}

		#endregion

		#region Progressive jackpots

		/// <summary>A jackpot tier grows from its start value since it was last won; 0 for machines without it.</summary>
		public double GetJackpot(string machineName, string jackpotName, double defaultValue = 0)
		{
			ProgressiveJackpotConfig.JackpotTier tier = FindJackpotTier(machineName, jackpotName);
			if (tier == null)
			{
				return defaultValue;
			}
			DateTime? since = GetDate(JackpotKey(machineName, jackpotName));
			double seconds = since == null ? 0 : Math.Max(0, (DateTime.UtcNow - since.Value).TotalSeconds);
			double value = Math.Floor(tier.StartValue + tier.PerSecond * seconds);
			return tier.Cap > 0 ? Math.Min(value, tier.Cap) : value;
		}

		public void ResetJackpot(string machineName, string jackpotName)
		{
			SetDate(JackpotKey(machineName, jackpotName), DateTime.UtcNow);
		}

		public void IncrementJackpotSessions(string machineName)
		{
			GetResource(machineName + "_JackpotSessions").Count++;
		}

		/// <summary>
		/// Starts the counters of every progressive machine (entries with value 0) and restarts those that reached
		/// their cap: someone else won them (entries with the value won).
		/// </summary>
		public List<ResetEntry> InitJackpotCounters()
		{
			List<ResetEntry> entries = new List<ResetEntry>();
			foreach (ProgressiveJackpotConfig config in GameConfig.Instance.ProgressiveJackpotConfigs)
			{
				foreach (ProgressiveJackpotConfig.JackpotTier tier in config.Jackpots)
				{
					string key = JackpotKey(config.MachineName, tier.Name);
					if (GetDate(key) == null)
					{
						SetDate(key, DateTime.UtcNow);
						entries.Add(new ResetEntry { MachineName = config.MachineName, JackpotName = tier.Name, JackpotValue = 0 });
						continue;
					}
					double value = GetJackpot(config.MachineName, tier.Name);
					if (tier.Cap > 0 && value >= tier.Cap)
					{
						ResetJackpot(config.MachineName, tier.Name);
						entries.Add(new ResetEntry { MachineName = config.MachineName, JackpotName = tier.Name, JackpotValue = value });
					}
				}
			}
			return entries;
		}

		private static ProgressiveJackpotConfig.JackpotTier FindJackpotTier(string machineName, string jackpotName)
		{
			ProgressiveJackpotConfig config = GameConfig.Instance.GetProgressiveConfigForMachine(machineName);
			return config == null ? null : config.Jackpots.FirstOrDefault(j => j.Name == jackpotName);
		}

		private static string JackpotKey(string machineName, string jackpotName)
		{
			return "Jackpot_" + machineName + "_" + jackpotName;
		}

		public class ResetEntry
		{
			public string MachineName { get; set; }
			public string JackpotName { get; set; }
			public double JackpotValue { get; set; }
		}

		#endregion

		#region Piggy bank

		public void CollectMoneyInThePiggyBank(string piggyBankName)
		{
			UpdateResource(new Resource { Name = CreditsKey, Count = MoneyInThePiggyBank });
			MoneyInThePiggyBank = 0;
			int purchased;
			PiggyBanksPurchased.TryGetValue(piggyBankName, out purchased);
			PiggyBanksPurchased[piggyBankName] = purchased + 1;
		}

		#endregion

		#region Ghost tournaments

		public Tournament GetTournamentForMachine(string name)
		{
			Tournament tournament;
			return TournamentCollection.Tournaments.TryGetValue(name, out tournament) ? tournament : null;
		}

		public void SetTournamentForMachine(string name, Tournament tournament)
		{
			TournamentCollection.Tournaments[name] = tournament;
		}

		public void ClearTournamentForMachine(string name)
		{
			TournamentCollection.Tournaments.Remove(name);
		}

		public bool HasTournamentForMachine(string name)
		{
			return TournamentCollection.Tournaments.ContainsKey(name);
		}

		public bool HasTournamentStarted(string name)
		{
			Tournament tournament = GetTournamentForMachine(name);
			return tournament != null && DateTime.UtcNow >= tournament.StartTime;
		}

		public bool HasTournamantStarted(string name)
		{
			return HasTournamentStarted(name);
		}

		public bool HasTournamantExpired(string name)
		{
			Tournament tournament = GetTournamentForMachine(name);
			return tournament != null && DateTime.UtcNow >= tournament.StartTime + tournament.Duration;
		}

		/// <summary>A spin played while the tournament runs: its win adds to the score and to the recorded run.</summary>
		public void RecordSpin(string name, double bet, double win, bool bigWin)
		{
			Tournament tournament = GetTournamentForMachine(name);
			if (tournament == null)
			{
				return;
			}
			tournament.UserSpinCount++;
			tournament.UserTotalBet += bet;
			if (win > 0)
			{
				tournament.HasWonOneSpin = true;
				tournament.UserRecording.Add(new TournamentDataPoint
				{
					Time = DateTime.UtcNow - tournament.StartTime,
					StartScore = tournament.UserCurrentScore,
					EndScore = tournament.UserCurrentScore + win
				});
				tournament.UserCurrentScore += win;
			}
		}

		/// <summary>Replays the opponents' runs up to now (at most the end) and ranks them, best first.</summary>
		public void StepTournament(string name)
		{
			Tournament tournament = GetTournamentForMachine(name);
			if (tournament == null)
			{
				return;
			}
			TimeSpan elapsed = DateTime.UtcNow - tournament.StartTime;
			if (elapsed > tournament.Duration)
			{
				elapsed = tournament.Duration;
			}
			foreach (TournamentEntrant opponent in tournament.Opponents)
			{
				opponent.CurrentScore = opponent.ScoreAt(elapsed);
			}
			tournament.Opponents = tournament.Opponents.OrderByDescending(o => o.CurrentScore).ToList();
		}

		/// <summary>0-based place: the number of opponents with a higher score; -1 without a tournament.</summary>
		public int GetPlaceInTournament(string name)
		{
			Tournament tournament = GetTournamentForMachine(name);
			if (tournament == null)
			{
				return -1;
			}
			return tournament.Opponents.Count(o => o.CurrentScore > tournament.UserCurrentScore);
		}

		public double CalculateTournamentRewardForPlace(string name, int place)
		{
			Tournament tournament = GetTournamentForMachine(name);
			TournamentConfig config = GameConfig.Instance.GetTournamentConfigForMachine(name);
			if (tournament == null || config == null)
			{
				return 0;
			}
			return Math.Ceiling(tournament.CurrentRewardPool * config.PercentRewardForPlace(place));
		}

		/// <summary>Pays the prize of the user's place, records the standing and the medal; returns the prize.</summary>
		public double GrantTournamentReward(string name)
		{
			int place = GetPlaceInTournament(name);
			double reward = CalculateTournamentRewardForPlace(name, place);
			if (reward > 0)
			{
				UpdateResource(new Resource { Name = CreditsKey, Count = reward });
				Stats.TrackInflow("tournament", reward, GetResource("isFeatured").Count == 1);
			}

			TournamentCollection.History.Insert(0, new TournamentStanding { Place = place, Prize = reward, Game = name, Date = DateTime.Now });
			int medal = place < 3 ? place : place < 20 ? 3 : place < 50 ? 4 : -1;
			if (medal >= 0)
			{
				while (TournamentCollection.Stats.Count <= medal)
				{
					TournamentCollection.Stats.Add(0);
				}
				TournamentCollection.Stats[medal]++;
			}
			return reward;
		}

		public void CompleteTurn(string name)
		{
			TournamentCollection.TournamentsPlayed++;
		}

		/// <summary>Settles the final standings of the tournaments that have ended and returns their names.</summary>
		public List<string> UpdateTournaments()
		{
			List<string> ended = TournamentCollection.Tournaments.Keys.Where(HasTournamantExpired).ToList();
			foreach (string name in ended)
			{
				StepTournament(name);
			}
			return ended;
		}

		#endregion

		public static class ExperimentGroup
		{
			public const int Control = 0;
		}
	}
}
