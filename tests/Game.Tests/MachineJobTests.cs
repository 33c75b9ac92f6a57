using System;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

// Jobs C1-C12: playing a slot machine.
public class MachineJobTests
{
	// Boots to the lobby and loads the machine scene as a lobby card does (a LoadTarget, then "SlotLoader").
	static SimpleMachineRoot EnterMachine(string name)
	{
		GameHost.BootToLobby();
		LoadTarget target = new GameObject("LoadTarget").AddComponent<LoadTarget>();
		target.MachineName = name;
		target.LoadType = "Local";
		Util.LoadSlotLevel(name);
		SimpleMachineRoot root = null;
		if (!EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null && root.Logic != null, 300))
		{
			throw new InvalidOperationException("machine not loaded: " + string.Join("\n", EngineHost.Errors));
		}
		EngineHost.RunFrames(30);
		// the player dismisses what opened on entering (the challenge of the day)
		root.UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(30);
		return root;
	}

	// A click on the spin button, then a second one that stops the reels at once (the game's quick stop), and
	// the frames until the machine is idle again.
	static Spin SpinAndWait(SimpleMachineRoot root)
	{
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000), "the spin did not end");
		return root.MainMachineView.LastSpinResult.Spin;
	}

	[Fact]
	public void SpinChargesTheBetStopsOnTheResultPaysAndSaves()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		BaseMachineSpecificUI hud = root.UI.CurrentSlotMachineUI;
		double before = user.Credits;
		double bet = user.BetAmount;

		SlotRandom.Seed(35);
		Spin spin = SpinAndWait(root);

		double won = spin.GetCreditsAwarded();
		Assert.True(won > 0);
		Assert.Equal(before - bet + won, user.Credits);
		for (int reel = 0; reel < 3; reel++)
		{
			for (int row = 0; row < 3; row++)
			{
				Assert.Equal(spin.Result.MachineSymbols[reel][row].Name, root.MainMachineView.GetSymbol(reel, row).Name);
			}
		}
		Assert.True(root.MainMachineView.Paylines.Lines[0].activeSelf);
		Assert.Equal(Util.CreditFormat(won), hud.WinDisplay.text);
		Assert.Equal(Util.CreditFormat(user.Credits), hud.CreditDisplay.text);

		double saved = user.Credits;
		GameHost.BootToLobby(newDataDir: false);
		Assert.Equal(saved, UserManager.Instance.User.Credits);
	}

	[Fact]
	public void TooFewCreditsOpenTheOutOfCreditsDialogAndHoldingSpinAutospins()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		root.UI.UISpin_Down();
		Assert.True(EngineHost.RunUntil(() => user.GetResource("ClassicSevens_AutoSpinCountSession").Count >= 2, 30000), "no autospin");
		root.UI.UISpin_Up();
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000));
		double autospins = user.GetResource("ClassicSevens_AutoSpinCountSession").Count;
		EngineHost.RunFrames(90);
		Assert.Equal(autospins, user.GetResource("ClassicSevens_AutoSpinCountSession").Count);
		Assert.Equal(1, user.GetResource("ClassicSevens_ManualSpinCountSession").Count);

		user.Credits = user.BetAmount - 1;
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		Assert.Contains(root.UI.DialogManager.GetCurrentDialogs(), d => d is OutOfCreditsDialogV2);
		Assert.Equal(user.BetAmount - 1, user.Credits);
	}

	[Fact]
	public void BetButtonsStepThroughTheLevelsBetsAndShowTheBet()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		BaseMachineSpecificUI hud = root.UI.CurrentSlotMachineUI;
		double[] bets = root.Logic.PrimaryMachine.GetBetsForLevel(user.Level.LevelNum).Select(b => b.BetAmount).ToArray();
		GameHost.Click("BetSubtractButton");
		GameHost.Click("BetSubtractButton");
		Assert.Equal(bets[0], user.BetAmount);
		GameHost.Click("BetAddButton");
		Assert.Equal(bets[1], user.BetAmount);
		Assert.Equal(Util.CreditFormat(bets[1]), hud.BetDisplay.text);
		for (int i = 0; i < bets.Length + 1; i++)
		{
			GameHost.Click("BetAddButton");
		}
		Assert.Equal(bets[bets.Length - 1], user.BetAmount);
		GameHost.Click("BetSubtractButton");
		Assert.Equal(bets[bets.Length - 2], user.BetAmount);
		Assert.Equal(Util.CreditFormat(bets[bets.Length - 2]), hud.BetDisplay.text);

		root.UI.UIMaxBet();
		Assert.Equal(bets[bets.Length - 1], user.BetAmount);
		Assert.Equal(Util.CreditFormat(bets[bets.Length - 1]), hud.BetDisplay.text);
	}

	[Fact]
	public void GatesStartTheWheelThenFreeSpinsCountDownPayAndReturn()
	{
		SimpleMachineRoot root = EnterMachine("TempleGates");
		User user = UserManager.Instance.User;
		HypeMachine freeSpins = (HypeMachine)root.SecondaryMachines[0].View;
		SlotRandom.Seed(5);
		SpinAndWait(root);
		Assert.Equal("TempleGatesWheel", root.Logic.CurrentMachine.GetBetResourceName());
		double credits = user.Credits;
		int level = user.HighestGrantedLevel;

		Assert.True(EngineHost.RunUntil(() => root.Logic.IsInFreeSpin() && freeSpins.gameObject.activeSelf, 3000), "no free spins");
		Assert.False(root.MainMachineView.gameObject.activeSelf);
		Assert.Equal("8", freeSpins.FreeSpinCounterText.text);
		int spins = 0;
		double paid = 0;
		Spin seen = null;
		Assert.True(EngineHost.RunUntil(() =>
		{
			Spin spin = freeSpins.LastSpinResult == null ? null : freeSpins.LastSpinResult.Spin;
			if (spin != seen)
			{
				seen = spin;
				spins++;
				paid += spin.GetCreditsAwarded();
				Assert.Equal(0, spin.Result.SpinCost.Name == "Credits" ? spin.Result.SpinCost.Count : 0);
			}
			return root.MainMachineView.gameObject.activeSelf && freeSpins.CanSpin();
		}, 100000), "the free spins did not end");

		Assert.True(spins >= 8);
		Assert.Equal(0, user.GetResource("TempleGatesFreeSpins").Count);
		Assert.Same(root.Logic.PrimaryMachine, root.Logic.CurrentMachine);
		double levelUps = GameConfig.Instance.Levels.Where(l => l.LevelNum > level && l.LevelNum <= user.HighestGrantedLevel).Sum(l => l.CreditGrant);
		Assert.Equal(credits + paid + levelUps, user.Credits, 3);
		Assert.False(freeSpins.gameObject.activeSelf);
		Assert.True(root.UI.CurrentSlotMachineUI.gameObject.activeInHierarchy);
	}

	[Fact]
	public void ExpFromASpinLevelsUpShowsTheToasterAndGrantsCreditsAndARocketCard()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		Level tenth = GameConfig.Instance.Levels.First(l => l.LevelNum == 10);
		user.Exp = tenth.RequiredExp - 1;
		user.HighestGrantedLevel = 9;
		user.UpdateLevel();
		double credits = user.Credits;

		Spin spin = SpinAndWait(root);

		EngineHost.RunFrames(60);
		Assert.Equal(10, user.Level.LevelNum);
		Assert.Equal(credits - spin.BetAmount + spin.GetCreditsAwarded() + tenth.CreditGrant, user.Credits);
		LevelUpV3Dialog toaster = UnityEngine.Object.FindObjectOfType<LevelUpV3Dialog>();
		Assert.Equal(tenth.CreditGrant.ToString(), toaster.RewardTextMiddle.text);
		Assert.Contains(root.UI.DialogManager.GetCurrentDialogs().Concat(root.UI.DialogManager.GetQueuedDialogs()), d => d is RocketCardGrantDialog);
	}

	[Fact]
	public void MenuHelpAndPaytableOpenAndTheMapGoesBackToTheLobby()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		DialogManager dialogs = root.UI.DialogManager;
		GameHost.Click(EngineHost.Find("MenuButton") != null ? "MenuButton" : "MenuButtonSM");
		EngineHost.RunFrames(5);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is MenuDialog);

		GameHost.Click("HelpButton");
		EngineHost.RunFrames(5);
		Assert.DoesNotContain(dialogs.GetCurrentDialogs(), d => d is MenuDialog);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is IndividualMachineInfoDialog);
		Assert.Equal("200", EngineHost.Find("Seven_3").GetComponent<tk2dTextMesh>().text);
		GameHost.Click("ClassicSevens_reward(Clone)/PlayButton");
		EngineHost.RunFrames(30);
		Assert.Empty(dialogs.GetCurrentDialogs());
		Assert.Equal(ModalMode.Off, root.UI.Modal);

		GameHost.Click("InfoButton");
		EngineHost.RunFrames(5);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is IndividualMachineInfoDialog);
		GameHost.Click("ClassicSevens_reward(Clone)/PlayButton");
		EngineHost.RunFrames(30);

		GameHost.Click(EngineHost.Find("MenuButton") != null ? "MenuButton" : "MenuButtonSM");
		EngineHost.RunFrames(5);
		GameHost.Click("MapButton");
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 300), "not back in the lobby");
		EngineHost.RunFrames(30);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<UILogic>().CurrentSlotMachineUI);
	}

	[Fact]
	public void ThreeBonusSymbolsStartTheHiLoGameWhichPaysTheStepReached()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		SimpleHiLoMachine view = (SimpleHiLoMachine)root.SecondaryMachines[0].View;
		HiLoBonusMachine hiLo = (HiLoBonusMachine)root.Logic.SecondaryMachines[0];
		SlotRandom.Seed(305);
		SpinAndWait(root);
		Assert.True(view.gameObject.activeSelf);
		Assert.False(root.MainMachineView.gameObject.activeSelf);
		Assert.False(root.UI.CurrentSlotMachineUI.gameObject.activeSelf);
		Assert.True(EngineHost.RunUntil(() => user.GetResource("ClassicSevensBonus").Count == 0, 300), "the bonus machine was not played");
		double credits = user.Credits;

		int guesses = 0;
		while (view.gameObject.activeSelf && guesses < 10)
		{
			GameHost.Click(guesses % 2 == 0 ? "HiButton" : "LoButton");
			guesses++;
			EngineHost.RunFrames(90);
		}

		double reward = hiLo.GetReward(guesses - 1, user.BetAmount);
		Assert.True(reward > 0);
		Assert.Equal(credits + reward, user.Credits);
		Assert.True(root.MainMachineView.gameObject.activeSelf);
		Assert.True(root.UI.CurrentSlotMachineUI.gameObject.activeSelf);
		Assert.Equal(Util.CreditFormat(reward), root.UI.CurrentSlotMachineUI.WinDisplay.text);
	}

	[Fact]
	public void FourMasksStartTheTimedPickThenThePickNBonusAndBothPay()
	{
		SimpleMachineRoot root = EnterMachine("TempleGates");
		User user = UserManager.Instance.User;
		SimpleTimedPickMachine pick = (SimpleTimedPickMachine)root.SecondaryMachines[2].View;
		SimplePickNMachineView pickN = (SimplePickNMachineView)root.SecondaryMachines[3].View;
		SlotRandom.Seed(1081);
		SpinAndWait(root);
		Assert.True(pick.gameObject.activeSelf);
		Assert.Equal(1, user.GetResource("TempleGatesPickN").Count);
		double credits = user.Credits;
		double bet = user.BetAmount;

		int picked = 0;
		Assert.True(EngineHost.RunUntil(() =>
		{
			GameObject target = EngineHost.Find("Pickable(Clone)");
			if (target != null && target.GetComponent<tk2dUIItem>().enabled)
			{
				target.GetComponent<tk2dUIItem>().SimulateClick();
				picked++;
			}
			return root.MainMachineView.gameObject.activeSelf && pick.CanSpin();
		}, 200000), "the timed pick did not end");
		Assert.Equal(pick.TotalToSpawn, picked);
		double won = user.Credits - credits;
		Assert.Contains(won / bet, ((TimedPickBonusMachine)root.Logic.SecondaryMachines[2]).Config.PossibleTotalMultipliers.Select(m => m.Count));

		GameHost.Click("SpinButton");
		Assert.True(pickN.gameObject.activeSelf);
		Spin spin = root.SecondaryMachines[3].View is SimplePickNMachineView ? null : null;
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.gameObject.activeSelf && pickN.CanSpin(), 3000), "the pick-N bonus did not end");
		PickNConfig config = (PickNConfig)root.SecondaryMachines[3].Config;
		Assert.Equal(config.NumPicks, pickN.Items.Count(i => i.Selected.activeSelf));
		Assert.Equal(0, user.GetResource("TempleGatesPickN").Count);
		Assert.True(user.Credits > credits + won);
		Assert.Same(root.Logic.PrimaryMachine, root.Logic.CurrentMachine);
	}

	[Fact]
	public void Explore()
	{
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		user.Credits = 1e9;
		var cfg = new SlotConfig(new System.IO.MemoryStream(Resources.Load<TextAsset>("TempleGates_config").bytes));
		cfg.SymbolVariants.SetVariant(0); cfg.LayoutVariants.SetVariant(0); cfg.AnticipationVariant.SetVariant(0); cfg.MechanicWeightVariants.SetVariant(0); cfg.SuperSymbolVariants.SetVariant(0); cfg.PayoutVariants.SetVariant(0); if (cfg.HypeVariant != null) cfg.HypeVariant.SetVariant(0);
		var m = cfg.CreateMachine(new CrossFeatureStateContainer());
		int found = 0;
		for (int seed = 1; seed <= 200000 && found < 3; seed++)
		{
			SlotRandom.Seed(seed);
			var spin = m.Spin(500, user, new SpinOptions());
			string w = string.Join(",", spin.Result.Winnings.Select(x => x.Payout.Key));
			string mech = string.Join(",", spin.Result.DisplayMechanics.Select(x => x.GetType().Name).Where(n => n != "ChainsDisplayMechanic"));
			bool shift = spin.Result.PositionShifts.Any(x => x != 0);
			bool flush = spin.Result.FlushVFXResults != null && spin.Result.FlushVFXResults.Count > 0;
			string hype = spin.Result.HypeHint == null ? "" : "hype";
			if (w.Contains("PickN")) found++;
			if (w.Contains("PickN"))
				Console.WriteLine("seed " + seed + " " + w + " mech " + mech + " shift " + shift + " flush " + flush + " " + hype);
		}
	}
}
