using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Common;
using Engine;
using UnityEngine;
using Xunit;

/// <summary>
/// The framework's rules: config files (gzip, BOM, versions), experiment variants from the user id hash,
/// the start-up pipeline's order, SlotLogic charging spins and moving to the free-spin machine and back.
/// </summary>
public class FrameworkRulesTests
{
	public FrameworkRulesTests()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "src", "Assets", "Resources")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		EngineHost.ResourcesPath = Path.Combine(dir, "src", "Assets", "Resources");
		GameConfig.Instance.LoadConfig(new MemoryStream(Resources.Load<TextAsset>("Game").bytes));
	}

	// As SimpleMachineRoot loads a machine's configs.
	private static MachineConfig LoadMachineConfig(string name)
	{
		var stream = new MemoryStream(Resources.Load<TextAsset>(name).bytes);
		string type = MachineConfig.PeekType(stream);
		stream.Position = 0;
		return string.IsNullOrEmpty(type) ? new SlotConfig(stream) : MachineConfig.CreateBonusConfigBasedOnType(type, stream);
	}

	[Fact]
	public void SlotLogicChargesSpinsAndMovesThroughTheWheelBonusToFreeSpinsAndBack()
	{
		var user = new User();
		user.EnsureSetup("framework-test");
		user.SetupNewUser(true);
		user.Credits = 1e9;
		user.SetResource("AchievementComplete_TempleGatesSpins500", 1); // the trial's reward is not a spin's win
		UserManager.Instance.User = user;

		var root = new GameObject("TempleGatesMachine").AddComponent<SimpleMachineRoot>();
		root.CFStateContainer = new CrossFeatureStateContainer();
		var logic = new SlotLogic(root, (SlotConfig)LoadMachineConfig("TempleGates_config"), new List<MachineConfig>
		{
			LoadMachineConfig("TempleGates_freespin_config"),
			LoadMachineConfig("TempleGates_wheel_config"),
			LoadMachineConfig("TempleGates_pick_config")
		});
		ISlotMachine freeSpinMachine = logic.SecondaryMachines[0];
		ISlotMachine wheel = logic.SecondaryMachines[1];
		string freeSpins = freeSpinMachine.GetBetResourceName();

		double announced = 0;
		logic.OnBetChange += (previous, next, canDecrease, canIncrease) => announced = next;
		double bet = logic.AdjustBet(-1, 0, true);
		Assert.Equal(bet, user.BetAmount);
		Assert.Equal(bet, announced);
		Assert.True(logic.AdjustBet(1, 0, true) >= bet);
		Assert.Equal(announced, user.BetAmount);
		Assert.Equal(bet, logic.AdjustBet(-1, 0, true));

		// Primary spins cost the bet and pay their credit wins; a won bonus plays once and hands on.
		SlotRandom.Seed(11);
		FeatureActionResult result = null;
		for (int i = 0; i < 20000 && (result == null || result.ChangedMachine != freeSpinMachine); i++)
		{
			Assert.True(logic.CanSpin());
			Assert.False(logic.IsInFreeSpin());
			double credits = user.Credits;
			ISlotMachine spun = logic.CurrentMachine;
			result = logic.Spin();

			Assert.Same(spun, result.PreviousMachine);
			if (spun == logic.PrimaryMachine)
			{
				Assert.Equal(-bet, result.Spin.Result.SpinCost.Count);
				Assert.Equal(credits - bet + result.Spin.AllWinnings().SumResource("Credits"), user.Credits, 3);
			}
			else
			{
				Assert.Equal(0, user.GetResource(spun.GetBetResourceName()).Count);
				Assert.NotNull(result.ChangedMachine);
			}

			if (result.ChangedMachine != null && result.ChangedMachine != logic.PrimaryMachine)
			{
				Assert.True(user.GetResource(result.ChangedMachine.GetBetResourceName()).Count > 0);
			}
		}

		// Free spins come from the wheel bonus and play on the free-spin machine.
		Assert.Same(wheel, result.PreviousMachine);
		Assert.Same(freeSpinMachine, logic.CurrentMachine);
		Assert.True(logic.IsInFreeSpin());

		int spins = 0;
		while (logic.IsInFreeSpin())
		{
			double credits = user.Credits;
			double left = user.GetResource(freeSpins).Count;
			result = logic.Spin();
			spins++;

			Assert.Same(freeSpinMachine, result.PreviousMachine);
			Assert.False(result.IsPrimaryMachine);
			Assert.Equal(credits + result.Spin.AllWinnings().SumResource("Credits"), user.Credits, 3);
			Assert.Equal(left - 1 + result.Spin.AllWinnings().SumResource(freeSpins), user.GetResource(freeSpins).Count);
			Assert.True(spins < 1000);
		}

		Assert.True(spins >= 8);
		Assert.Same(logic.PrimaryMachine, result.ChangedMachine);
		Assert.Same(logic.PrimaryMachine, logic.CurrentMachine);
		Assert.Equal(0, user.GetResource(freeSpins).Count);
	}

	[Fact]
	public void CompressedWebConfigIsUnzippedKeptOnDiskAndWinsWhenNewer()
	{
		string dir = Path.Combine(Path.GetTempPath(), "framework-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string previousDataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		try
		{
			string served = Path.Combine(dir, "served.gz");
			using (var gzip = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(File.Create(served)))
			{
				byte[] json = new byte[] { 0xEF, 0xBB, 0xBF }.Concat(System.Text.Encoding.UTF8.GetBytes("{\"FileVersion\": 7, \"Sales\": [1, 2]}")).ToArray();
				gzip.Write(json, 0, json.Length);
			}

			var www = new WWW("file://" + served);
			while (!www.isDone)
			{
				System.Threading.Thread.Sleep(5);
			}

			Dictionary<string, object> web = Util.LoadCompressedConfigObjectFromWeb(www, "TestConfig.txt");
			Assert.Equal(7, Util.GetVersionFromObject(web));
			Assert.Equal(2, ((List<object>)web["Sales"]).Count);

			Dictionary<string, object> disk = Util.LoadDeserializedConfigObjectFromDisk("TestConfig.txt");
			Assert.Equal(7, Util.GetVersionFromObject(disk));
			Assert.True(Util.IsNewerVersionThan(disk, new Dictionary<string, object> { { "FileVersion", 6L } }));
			Assert.False(Util.IsNewerVersionThan(disk, new Dictionary<string, object> { { "FileVersion", 7L } }));
			Assert.Null(Util.LoadDeserializedConfigObjectFromDisk("Missing.txt"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", previousDataDir);
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void ExperimentVariantIsTheUserHashModuloTheVariantCount()
	{
		byte[] hash = Util.HashString("player-17" + "BetSizes" + "salt");
		Assert.Equal(16, hash.Length);
		Assert.Equal((uint)(new BigInteger(hash, isUnsigned: true, isBigEndian: true) % 7), Util.ModBytes(hash, 7));

		var salted = new Experiment { Name = "BetSizes", Type = "Split", Value = 7, Salt = "salt" };
		Assert.Equal((int)Util.ModBytes(hash, 7), UserManager.CalculateVariant(salted, "player-17"));

		var experiment = new Experiment { Name = "LobbyLayout", Type = "Split", Value = 4 };
		var counts = new int[4];
		for (int i = 0; i < 2000; i++)
		{
			int variant = UserManager.CalculateVariant(experiment, "user" + i);
			Assert.Equal(variant, UserManager.CalculateVariant(experiment, "user" + i));
			counts[variant]++;
		}

		// Every variant gets a fair share of the players (500 expected each).
		Assert.All(counts, c => Assert.InRange(c, 400, 600));
		Assert.Equal((int)Util.ModBytes(Util.HashString("user5" + "LobbyLayout"), 4), UserManager.CalculateVariant(experiment, "user5"));
	}

	private class DeferredStep : IInitStep
	{
		public DeferredStep(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public Action Finish { get; private set; }

		public void Run(Action onComplete)
		{
			Finish = onComplete;
		}
	}

	[Fact]
	public void PipelineRunsEachStepAfterItsDependenciesAndReportsEveryCompletion()
	{
		var ran = new List<string>();
		IInitStep config = InitLambda.Action("Config", () => ran.Add("Config"));
		var user = new DeferredStep("User");
		IInitStep bundles = InitLambda.Action("Bundles", () => ran.Add("Bundles"));
		IInitStep remote = InitLambda.Action("Remote", () => ran.Add("Remote"));
		IInitStep finalize = InitLambda.Action("Finalize", () => ran.Add("Finalize"));
		IInitStep cards = InitLambda.Action("Cards", () => ran.Add("Cards"));

		InitPipeline pipeline = InitPipeline.Create(graph =>
		{
			graph.AddItem(config);
			graph.AddItem(user).DependsOn(config);
			graph.AddItem(bundles).DependsOn(user);
			graph.AddItem(remote).DependsOn(user);
			graph.AddItem(finalize).DependsOn(bundles, remote);
			graph.AddItem(cards);
		});

		var reports = new List<PipelineStatusArgs>();
		pipeline.OnStepCompleted += (sender, e) => reports.Add(e);
		pipeline.Run();

		// The user step has started but not finished: nothing that needs it has run.
		Assert.Equal(new[] { "Config", "Cards" }, ran);
		Assert.NotNull(user.Finish);
		Assert.Equal(new[] { "Config", "Cards" }, reports.Select(r => r.CompletedStepName));

		user.Finish();

		Assert.Equal(new[] { "Config", "Cards", "Bundles", "Remote", "Finalize" }, ran);
		Assert.Equal(new[] { "Config", "Cards", "User", "Bundles", "Remote", "Finalize" }, reports.Select(r => r.CompletedStepName));
		Assert.Equal(Enumerable.Range(1, 6), reports.Select(r => r.CompletedSteps));
		Assert.All(reports, r => Assert.Equal(6, r.TotalSteps));
	}
}
