/*
 * Boots the game in a hosted engine and checks start-up from end to end: the loading pipeline's
 * order, saving and reloading the player, analytics sessions, data-folder config and experiment
 * splits, the cross-game account, server push rewards and the support mail. The A-numbered tests
 * run the whole boot through GameHost, while the later tests use NewPlayer, which loads only the
 * game config and a fresh user without a scene, to reach rules and error paths directly. Variant
 * works out the expected split on its own, so the game is checked against an independent
 * calculation. Tests that change process-wide settings, such as TalvirioServer.NetworkConfig or
 * the PARSE_DATA variable, reset them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using com.adjust.sdk;
using Engine;
using MiniJSON;
using Parse;
using Talvirio;
using Talvirio.Api;
using Talvirio.Api.Responses;
using UnityEngine;
using Xunit;

// Jobs A1-A7: start-up, the player, stats, remote config, cross-game account, push rewards, support e-mail.
public class StartupJobTests
{
	// MD5(id + name + salt) as one big-endian number, mod the variant count: how experiments split players.
	static int Variant(string id, string name, string salt, int variants)
	{
		// The id, name and salt are joined with no separator before hashing, so the expectation
		// holds only if the game hashes the same joined string.
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(id + name + salt));
		// Reading the 16 bytes as unsigned big-endian keeps the number non-negative, so the modulo
		// gives 0 to variants-1; with 4 variants the result is 0, 1, 2 or 3.
		return (int)(new BigInteger(hash, isUnsigned: true, isBigEndian: true) % variants);
	}

	[Fact]
	public void A1_BootRunsThePipelineInDependencyOrderFillsTheBarAndReachesTheLobby()
	{
		// Only starts the host; the frames run below drive the boot, so every frame of it can be
		// sampled.
		GameHost.Start();
		UnityEngine.Random.InitState(146); // the 1% of starts whose pipeline steps are logged
		List<string> steps = new List<string>();
		// Pipeline steps arrive as loadingStep events with their name in stepName, so steps holds
		// step names and other event names mixed, in firing order.
		StatsManager.Instance.LogEventHook = (name, parameters) => steps.Add(name == "loadingStep" ? (string)parameters["stepName"] : name);
		LoadingBar bar = UnityEngine.Object.FindObjectOfType<LoadingBar>();
		List<string> scenes = new List<string> { EngineHost.SceneName };
		List<float> fill = new List<float>();
		EngineHost.RunUntil(() =>
		{
			// Sampled every frame so the test can later check that the bar passed through values
			// between empty and full.
			fill.Add(bar.Fill.dimensions.x);
			if (EngineHost.SceneName == "PreLobby")
			{
				// The label must show the fill as a percentage of a 400 width: a width of 200 must
				// read 50%.
				Assert.Contains("ProgressBar: " + Mathf.RoundToInt(fill.Last() / 4) + "%\n  ProgressBar/Fill: loading_bar_fill", EngineHost.DumpScreen());
			}
			// Recording only on change gives the ordered list of distinct scenes visited.
			if (scenes.Last() != EngineHost.SceneName)
			{
				scenes.Add(EngineHost.SceneName);
			}
			return EngineHost.SceneName == "LobbyLoader";
		}, 1800);
		// The hook keeps logging during these 30 frames, so events logged just after the switch
		// still reach steps.
		EngineHost.RunFrames(30);

		Assert.Equal(new[] { "PreLobby", "PersistedElements", "LobbyLoader" }, scenes);
		// 400 is the full width; the last sample must be full and at least one earlier sample
		// strictly between 0 and 400.
		Assert.Equal(400, fill.Last());
		Assert.Contains(fill, f => f > 0 && f < 400);
		// Each step maps to the steps that must log before it; a step with an empty array only has
		// to appear.
		var dependsOn = new Dictionary<string, string[]>
		{
			{ "InitTalvirio", new string[0] }, { "InitDeviceOrientation", new string[0] }, { "InjectJavascriptForWeb", new string[0] },
			{ "InitPlugins", new string[0] }, { "InitStoreKitManager", new string[0] }, { "LoadLobbyCards", new string[0] },
			{ "LoadGameConfig", new[] { "InitDeviceOrientation" } }, { "LoadUser", new[] { "LoadGameConfig" } },
			{ "AuthRocketNetwork", new[] { "InitTalvirio", "LoadUser" } }, { "InitNetworkConfig", new[] { "LoadUser" } },
			{ "InitCrossPromo", new[] { "LoadUser" } }, { "LoadBundleConfig", new[] { "LoadUser" } },
			{ "LoadRemoteConfig", new[] { "LoadUser" } }, { "LoadRemoteSeedConfig", new[] { "LoadUser" } },
			{ "FinalizeConfig", new[] { "LoadBundleConfig", "LoadRemoteConfig" } },
		};
		// Keeps only pipeline steps, in logged order, and drops the other events.
		List<string> done = steps.Where(dependsOn.ContainsKey).ToList();
		// Comparing the sorted lists requires each step exactly once, in any order, so a missing
		// or repeated step fails here.
		Assert.Equal(dependsOn.Keys.OrderBy(s => s), done.OrderBy(s => s));
		// IndexOf returns the first position; a missing dependency would give -1 and pass this
		// check, but the check above has already failed it.
		Assert.All(done, s => Assert.All(dependsOn[s], d => Assert.True(done.IndexOf(d) < done.IndexOf(s), s + " ran before " + d)));
		Assert.True(steps.IndexOf("loadingFinish") > steps.IndexOf("FinalizeConfig"));

	}

	[Fact]
	public void A2_ANewPlayerIsSavedAndASecondStartReadsItBack()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		Assert.Equal(new[] { 100000.0, 20, 5 }, new[] { "Credits", "Energy", "UpgradeTokens" }.Select(r => user.GetResource(r).Count));
		user.Credits += 1234;
		user.Exp += 25;
		user.SetFlag("JobA2");
		// Waiting for the save puts the files on disk before they are read below.
		UserManager.Instance.Save(true);
		GameHost.WaitForSave();
		// Mini.dat holds only credits and exp as "credits,exp": 100000 + 1234 and 0 + 25 give
		// "101234,25".
		Assert.Equal(user.Credits + "," + user.Exp, File.ReadAllText(Path.Combine(GameHost.DataDir, "Mini.dat")));
		// At least one of the listed data files must exist after the save.
		Assert.Contains(LocalFilePersistence.DATA_FILES, f => File.Exists(Path.Combine(GameHost.DataDir, f)));

		// Reusing the data folder lets the second boot load what the first one saved; the matching
		// UserID shows the player was read back, not created again.
		GameHost.BootToLobby(newDataDir: false);
		User again = UserManager.Instance.User;
		Assert.Equal(user.UserID, again.UserID);
		Assert.Equal(101234, again.Credits);
		Assert.Equal(25, again.Exp);
		Assert.True(again.HasFlag("JobA2"));
	}

	[Fact]
	public void A3_SessionAndEventsReachTheAnalyticsWithTheirSegmentation()
	{
		GameHost.BootToLobby();

		List<string> amplitude = RocketAmplitude.Instance.Events;
		Assert.Equal(new[] { "useAdId", "init", "startSession" }, amplitude.Take(3));
		Assert.Contains("firstSessionPlayerInfo", amplitude);
		// The player summary is sent with startSessionPlayerInfo, and the call just before it must
		// be setUserProperties, whose parameters carry the segmentation.
		int session = amplitude.IndexOf("startSessionPlayerInfo");
		Dictionary<string, object> sent = RocketAmplitude.Instance.Parameters[session];
		Dictionary<string, object> segmentation = RocketAmplitude.Instance.Parameters[session - 1];
		Assert.Equal("setUserProperties", amplitude[session - 1]);
		// A new player sends level as the string "1", and sum as the double 0.0.
		Assert.Equal(new object[] { "1", UserManager.Instance.User.UserID, 0.0 }, new[] { sent["level"], sent["UserID"], sent["sum"] });
		Assert.Equal("100000", segmentation["totalCredits"]);
		Assert.Equal("clq", segmentation["gameCode"]);
		Assert.Equal(RocketNetwork.Id, segmentation["RocketId"]);
		// Experiments appear as Experiment_<name> string properties holding the player's variant.
		Assert.Equal(UserManager.Instance.GetExperiment("PushNotifs").ToString(), segmentation["Experiment_PushNotifs"]);
		Assert.Contains(Adjust.TrackedEvents, e => e.eventToken == PlatformConstants.GetConfig<AdjustConfig>().SessionStartToken);

		int before = amplitude.Count;
		// A pause and resume with no time between them must still end the session and send exactly
		// pause then resume to the second tracker.
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Contains("endSession", amplitude.Skip(before));
		Assert.Equal(new[] { "pause", "resume" }, Singular.Instance.Events);

		// Back after the session timeout: the analytics start a new session.
		before = amplitude.Count;
		EngineHost.Pause(true);
		// Backdating LastPossibleSessionEnd while paused is what lets this resume count as a
		// return after the timeout.
		UserManager.Instance.User.Stats.LastPossibleSessionEnd = DateTime.UtcNow.AddDays(-1);
		EngineHost.Pause(false);
		// After filtering, exactly init then startSession must remain: each happens once, and the
		// re-init comes first.
		Assert.Equal(new[] { "init", "startSession" }, amplitude.Skip(before).Where(e => e == "init" || e == "startSession"));
	}

	[Fact]
	public void A4_TheDataFolderConfigFillsTheGameAndSplitsExperimentsByUserId()
	{
		// Only starts the host, so the config file can be written into the data folder before the
		// boot reads it.
		GameHost.Start();
		Dictionary<string, object> config = (Dictionary<string, object>)MiniJSON.Json.Deserialize(Resources.Load<TextAsset>("Config").text);
		// One version above the app's bundled config makes the data-folder copy the newer one, so
		// it is loaded from disk.
		config["FileVersion"] = Convert.ToInt32(config["FileVersion"]) + 1;
		// A fixed value, a hash split, and a split whose HashMethod is Random.
		config["Experiments"] = Json.Deserialize("[{\"Name\":\"Bets\",\"Type\":\"NotSplit\",\"Value\":1},{\"Name\":\"Split4\",\"Type\":\"Split\",\"Value\":4,\"Salt\":\"s\"}," +
			"{\"Name\":\"Hashed\",\"Type\":\"Split\",\"Value\":4,\"Salt\":\"s\",\"HashMethod\":\"Random\"}]");
		File.WriteAllText(Path.Combine(GameHost.DataDir, RemoteConfig.CONFIG_NAME), Json.Serialize(config));
		GameHost.RunToLobby();

		Assert.Equal("Disk", RemoteConfig.CONFIG_LOADED_FROM);
		Assert.Equal(config["FileVersion"], RemoteConfig.LastLoadedVersion);
		Dictionary<string, object> purchase = (Dictionary<string, object>)config["PurchaseConfig"];
		// A list is looked up at the top level, or under PurchaseConfig when it is absent there,
		// and reduced to its Name fields in file order.
		Func<string, List<string>> names = key => ((List<object>)(config.ContainsKey(key) ? config[key] : purchase[key]))
			.Select(o => (string)((Dictionary<string, object>)o)["Name"]).ToList();
		// Each manager must hold the config's entries with the same names in the same order.
		Assert.Equal(names("Packages"), PurchaseUtils.PackageDataObjects.Keys);
		Assert.NotEmpty(PlatformConstants.PurchaseManager.GetPackagesForPage("MainPage"));
		Assert.Equal(names("Sales"), SaleManager.Instance.Sales.Select(s => s.Key));
		Assert.Equal(names("SpecialOffers"), SpecialOfferManager.Instance.Offers.Select(o => o.Key));
		Assert.Equal(names("Events"), GameEventManager.Instance.Events.Select(e => e.Key));
		Assert.Equal(names("PiggyBanks"), PiggyBankManager.Instance.PiggyBanks.Select(p => p.Name));
		Assert.Equal(((List<object>)config["Challenges"]).Count, ChallengeManager.Instance.GetChallenges().Count);
		Assert.Equal(((List<object>)config["Notifications"]).Count, IncentiveManager.Instance.NotificationConfigs.Count);
		Assert.Equal(((List<object>)((Dictionary<string, object>)config["Campaign"])["Stages"]).Count, StageManager.Instance.Stages.Count);
		Assert.NotEmpty(RocketCardManager.Instance.Albums);
		Assert.Equal(20, UserManager.Instance.User.GetResource("Energy").Count);

		Assert.Equal(1, UserManager.Instance.GetExperiment("Bets"));
		Assert.Equal(Variant(UserManager.Instance.User.UserID, "Split4", "s", 4), UserManager.Instance.GetExperiment("Split4"));
		// The Random method seeds System.Random from the first four hash bytes, read by
		// BitConverter and made non-negative by Math.Abs, and then takes Next(4).
		int seed = BitConverter.ToInt32(MD5.HashData(Encoding.UTF8.GetBytes(UserManager.Instance.User.UserID + "Hashed" + "s")), 0);
		Assert.Equal(new System.Random(Math.Abs(seed)).Next(4), UserManager.Instance.GetExperiment("Hashed")); // the same at every start
		// With Bets at 1 the second bet is 300; without a Bets experiment it is 200, as the
		// economy test below shows.
		Assert.Equal(300, GameConfig.Instance.BetVariants.Current[1].BetAmount);
	}

	[Fact]
	public void A5_TheCrossGameAccountSignsInSavesRefreshesAndFeedsNetworkExperiments()
	{
		// The test expects NetBlack to read 0 rather than 3, so its blacklist entry must cover
		// this game.
		TalvirioServer.NetworkConfig = new NetworkConfigResponse
		{
			FileVersion = 7,
			Experiments = new[]
			{
				new NetworkConfigResponse.NetworkExperiment { Name = "NetFixed", Type = NetworkConfigResponse.NetworkExperiment.ExperimentType.Fixed, Value = 2 },
				new NetworkConfigResponse.NetworkExperiment { Name = "NetSplit", Type = NetworkConfigResponse.NetworkExperiment.ExperimentType.Split, Value = 4, Salt = "s" },
				new NetworkConfigResponse.NetworkExperiment { Name = "NetBlack", Type = NetworkConfigResponse.NetworkExperiment.ExperimentType.Fixed, Value = 3, BlackList = new[] { "classic-quest" } },
			},
		};
		try
		{
			GameHost.BootToLobby();
			Assert.Equal(RocketNetwork.State.Authenticated, RocketNetwork.AuthenticationState);
			Assert.NotNull(RocketNetwork.InstalationId); // the device registered at sign-in
			string id = RocketNetwork.Id;
			// Fixed returns its value, Split hashes the network Id the way Variant does, and the
			// blacklisted experiment gives 0.
			Assert.Equal(new[] { 2, Variant(id, "NetSplit", "s", 4), 0 }, new[] { "NetFixed", "NetSplit", "NetBlack" }.Select(NetworkConfig.Experiments.GetVariant));
			List<Condition> conditions = Condition.ParseConditions((List<object>)Json.Deserialize(
				"[{\"Type\":\"Experiment\",\"ExperimentName\":\"NetFixed\",\"ExperimentVariants\":[2],\"NetworkExperiment\":true}," +
				"{\"Type\":\"Experiment\",\"ExperimentName\":\"NetFixed\",\"ExperimentVariants\":[2]}]"));
			// A condition looks in the network experiments only when NetworkExperiment is true;
			// the game's own experiments have no NetFixed, so the second condition fails.
			Assert.Equal(new[] { true, false }, conditions.Select(c => c.IsValid()));

			// 499 shows up as a TotalSpend of 4.99, so the amount is in cents.
			StatsManager.Instance.TrackPurchase(1000000, 499, "test", "A5");
			UserManager.Instance.AddVIPPoints(3000, "test");
			User user = UserManager.Instance.User;
			// Levels[4] holds level 5's threshold, so CheckLevelUp raises the player to 5, the
			// level the network data must report.
			user.Exp = GameConfig.Instance.Levels[4].RequiredExp;
			user.CheckLevelUp();
			PersistedLogicManager.Instance.UI.ShowLevelUpDialog(user.Level, false, 0);
			EngineHost.RunFrames(5);
			TalvirioServer.NetworkConfig.Experiments[0].Value = 3;
			EngineHost.Pause(true);
			EngineHost.Pause(false);
			EngineHost.RunFrames(5);
			Assert.Equal(new object[] { 4.99f, 2, 5 }, new object[] { RocketNetwork.NetworkData.TotalSpend, RocketNetwork.NetworkData.VipTier, RocketNetwork.NetworkData.Level });
			Assert.Equal(2, NetworkConfig.Experiments.GetVariant("NetFixed")); // a loaded config is not fetched again

			// Restarting on the same folder without running the boot leaves the account signed
			// out, but the Id, network data and network experiments must come back from what was
			// saved.
			GameHost.Start(newDataDir: false);
			EngineHost.RunFrames(1);
			Assert.Equal(RocketNetwork.State.NotAuthenticated, RocketNetwork.AuthenticationState);
			Assert.Equal(id, RocketNetwork.Id);
			Assert.Equal(4.99f, RocketNetwork.NetworkData.TotalSpend);
			Assert.Equal(2, NetworkConfig.Experiments.GetVariant("NetFixed"));
		}
		finally
		{
			// Cleared even when an assertion fails, so later tests do not get this server config.
			TalvirioServer.NetworkConfig = null;
		}
	}

	[Fact]
	public void A6_APushRewardFromTheServerIsGrantedOnce()
	{
		// The Parse data of start/: a credits push, one for iOS and one for another variant of the experiment.
		Environment.SetEnvironmentVariable("PARSE_DATA", GameHost.StartFile("parse-data.json"));
		// The boot reads the variable, so it is set before BootToLobby and cleared in finally for
		// the other tests.
		try
		{
			GameHost.BootToLobby();
			User user = UserManager.Instance.User;
			Assert.True(user.HasFlag("CollectedPush_welcome5000"));
			Assert.False(user.HasFlag("CollectedPush_iosOnly") || user.HasFlag("CollectedPush_variant9"));
			// Only the welcome push paid out: 100000 starting credits plus 5000.
			Assert.Equal(105000, user.Credits);
			// Single requires exactly one installation record for this device token, and that
			// record must carry the game's version.
			ParseObject installation = ParseServer.Find("_Installation").Single(i => (string)i["rocketDeviceToken"] == PushHandler.Instance.DeviceToken);
			Assert.Equal(PlatformConstants.GAME_VERSION, installation["gameVersion"]);

			// A resume with 30 frames to process must not pay the push a second time.
			EngineHost.Pause(true);
			EngineHost.Pause(false);
			EngineHost.RunFrames(30);
			Assert.Equal(105000, user.Credits);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PARSE_DATA", null);
		}
	}

	[Fact]
	public void A7_SupportFromTheMenuOpensAMailWithThePlayersData()
	{
		GameHost.BootToLobby();
		PersistedLogicManager.Instance.UI.DialogManager.CloseAllDialogs(); // the lobby's sale and offer dialogs
		EngineHost.RunFrames(30);
		// Clicks go by object path, with frames between them so that each dialog can open.
		GameHost.Click("LobbyOrthoLogic/MenuButtonSM");
		EngineHost.RunFrames(30);
		GameHost.Click("MenuDialog(Clone)/SupportButton");
		EngineHost.RunFrames(30);
		GameHost.Click("GenericDialog(Clone)/ActionButton");

		string url = Assert.Single(EngineHost.OpenedUrls);
		Assert.StartsWith("mailto:" + PlatformConstants.SUPPORT_EMAIL + "?subject=In%20Game%20Support%20Request%20-%20Menu%20-%20", url);
		// The body's lines are split on encoded CRLF; the third line from the end is the player's
		// data in base64, with fields joined by "----".
		string data = Encoding.UTF8.GetString(Convert.FromBase64String(url.Split("%0D%0A").Reverse().Skip(2).First()));
		Assert.Contains("Credits:100000----", data);
	}

	// The rules and error paths the jobs rest on, on the game as LoadGameConfig and LoadUser leave it (no scene).

	static User NewPlayer()
	{
		// Runs only the two pipeline steps the rules need, LoadGameConfig from the disk bytes with
		// an empty completion and then a new user, so no scene loads.
		GameHost.Start(null);
		new Common.LoadGameConfig(PreLobbyLogic.DISK_GAME_BYTES_NAME).Run(() => { });
		UserManager.Instance.NewUser();
		return UserManager.Instance.User;
	}

	static Dictionary<string, object> Config(string json)
	{
		// Lets the tests write JSON with single quotes; each ' becomes " before parsing, so a
		// value cannot hold a literal apostrophe.
		return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
	}

	[Fact]
	public void LoadFallsBackFromBrokenSavesToTheBackupAndCorrectsAStaleSaveFromMiniDat()
	{
		User saved = NewPlayer();
		saved.Credits = 7000;
		saved.Exp = 40;
		// The backup holds 7000 credits and 40 exp; every data file is then corrupted, so only the
		// backup can supply those values.
		Serialization.UnitySerializer.SerializeToFile(saved.ToSavableDeepCopy(), LocalFilePersistence.BACKUP_DATA_FILE);
		foreach (string file in LocalFilePersistence.DATA_FILES)
		{
			File.WriteAllText(Path.Combine(GameHost.DataDir, file), "{broken");
		}
		User loaded = null;
		PlatformConstants.Persistence[0].LoadUser(u => loaded = u);
		Assert.Equal(new[] { 7000.0, 40 }, new[] { loaded.Credits, loaded.Exp });
		// The load tries the data files, retries, then reads the backup, and logs these three
		// events in that order.
		Assert.Equal(new[] { "Blob_Load_Failed", "Blob_Load_Retry_Failed", "Blob_Load_Backup_Success" },
			RocketAmplitude.Instance.Events.Where(e => e.StartsWith("Blob_")));

		// the last save did not reach the save files but Mini.dat holds its credits and exp (same level)
		Serialization.UnitySerializer.SerializeToFile(saved.ToSavableDeepCopy(), LocalFilePersistence.DATA_FILES[0]);
		File.WriteAllText(Path.Combine(GameHost.DataDir, LocalFilePersistence.MINI_DATA_FILE), "7500,45");
		PlatformConstants.Persistence[0].LoadUser(u => loaded = u);
		// Mini.dat's 7500 and 45 replace the file's 7000 and 40.
		Assert.Equal(new[] { 7500.0, 45 }, new[] { loaded.Credits, loaded.Exp });
		// ...but not a jump of a million credits or more
		File.WriteAllText(Path.Combine(GameHost.DataDir, LocalFilePersistence.MINI_DATA_FILE), "1007000,45");
		PlatformConstants.Persistence[0].LoadUser(u => loaded = u);
		Assert.Equal(new[] { 7000.0, 40 }, new[] { loaded.Credits, loaded.Exp });
	}

	[Fact]
	public void ConfigExperimentsSkipIncompleteEntriesKeepPlayerOverridesAndSwitchTheEconomy()
	{
		User user = NewPlayer();
		// This override must take precedence over Pinned's four-way split.
		user.SetResource("ExperimentOverride_Pinned", 3);
		RemoteConfig config = new RemoteConfig();
		// NoType has no Type and must be skipped; DDNewEconomyMaster at 1 with DDNewEconomy at 2
		// must give the Overhaul economy.
		config.PopulateConfigData(Config("{'Experiments':[{'Name':'NoType','Value':1},{'Name':'Pinned','Type':'Split','Value':4}," +
			"{'Name':'DDNewEconomyMaster','Type':'NotSplit','Value':1},{'Name':'DDNewEconomy','Type':'NotSplit','Value':2}]}"));
		config.UpdateGameFromConfig();

		// The config has no purchase section, so an error is logged and the rest still loads.
		Assert.Contains("No purchase conig found.", EngineHost.Errors);
		Assert.False(UserManager.Instance.HasExperiment("NoType"));
		Assert.Equal(3, UserManager.Instance.GetExperiment("Pinned"));
		Assert.Equal(DDEconStatus.Overhaul, UserManager.Instance.GetDDEconStatus());
		Assert.Equal(75, GameConfig.Instance.Levels[1].RequiredExp); // the new economy's levels
		// No Bets experiment is set, so the second bet stays at 200 although the economy changed.
		Assert.Equal(200, GameConfig.Instance.BetVariants.Current[1].BetAmount); // bets follow only their own experiment

		// a data-folder copy that is not newer than the app's config loses to it
		Dictionary<string, object> app = (Dictionary<string, object>)MiniJSON.Json.Deserialize(Resources.Load<TextAsset>("Config").text);
		// Experiments are cleared but FileVersion is unchanged, so the disk copy is not newer; the
		// three Split experiments counted below come from the app's own config.
		app["Experiments"] = new List<object>();
		File.WriteAllText(Path.Combine(GameHost.DataDir, RemoteConfig.CONFIG_NAME), MiniJSON.Json.Serialize(app));
		config.LoadFromDisk();
		Assert.Equal("App", RemoteConfig.CONFIG_LOADED_FROM);
		Assert.Equal(3, config.ExperimentOverrides.Count(e => e.Type == "Split"));
	}

	[Fact]
	public void CrossGameValuesWaitForSignInAndOnlyEverRise()
	{
		User user = NewPlayer();
		// Refresh starts the sign-in, and a Level set while it is still authenticating is not
		// kept.
		RocketNetwork.Refresh();
		RocketNetwork.Level = 3;
		Assert.Equal(RocketNetwork.State.Authenticating, RocketNetwork.AuthenticationState);
		Assert.True(EngineHost.RunUntil(() => RocketNetwork.AuthenticationState == RocketNetwork.State.Authenticated, 30));
		EngineHost.RunFrames(30); // the first save waits for the sign-in to settle
		Assert.Equal(1, RocketNetwork.NetworkData.Level); // the player's own level, not the value set before sign-in

		// Values raised to 4 and 2f, then lowered to 2 and 1f before a refresh, must keep the
		// higher 4 and 2f.
		RocketNetwork.Level = 4;
		RocketNetwork.TotalSpend = 2f;
		EngineHost.RunFrames(2);
		RocketNetwork.Level = 2;
		RocketNetwork.TotalSpend = 1f;
		RocketNetwork.Refresh();
		EngineHost.RunFrames(2);
		Assert.Equal(new object[] { 4, 2f }, new object[] { RocketNetwork.NetworkData.Level, RocketNetwork.NetworkData.TotalSpend });
	}

	[Fact]
	public void ASessionStartsOnlyAfterHalfAMinuteAwayAndAWeekAwayIsAReactivation()
	{
		User user = NewPlayer();
		user.LastBundleConfig = BundleConfig.LoadConfig(new MemoryStream(Resources.Load<TextAsset>("Bundles").bytes));
		// The second start comes within SESSION_TIMEOUT of the first, so only one session is
		// counted.
		StatsManager.Instance.SessionStart();
		StatsManager.Instance.SessionStart();
		Assert.Equal(1, user.GetResource("Sessions").Count);

		// One second past the timeout counts as a new session, and eight days since the last play
		// is a reactivation, which resets the five-day streak to 0.
		user.Stats.LastPossibleSessionEnd = DateTime.UtcNow.AddSeconds(-StatsManager.SESSION_TIMEOUT - 1);
		user.Stats.LastPlayed = DateTime.UtcNow.AddDays(-8);
		user.GetResource("Concurrent_Days_Played").Count = 5;
		StatsManager.Instance.SessionStart();
		Assert.Equal(2, user.GetResource("Sessions").Count);
		Assert.Equal(0, user.GetResource("Concurrent_Days_Played").Count);
		Assert.Equal(1, RocketAmplitude.Instance.Events.Count(e => e == "reactivate"));
		// One startSessionPlayerInfo per counted session: two sessions, two events, while the
		// repeated start sent none.
		Assert.Equal(2, RocketAmplitude.Instance.Events.Count(e => e == "startSessionPlayerInfo"));
	}

	[Fact]
	public void PushRewardsNeedTheirWindowVariantPlatformAndVersionAndAreCollectedOnce()
	{
		User user = NewPlayer();
		// The push experiment is pinned to variant 2, so pushes for variant 2 or -1 match and a
		// push for 1 does not.
		UserManager.Instance.SetExperimentValues(new List<Experiment> { new Experiment { Name = PushHandler.PUSH_EXPERIMENT, Type = "NotSplit", Value = 2 } });
		DateTime now = DateTime.UtcNow;
		// starts and expires are hours from now; every push offers 100 Credits.
		Func<bool, double, double, int, string, string, bool> eligible = (active, starts, expires, variant, platform, version) =>
			new PushData("p1", active, "Credits", 100, now.AddHours(starts), now.AddHours(expires), variant, platform, version).IsUserEligible(user);

		Assert.True(eligible(true, -1, 1, 2, "Android", PlatformConstants.GAME_VERSION));
		// A variant of -1 and an empty platform and version put no limit on the push.
		Assert.True(eligible(true, -1, 1, -1, "", ""));
		Assert.False(eligible(false, -1, 1, 2, "", ""));
		Assert.False(eligible(true, 1, 2, 2, "", ""));
		Assert.False(eligible(true, -2, -1, 2, "", ""));
		Assert.False(eligible(true, -1, 1, 1, "", ""));
		// The platform must match the running one: Android passes above and ios fails here.
		Assert.False(eligible(true, -1, 1, 2, "ios", ""));
		Assert.False(eligible(true, -1, 1, 2, "", "0.9.0"));
		// After the FLAG_PREFIX flag for p1 is set, the push that passed above is refused.
		user.SetFlag(PushData.FLAG_PREFIX + "p1");
		Assert.False(eligible(true, -1, 1, 2, "", ""));
		// A zero amount gives no Reward.
		Assert.Null(new PushData("p2", true, "Credits", 0, now, now, -1, "", "").Reward);
	}

	[Fact]
	public void SupportMailGoesToVipSupportFromEmeraldAndTagsPaymentProblems()
	{
		User user = NewPlayer();
		// 40000 points are expected to reach the tier that sends mail to the VIP address.
		user.AddVIPPoints(40000, "test");
		user.Stats.PayerStatus = true;
		UserManager.Instance.InvokeSupportEmail("PaymentFailure", new PurchaseFailedPayload { PackageName = "credits_1" });
		string url = Assert.Single(EngineHost.OpenedUrls);
		Assert.StartsWith("mailto:" + PlatformConstants.SUPPORT_EMAIL_VIP + "?subject=In%20Game%20Support%20Request%20-%20PaymentFailure", url);
		Assert.Contains("CalreTro_Purchase_Support_DO_NOT_DELETE", url);
		Assert.Contains("adbdb696ps++", url);
		string data = Encoding.UTF8.GetString(Convert.FromBase64String(url.Split("%0D%0A").Reverse().Skip(2).First()));
		// For a payment failure the package comes first in the data, ahead of general fields such
		// as PayerStatus.
		Assert.StartsWith("Payment Package:credits_1----", data);
		Assert.Contains("PayerStatus:True----", data);
	}
}
