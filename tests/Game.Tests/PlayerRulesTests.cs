using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Serialization;
using UnityEngine;
using Xunit;

/// <summary>The player rules: levels from exp, resources, saving the player, ghost-tournament places and prizes.</summary>
public class PlayerRulesTests : IDisposable
{
	private readonly string dataDir = Path.Combine(Path.GetTempPath(), "PlayerRulesTests-" + Guid.NewGuid().ToString("N"));
	private readonly string oldDataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");

	public PlayerRulesTests()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "src", "Assets", "Resources")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		EngineHost.ResourcesPath = Path.Combine(dir, "src", "Assets", "Resources");
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		new Common.LoadGameConfig("Game.bytes").Run(() => { });
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", oldDataDir);
		if (Directory.Exists(dataDir))
		{
			Directory.Delete(dataDir, true);
		}
	}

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

		while (user.Exp < levels[2].RequiredExp)
		{
			user.Exp += user.GetExpRewardForSpin(user.BetAmount, 2.0);
		}
		double credits = user.Credits;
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

		LevelWithPercentage progress = GameConfig.Instance.CalculateLevelForExp((levels[6].RequiredExp + levels[7].RequiredExp) / 2);
		Assert.Equal(7, progress.Level.LevelNum);
		Assert.Equal(0.5f, progress.Percent, 3);
	}

	[Fact]
	public void ResourceUpdatesReachCreditsAndTheBonusWaitsForItsCooldown()
	{
		User user = NewUser();
		List<double> changes = new List<double>();
		user.OnCreditsChanged += (before, after) => changes.Add(after - before);

		user.UpdateResources(new List<Engine.Resource>
		{
			new Engine.Resource { Name = "Credits", Count = 2500 },
			new Engine.Resource { Name = "FreeSpin", Count = 10 },
			new Engine.Resource { Name = "FreeSpin", Count = -3 }
		});
		Assert.Equal(2500, user.Credits);
		Assert.Equal(7, user.GetResource("FreeSpin").Count);
		Assert.Equal(new List<double> { 2500 }, changes);
		Assert.Equal(0, user.GetResource("NeverSeen").Count);
		Assert.True(user.Resources.ContainsKey("NeverSeen"));

		user.SetResource("DailyBonusCreditMultiplier", 2);
		Engine.Resource bonus = user.CollectBonus();
		Assert.Equal(2 * user.Level.DailyBonus, bonus.Count);
		Assert.Equal(2500 + bonus.Count, user.Credits);
		Assert.Null(user.CollectBonus());
	}

	[Fact]
	public void SavedPlayerLoadsBackThroughUnitySerializer()
	{
		User user = NewUser();
		user.Credits = 123456;
		user.Exp = GameConfig.Instance.Levels[3].RequiredExp + 10;
		user.CheckLevelUp();
		user.SetFlag("VerifiedAge");
		user.SetDate("PublishBlob", new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc));
		user.SetString("LastPurchasedPackage", "Pack5");
		user.UpdateResource(new Engine.Resource { Name = "UpgradeTokens", Count = 4 });
		user.Challenges["Spin100"] = new ChallengeData { Key = "Spin100", Progress = 40, Reward = new Engine.Resource { Name = "Credits", Count = 900 } };
		user.PrepForSave();

		UnitySerializer.SerializeToFile(user.ToSavableDeepCopy(), LocalFilePersistence.DATA_FILES[0]);
		User loaded = UnitySerializer.DeserializeFromFiles<User>(LocalFilePersistence.DATA_FILES);

		Assert.Equal(user.Credits, loaded.Credits);
		Assert.Equal(user.Exp, loaded.Exp);
		Assert.Equal(4, loaded.Level.LevelNum);
		Assert.Equal(4, loaded.HighestGrantedLevel);
		Assert.True(loaded.HasFlag("VerifiedAge"));
		Assert.Equal(user.GetDate("PublishBlob"), loaded.GetDate("PublishBlob"));
		Assert.Equal("Pack5", loaded.GetString("LastPurchasedPackage"));
		Assert.Equal(4, loaded.GetResource("UpgradeTokens").Count);
		Assert.Equal(900, loaded.Challenges["Spin100"].Reward.Count);
		Assert.Equal(user.UserID, loaded.UserID);
		Assert.Equal(user.BetAmount, loaded.BetAmount);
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

		user.RecordSpin(name, 100, 1500, false);
		user.StepTournament(name);
		Assert.True(tournament.HasWonOneSpin);
		Assert.Equal(new[] { "Ghost2", "Ghost1", "Ghost3", "Ghost4" }, tournament.Opponents.Select(o => o.Player.Name));
		Assert.Equal(1, user.GetPlaceInTournament(name));
		Assert.False(user.HasTournamantExpired(name));

		tournament.StartTime = DateTime.UtcNow.AddSeconds(-config.Time - 1);
		Assert.Equal(new List<string> { name }, user.UpdateTournaments());
		Assert.Equal("Ghost4", tournament.Opponents[0].Player.Name);
		Assert.Equal(3, user.GetPlaceInTournament(name));

		double credits = user.Credits;
		double reward = user.GrantTournamentReward(name);
		Assert.Equal(Math.Ceiling(100000 * config.PercentRewardTopTwenty), reward);
		Assert.Equal(credits + reward, user.Credits);
		Assert.Equal(3, user.TournamentCollection.History[0].Place);
		Assert.Equal(1, user.TournamentCollection.Stats[3]);
		Assert.Equal(Math.Ceiling(100000 * config.PercentRewardFirstPlace), user.CalculateTournamentRewardForPlace(name, 0));
		Assert.Equal(0, user.CalculateTournamentRewardForPlace(name, 50));
	}
}
