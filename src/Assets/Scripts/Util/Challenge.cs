/*
 * Turns the "Challenges" config list into typed Challenge objects. A table maps each Type string
 * to a factory that builds the subclass and reads any keys only that type has. ParseChallenges
 * then fills the shared fields, using defaults for optional keys, and splits the parsed conditions
 * into spin-result conditions and the rest. GetNextStartDate reads only the second group. Entries
 * whose type is not in the table are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// A timed goal from the remote config "Challenges". ChallengeManager applies the progress rules by subclass;
/// Goals, MinBets, StartProgress and Rewards have one entry per goal tier (0-2, from the VIP tier).
/// </summary>
public abstract class Challenge
{
	public string Key { get; private set; }
	public string Type { get; private set; }
	public string Title { get; private set; }
	public string Target { get; private set; }
	public string ChallengeName { get; private set; }
	public string Badge { get; private set; }
	public string[] TargetMachines { get; private set; }
	public List<double> Goals { get; private set; }
	public List<double> MinBets { get; private set; }
	public List<double> StartProgress { get; private set; }
	public List<Resource> Rewards { get; private set; }
	public List<Condition> Conditions { get; private set; }
	public List<SpinResultCondition> SpinResultConditions { get; private set; }
	public bool Repeatable { get; private set; }
	public double CooldownTime { get; private set; }
	public double MilestoneInterval { get; private set; }
	public double MilestonePercent { get; private set; }

	/// <summary>
	/// Each factory gets the raw entry so it can read its own keys. BigWinThreshold is left null
	/// when absent, but both streak types read StreakLength with the indexer, so a streak entry
	/// without it throws.
	/// </summary>
	static readonly Dictionary<string, Func<Dictionary<string, object>, Challenge>> Types = new Dictionary<string, Func<Dictionary<string, object>, Challenge>>
	{
		{ "Spin", d => new SpinChallenge() },
		{ "Bet", d => new BetChallenge() },
		{ "Win", d => new WinChallenge() },
		{ "BigWin", d => new BigWinChallenge { BigWinThreshold = d.ContainsKey("BigWinThreshold") ? Convert.ToDouble(d["BigWinThreshold"], CultureInfo.InvariantCulture) : (double?)null } },
		{ "Winnings", d => new WinningsChallenge() },
		{ "WinStreak", d => new WinStreakChallenge { StreakLength = Convert.ToInt32(d["StreakLength"]) } },
		{ "LoseStreak", d => new LoseStreakChallenge { StreakLength = Convert.ToInt32(d["StreakLength"]) } },
		{ "CollectHourly", d => new CollectHourlyChallenge() },
		{ "BuyCredits", d => new BuyCreditsChallenge() },
	};

	/// <summary>
	/// Results keep config order. Key, Type, Title, Target, ChallengeName, Goals and Rewards are
	/// read with the indexer, so every entry must have them; the other keys are optional.
	/// </summary>
	public static List<Challenge> ParseChallenges(List<object> config)
	{
		var challenges = new List<Challenge>();
		foreach (object entry in config)
		{
			var d = entry as Dictionary<string, object>;
			string type = d["Type"] as string;
			// A type missing from the table is logged and skipped, so the remaining entries still
			// load.
			if (!Types.ContainsKey(type))
			{
				Debug.LogError("Unknown challenge type: " + type);
				continue;
			}

			// The factory sets the type-specific fields first; the shared fields are filled in on
			// the returned object afterwards.
			Challenge challenge = Types[type](d);
			challenge.Key = d["Key"] as string;
			challenge.Type = type;
			challenge.Title = d["Title"] as string;
			challenge.Target = d["Target"] as string;
			challenge.ChallengeName = d["ChallengeName"] as string;
			challenge.Badge = d.ContainsKey("Badge") ? d["Badge"] as string : null;
			// Each element becomes a string through ToString. A missing key gives an empty array
			// rather than null.
			challenge.TargetMachines = d.ContainsKey("TargetMachines") ? ((List<object>)d["TargetMachines"]).Select(o => o.ToString()).ToArray() : new string[0];
			challenge.Goals = Numbers(d, "Goals");
			// A missing MinBets or StartProgress becomes a one-entry list holding 0, not one entry
			// per tier.
			challenge.MinBets = d.ContainsKey("MinBets") ? Numbers(d, "MinBets") : new List<double> { 0 };
			challenge.StartProgress = d.ContainsKey("StartProgress") ? Numbers(d, "StartProgress") : new List<double> { 0 };
			challenge.Rewards = ((List<object>)d["Rewards"]).Cast<Dictionary<string, object>>()
				.Select(r => new Resource { Name = r["Name"] as string, Count = Convert.ToDouble(r["Count"], CultureInfo.InvariantCulture) }).ToList();

			// Conditions are parsed once and then partitioned, so each condition lands in exactly
			// one of the two lists, keeping its config order.
			List<Condition> conditions = d.ContainsKey("Conditions") ? Condition.ParseConditions(d["Conditions"] as List<object>, "challenge " + challenge.Key) : new List<Condition>();
			challenge.SpinResultConditions = conditions.OfType<SpinResultCondition>().ToList();
			challenge.Conditions = conditions.Where(c => !(c is SpinResultCondition)).ToList();

			// Repeatable is false unless the key is present and converts to true. The numeric
			// optional fields default to 0.
			challenge.Repeatable = d.ContainsKey("Repeatable") && Convert.ToBoolean(d["Repeatable"]);
			challenge.CooldownTime = d.ContainsKey("CooldownTime") ? Convert.ToDouble(d["CooldownTime"], CultureInfo.InvariantCulture) : 0;
			challenge.MilestoneInterval = d.ContainsKey("MilestoneInterval") ? Convert.ToDouble(d["MilestoneInterval"], CultureInfo.InvariantCulture) : 0;
			challenge.MilestonePercent = d.ContainsKey("MilestonePercent") ? Convert.ToDouble(d["MilestonePercent"], CultureInfo.InvariantCulture) : 0;
			challenges.Add(challenge);
		}
		return challenges;
	}

	/// <summary>
	/// The list under the key is required. Each element is converted with the invariant culture, so
	/// a string such as "1.5" reads the same on any device locale.
	/// </summary>
	static List<double> Numbers(Dictionary<string, object> d, string key)
	{
		return ((List<object>)d[key]).Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToList();
	}

	/// <summary>When the challenge starts next: its date range's start, its next valid weekday, or now.</summary>
	public DateTime GetNextStartDate()
	{
		// A date range takes precedence over a weekday rule, and only the first condition of each
		// kind is looked at.
		var dateRange = Conditions.OfType<DateRangeCondition>().FirstOrDefault();
		if (dateRange != null)
			return dateRange.StartDate;

		var days = Conditions.OfType<DayOfTheWeekCondition>().FirstOrDefault();
		if (days != null)
			return days.GetNextValidDate(DateTime.Now);

		// With neither condition, the result is the current local time, not UTC.
		return DateTime.Now;
	}
}

/// <summary>+1 per paid spin.</summary>
public class SpinChallenge : Challenge { }

/// <summary>+the bet per spin.</summary>
public class BetChallenge : Challenge { }

/// <summary>+1 per winning spin.</summary>
public class WinChallenge : Challenge { }

/// <summary>+1 per win of at least BigWinThreshold times the bet (the machine's threshold when unset).</summary>
public class BigWinChallenge : Challenge
{
	public double? BigWinThreshold { get; set; }
}

/// <summary>+the credits won.</summary>
public class WinningsChallenge : Challenge { }

/// <summary>+1 for each StreakLength winning spins in a row.</summary>
public class WinStreakChallenge : Challenge
{
	public int StreakLength { get; set; }
}

/// <summary>+1 for each StreakLength losing spins in a row.</summary>
public class LoseStreakChallenge : Challenge
{
	public int StreakLength { get; set; }
}

/// <summary>+1 per hourly bonus collected.</summary>
public class CollectHourlyChallenge : Challenge { }

/// <summary>+1 per credit purchase.</summary>
public class BuyCreditsChallenge : Challenge { }
