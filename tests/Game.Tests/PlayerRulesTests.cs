/*
 * Checks the player rules on a bare engine, with no scene: levels gained from exp, resource
 * updates and the daily bonus, and a ghost tournament's places and prizes. The constructor starts
 * the host and loads the game config. NewUser then builds a level-1 player. The tournament test
 * fills a Tournament by hand with replayed opponent runs and moves its StartTime to control how
 * much of each run has played.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

/// <summary>The player rules: levels from exp, resources, ghost-tournament places and prizes.</summary>
public class PlayerRulesTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so the host is started and the config loaded
	/// again before each one.
	/// </summary>
	public PlayerRulesTests()
	{
		GameHost.Start(null);
		new Common.LoadGameConfig("Game.bytes").Run(() => { });
	}

	/// <summary>
	/// The test below asserts that a player set up this way starts at level 1.
	/// </summary>
	private static User NewUser()
	{
		User user = new User();
		user.EnsureSetup("test-device");
		user.SetupNewUser(true);
		return user;
	}

	[Fact]
	public void SpinExpLevelsUpOnceAndGrantsEachLevelsRewards()
	{
		User user = NewUser();
		List<Level> levels = GameConfig.Instance.Levels;
		Assert.Equal(1, user.Level.LevelNum);
		Assert.False(user.CheckLevelUp());

		// Exp is added one spin at a time, with a multiplier of 2, until it reaches the
		// requirement of levels[2], which is level 3 (levels is indexed by LevelNum - 1).
		while (user.Exp < levels[2].RequiredExp)
		{
			user.Exp += user.GetExpRewardForSpin(user.BetAmount, 2.0);
		}
		double credits = user.Credits;
		// A single CheckLevelUp can cross more than one level. Here it goes from 1 to 3 and pays
		// the CreditGrant of both levels[1] and levels[2], then returns false once nothing is left
		// to grant.
		Assert.True(user.CheckLevelUp());
		Assert.Equal(3, user.Level.LevelNum);
		Assert.Equal(credits + levels[1].CreditGrant + levels[2].CreditGrant, user.Credits);
		Assert.False(user.CheckLevelUp());

		// Level 5 carries VIP points; exp synced from another device levels up without paying again.
		user.Exp = levels[4].RequiredExp;
		Assert.True(user.CheckLevelUp());
		Assert.Equal(GameConfig.Instance.VIPPoints.First(p => p.Level == 5).Points, user.GetVIPPoints());
		credits = user.Credits;
		user.Exp = levels[6].RequiredExp;
		Assert.True(user.CheckLevelUp(true));
		Assert.Equal(7, user.HighestGrantedLevel);
		Assert.Equal(credits, user.Credits);

		// Exp halfway between the requirements of level 7 and level 8 gives level 7 at 0.5
		// progress.
		LevelWithPercentage progress = GameConfig.Instance.CalculateLevelForExp((levels[6].RequiredExp + levels[7].RequiredExp) / 2);
		Assert.Equal(7, progress.Level.LevelNum);
		Assert.Equal(0.5f, progress.Percent, 3);
	}

	[Fact]
	public void ResourceUpdatesReachCreditsAndTheBonusWaitsForItsCooldown()
	{
		User user = NewUser();
		List<double> changes = new List<double>();
		// Each credits change is recorded as after minus before. The single entry of 2500 shows
		// that the FreeSpin entries raise no credits event.
		user.OnCreditsChanged += (before, after) => changes.Add(after - before);

		user.UpdateResources(new List<Engine.Resource>
		{
			new Engine.Resource { Name = "Credits", Count = 2500 },
			new Engine.Resource { Name = "FreeSpin", Count = 10 },
			new Engine.Resource { Name = "FreeSpin", Count = -3 }
		});
		Assert.Equal(2500, user.Credits);
		// Entries with the same name add up: 10 + (-3) = 7.
		Assert.Equal(7, user.GetResource("FreeSpin").Count);
		Assert.Equal(new List<double> { 2500 }, changes);

		user.SetResource("DailyBonusCreditMultiplier", 2);
		Engine.Resource bonus = user.CollectBonus();
		Assert.Equal(2 * user.Level.DailyBonus, bonus.Count);
		Assert.Equal(2500 + bonus.Count, user.Credits);
		// A second collect inside the cooldown returns null and pays nothing.
		Assert.Null(user.CollectBonus());
	}

	[Fact]
	public void GhostTournamentPlaceFollowsTheReplayedRunsAndPaysThePlacesShare()
	{
		User user = NewUser();
		const string name = "Global500";
		TournamentConfig config = GameConfig.Instance.GetTournamentConfigForMachine(name);
		Tournament tournament = new Tournament
		{
			StartTime = DateTime.UtcNow.AddSeconds(-config.Time / 2),
			Duration = TimeSpan.FromSeconds(config.Time),
			TotalRewardPool = 100000,
			UserRecording = new List<TournamentDataPoint>(),
			Opponents = new List<TournamentEntrant>()
		};
		// Opponent i scores 1000*i at i/5 of the tournament.
		for (int i = 1; i <= 4; i++)
		{
			tournament.Opponents.Add(new TournamentEntrant
			{
				Player = new TournamentPlayer { Name = "Ghost" + i },
				Recording = new List<TournamentDataPoint>
				{
					new TournamentDataPoint { Time = TimeSpan.FromSeconds(config.Time * i / 5), StartScore = 0, EndScore = 1000 * i }
				}
			});
		}
		user.SetTournamentForMachine(name, tournament);

		// At half time the replays stand at 1000 and 2000 (Ghost3 and Ghost4 have not reached
		// their points yet). The player's 1500 sorts between them, and place 1 means second,
		// counting from 0.
		user.RecordSpin(name, 100, 1500, false);
		user.StepTournament(name);
		Assert.True(tournament.HasWonOneSpin);
		Assert.Equal(new[] { "Ghost2", "Ghost1", "Ghost3", "Ghost4" }, tournament.Opponents.Select(o => o.Player.Name));
		Assert.Equal(1, user.GetPlaceInTournament(name));
		Assert.False(user.HasTournamantExpired(name));

		// Moving the start back by more than the duration makes UpdateTournaments list this
		// tournament as ended.
		tournament.StartTime = DateTime.UtcNow.AddSeconds(-config.Time - 1);
		Assert.Equal(new List<string> { name }, user.UpdateTournaments());
		Assert.Equal("Ghost4", tournament.Opponents[0].Player.Name);
		// With every run fully replayed the scores are 4000, 3000 and 2000 against the player's
		// 1500, so the place is 3 (fourth, counting from 0). That place is paid the top-twenty
		// share, rounded up.
		Assert.Equal(3, user.GetPlaceInTournament(name));

		double credits = user.Credits;
		double reward = user.GrantTournamentReward(name);
		Assert.Equal(Math.Ceiling(100000 * config.PercentRewardTopTwenty), reward);
		Assert.Equal(credits + reward, user.Credits);
		Assert.Equal(3, user.TournamentCollection.History[0].Place);
		Assert.Equal(1, user.TournamentCollection.Stats[3]);
		Assert.Equal(Math.Ceiling(100000 * config.PercentRewardFirstPlace), user.CalculateTournamentRewardForPlace(name, 0));
		// A place past the paid ones earns nothing.
		Assert.Equal(0, user.CalculateTournamentRewardForPlace(name, 50));
	}
}
