/*
 * Loads the game JSON into a singleton and serves the current value of each entry. LoadConfig
 * parses the stream once and reads each entry through ReadVariants. That method wraps a plain
 * value as a single variant and stores the setter of each experiment-bound entry in
 * experimentVariants. SetExperimentValues later calls those setters to choose variants. The level,
 * bet, achievement and jackpot helpers read Current, so they follow whatever was last selected.
 * LoadConfig must run before any accessor, because the Variants properties stay null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Config;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// The "Game" data: levels, bets, VIP points, achievements, the lobby wheel, progressive jackpots, tournaments and
	/// the managed config values. Entries that experiments can change are Variants (variant 0 = default).
	/// </summary>
	public class GameConfig
	{
		/// <summary>
		/// Created on the first read of Instance and kept afterwards.
		/// </summary>
		private static GameConfig instance;

		/// <summary>
		/// Pairs each experiment name with the SetVariant of an entry tied to that experiment.
		/// </summary>
		private readonly List<KeyValuePair<string, Action<int>>> experimentVariants = new List<KeyValuePair<string, Action<int>>>();

		public static GameConfig Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameConfig();
				}
				return instance;
			}
		}

		/// <summary>
		/// Set only after every entry has been read, so it stays false if a first load throws
		/// partway through.
		/// </summary>
		public bool Loaded { get; private set; }

		public Variants<ManagedGameConfig> ManagedGameConfigVariants { get; private set; }
		public Variants<List<Level>> LevelVariants { get; private set; }
		public Variants<List<Bet>> BetVariants { get; private set; }
		public Variants<List<MachineBet>> MachineBetVariants { get; private set; }
		public Variants<List<Level>> MachineLevelVariants { get; private set; }
		public Variants<List<VIPPointsConfig>> VIPPointVariants { get; private set; }
		public Variants<List<Config.Achievement>> AchievementVariants { get; private set; }
		public Variants<List<AchievementGroupReward>> AchievementGroupRewardVariants { get; private set; }
		public Variants<Dictionary<WheelRewardType, double>> WheelRewardPayoutVariants { get; private set; }
		public Variants<List<WheelReward>> WheelFTUEVariants { get; private set; }
		public Variants<List<ProgressiveJackpotConfig>> ProgressiveJackpotConfigVariants { get; private set; }

		/// <summary>
		/// These two lists are read without variants, so experiments cannot change them.
		/// </summary>
		public List<WheelReward> WheelRewards { get; private set; }
		public List<TournamentConfig> TournamentConfigs { get; private set; }

		/// <summary>
		/// Each shorthand returns the selected variant; before LoadConfig these throw, because the
		/// Variants properties are still null.
		/// </summary>
		public ManagedGameConfig ManagedGameConfig { get { return ManagedGameConfigVariants.Current; } }
		public List<Level> Levels { get { return LevelVariants.Current; } }
		public List<MachineBet> MachineBets { get { return MachineBetVariants.Current; } }
		public List<VIPPointsConfig> VIPPoints { get { return VIPPointVariants.Current; } }
		public List<Config.Achievement> Achievements { get { return AchievementVariants.Current; } }
		public Dictionary<WheelRewardType, double> WheelRewardPayouts { get { return WheelRewardPayoutVariants.Current; } }
		public List<ProgressiveJackpotConfig> ProgressiveJackpotConfigs { get { return ProgressiveJackpotConfigVariants.Current; } }

		public void LoadConfig(Stream stream)
		{
			JObject root = Read(stream);
			// Cleared first so that only setters of this load's Variants objects are kept; without
			// this, a reload would also switch the stale objects.
			experimentVariants.Clear();

			ManagedGameConfigVariants = ReadVariants<ManagedGameConfig>(root, "ManagedGameConfig");
			LevelVariants = ReadVariants<List<Level>>(root, "Levels");
			BetVariants = ReadVariants<List<Bet>>(root, "Bets");
			MachineBetVariants = ReadVariants<List<MachineBet>>(root, "MachineBets");
			MachineLevelVariants = ReadVariants<List<Level>>(root, "MachineLevels");
			VIPPointVariants = ReadVariants<List<VIPPointsConfig>>(root, "VIPPoints");
			AchievementVariants = ReadVariants<List<Config.Achievement>>(root, "Achievements");
			AchievementGroupRewardVariants = ReadVariants<List<AchievementGroupReward>>(root, "AchievementGroupRewards");
			WheelRewardPayoutVariants = ReadVariants<Dictionary<WheelRewardType, double>>(root, "WheelRewardPayouts");
			WheelFTUEVariants = ReadVariants<List<WheelReward>>(root, "WheelFTUE");
			ProgressiveJackpotConfigVariants = ReadVariants<List<ProgressiveJackpotConfig>>(root, "ProgressiveJackpotConfigs");
			// A missing key gives an empty list here rather than null.
			WheelRewards = ReadValue<List<WheelReward>>(root["WheelRewards"]);
			TournamentConfigs = ReadValue<List<TournamentConfig>>(root["TournamentConfigs"]);

			Loaded = true;
			Logger.Log("GameConfig version " + (int)root["Version"] + " loaded: " + Levels.Count + " levels");
		}

		public static int FindVersionNumber(Stream stream)
		{
			// Parses the whole stream just to read Version; Read disposes the stream afterwards.
			return (int)Read(stream)["Version"];
		}

		/// <summary>Selects, for every entry the data ties to an experiment ("Experiment" key), the variant given here.</summary>
		public void SetExperimentValues(Dictionary<string, int> values)
		{
			// An entry whose experiment has no value keeps its current variant, and names in
			// values that no entry uses are ignored. Several entries can share one experiment
			// name, and each of them gets the same index.
			foreach (KeyValuePair<string, Action<int>> entry in experimentVariants)
			{
				int variant;
				if (values.TryGetValue(entry.Key, out variant))
				{
					entry.Value(variant);
				}
			}
		}

		public LevelWithPercentage CalculateLevelForExp(double exp)
		{
			List<Level> levels = Levels;
			// Needs at least one level, and Levels in rising RequiredExp order, because the loop
			// stops at the first threshold not yet reached.
			int index = 0;
			// Example: RequiredExp 0, 100, 250 with exp 175 steps to index 1 and stops at 250,
			// giving Percent (175-100)/150 = 0.5.
			while (index + 1 < levels.Count && levels[index + 1].RequiredExp <= exp)
			{
				index++;
			}

			// At the top level there is no next threshold, so progress stays at 1.
			float percent = 1f;
			if (index + 1 < levels.Count)
			{
				double span = levels[index + 1].RequiredExp - levels[index].RequiredExp;
				// Math.Max gives 0 when exp is below the first threshold, where index stays 0.
				percent = (float)Math.Max(0.0, (exp - levels[index].RequiredExp) / span);
			}
			return new LevelWithPercentage { Level = levels[index], Percent = percent };
		}

		public Level HighestLevel()
		{
			// The last entry is taken as the highest, so Levels must be in rising order; an empty
			// list throws.
			return Levels[Levels.Count - 1];
		}

		public List<Bet> GetBetsForLevel(int level)
		{
			// Keeps config order; a level below every MinLevel gives an empty list.
			return BetVariants.Current.Where(b => b.MinLevel <= level).ToList();
		}

		/// <summary>The level that unlocks the next higher bet, or 0 when every bet is unlocked.</summary>
		public int GetLevelForNextBetIncrease(int level)
		{
			List<Bet> locked = BetVariants.Current.Where(b => b.MinLevel > level).ToList();
			// Example: bets with MinLevel 1, 5 and 10 give 10 at level 5 and 0 at level 10.
			return locked.Count == 0 ? 0 : locked.Min(b => b.MinLevel);
		}

		public bool DefaultMinBet()
		{
			return ManagedGameConfig.DefaultMinBet;
		}

		public ProgressiveJackpotConfig GetProgressiveConfigForMachine(string machineName)
		{
			// Returns the first config whose MachineName matches, or null, which
			// HasProgressiveConfigForMachine tests.
			return ProgressiveJackpotConfigs.FirstOrDefault(c => c.MachineName == machineName);
		}

		public bool HasProgressiveConfigForMachine(string machineName)
		{
			return GetProgressiveConfigForMachine(machineName) != null;
		}

		public TournamentConfig GetTournamentConfigForMachine(string tournamentName)
		{
			// Matches on Name, so the argument is a tournament name, not a machine name.
			return TournamentConfigs.FirstOrDefault(c => c.Name == tournamentName);
		}

		public bool HasTournamentConfigForMachine(string tournamentName)
		{
			return GetTournamentConfigForMachine(tournamentName) != null;
		}

		/// <summary>The achievements of a group the user has not completed yet.</summary>
		public List<Config.Achievement> GetActiveAchievements(User user, int group)
		{
			// An achievement counts as completed as soon as its AchievementComplete_ key is
			// present in the user's resources, whatever its count.
			return Achievements.Where(a => a.Group == group && !user.Resources.ContainsKey(a.GetCompletionKey())).ToList();
		}

		private static JObject Read(Stream stream)
		{
			// Disposing the StreamReader also disposes the stream, so callers cannot read it
			// again.
			using (StreamReader reader = new StreamReader(stream))
			{
				return JObject.Parse(reader.ReadToEnd());
			}
		}

		private static T ReadValue<T>(JToken token) where T : new()
		{
			// A missing key yields a new T, such as an empty list, instead of null.
			return token == null ? new T() : token.ToObject<T>();
		}

		/// <summary>An entry is either a plain value or {"Experiment": name?, "Variants": [value, ...]}.</summary>
		private Variants<T> ReadVariants<T>(JObject root, string key) where T : new()
		{
			JToken token = root[key];
			JObject set = token as JObject;
			// A token that is not an object, or an object without Variants, is a plain value and
			// becomes the only variant.
			if (set == null || set["Variants"] == null)
			{
				return new Variants<T>(new List<T> { ReadValue<T>(token) });
			}

			// Without an Experiment name the variants are still read, but no setter is stored, so
			// SetExperimentValues never switches them.
			string experiment = (string)set["Experiment"];
			Variants<T> variants = new Variants<T>(set["Variants"].Select(v => v.ToObject<T>()).ToList());
			if (experiment != null)
			{
				// Stores the bound SetVariant; for example, values {"X": 1} passes 1 to the setter
				// of every entry tied to experiment X.
				experimentVariants.Add(new KeyValuePair<string, Action<int>>(experiment, variants.SetVariant));
			}
			return variants;
		}
	}
}
