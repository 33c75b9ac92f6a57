using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using RTTournaments;

// The setting that points the live tournaments at this machine (the remote config names no server): env
// RT_TOURNAMENTS is a JSON file with the address RTTournamentManager connects to and what the in-process
// tournament service runs — its tournaments and weekly prizes (example: start/rt-tournaments.json). Without
// it there is no live tournament server, and machines show the ghost tournament panel instead. "Now" sets the
// service's clock at launch (e.g. just before a week ends); a tournament's "Entrants" are other players (name
// -> score) entered in each of its rounds.
public static class TournamentService
{
	public static void Apply()
	{
		string file = Environment.GetEnvironmentVariable("RT_TOURNAMENTS");
		if (string.IsNullOrEmpty(file))
		{
			return;
		}
		JObject settings = JObject.Parse(File.ReadAllText(file));
		RTTournamentManager.Instance.IPAddress = (string)settings["Address"];
		TournamentServer.Now = (DateTime?)settings["Now"] ?? TournamentServer.Now;
		foreach (JToken t in settings["Tournaments"] ?? new JArray())
		{
			TournamentServer.AddTournament((string)t["Id"], (int)t["MinBet"], (int)t["MaxBet"], (int)t["DurationSeconds"],
				(int)t["GracePeriodSeconds"], (int)t["SecondsUntilStart"], (long)t["PrizeTotal"], t["PrizeShares"].ToObject<float[]>(), t["Entrants"]?.ToObject<Dictionary<string, long>>());
		}
		TournamentServer.WeeklyJackpotPrize = (long?)settings["WeeklyJackpotPrize"] ?? 0;
		TournamentServer.WeeklyPositionPayouts = settings["WeeklyPositionPayouts"]?.ToObject<long[]>() ?? new long[0];
		TournamentServer.WeeklyRangePayouts = settings["WeeklyRangePayouts"]?.ToObject<RangePayout[]>() ?? new RangePayout[0];
	}
}
