using System;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs D1-D4: the legacy machine (GameLogic) and its bonus games, multi-slot mode, achievements.
public class LegacyJobTests
{
	// Seeds whose first LegacySevens spin lands three scatters (8 free spins) / three bonus symbols.
	const int FreeSpinSeed = 651;
	const int BonusSeed = 289;
	// Seed whose first multi-slot spin pays on two of the three machines.
	const int MultiWinSeed = 35;
	// Seeds whose Temple Gates spins win no bonus / whose LegacyMegaWheel spin shows two of a kind of an element's symbol.
	const int TrialSeed = 1;
	const int ElementSeed = 1;

	static User User
	{
		get { return UserManager.Instance.User; }
	}

	static BaseState State
	{
		get { return GameStateMachine.Instance.CurrentState; }
	}

	// Opens a machine with its lobby card (or as the card does, for a card not on the lobby's first page or still
	// locked); the player dismisses the dialogs the lobby and the machine open.
	static GameLogic Enter(string machine, bool byCard = false)
	{
		if (byCard)
		{
			GameHost.Click(machine + "LobbyCard(Clone)");
		}
		else
		{
			GameLogic.JumpToMachine(machine, "Local", GameLogic.IsHighRoller(machine));
		}
		GameLogic game = null;
		// game is set inside the condition; the wait needs both the machine object and the playing
		// state within 300 frames.
		Assert.True(EngineHost.RunUntil(() => (game = Object.FindObjectOfType<GameLogic>()) != null && State is PlayingGameState, 300), string.Join("\n", EngineHost.Errors));
		// Lets the entry dialogs open before they are closed.
		EngineHost.RunFrames(30);
		game.UI.DialogManager.CloseAllDialogs();
		return game;
	}

	static void RunUntil(Func<bool> done, int frames = 1500)
	{
		Assert.True(EngineHost.RunUntil(done, frames), EngineHost.DumpScreen() + string.Join("\n", EngineHost.Errors));
	}

	// Spins a machine whose spin starts a bonus, plays the bonus screen with its own buttons until the game is back
	// on the main screen; returns the bonus state machine that played it.
	static BonusStateMachine PlayBonus(GameLogic game)
	{
		GameHost.Click("SpinButton");
		// The bonus screen waits on TouchToBegin before the bonus state starts.
		RunUntil(() => EngineHost.Find("TouchToBegin") != null);
		GameHost.Click("TouchToBegin");
		RunUntil(() => State is BonusGameState);
		// The main machine's spin button is gone while the bonus plays.
		Assert.Null(EngineHost.Find("ClassicMachineSpecificUI(Clone)/SpinButton"));
		BonusStateMachine bonus = (BonusStateMachine)game.CurrentScreenStateMachine;
		// Each step clicks every button on the bonus screen, so the choices made are arbitrary;
		// 200 steps of up to 30 frames bound the run.
		for (int step = 0; State is BonusGameState; step++)
		{
			Assert.True(step < 200, "the bonus did not end\n" + EngineHost.DumpScreen());
			foreach (tk2dUIItem item in game.CurrentScreen.GetComponentsInChildren<tk2dUIItem>())
			{
				item.SimulateClick();
			}
			EngineHost.RunUntil(() => !(State is BonusGameState), 30);
		}
		RunUntil(() => State is PlayingGameState && game.CurrentScreen == game.MainSlot);
		return bonus;
	}

	// The main spin that started free spins or a bonus ends after them: it pays the spin's own wins plus the
	// feature's total (a BonusWinning) and the grant of a level it reached, and the HUD shows the new balance.
	static void AssertSpinPaid(GameLogic game, double creditsBefore, double bet, int levelBefore)
	{
		SlotMachineView main = (SlotMachineView)game.MainSlot;
		Spin spin = ((SlotsStateMachine)main.GetStateMachine()).LastSpin;
		Assert.Contains(spin.Result.Winnings, w => w is BonusWinning);
		// The HUD rolls up, so the balance is checked only once the display has caught up.
		RunUntil(() => EngineHost.Find("CreditDisplay").GetComponent<tk2dTextMesh>().text == Util.CreditFormat(User.Credits), 300);
		// Only the grant of the level reached counts. For example, 10000 before, bet 100, 450
		// awarded and no level-up gives 10350.
		double grant = User.Level.LevelNum > levelBefore ? User.Level.CreditGrant : 0;
		Assert.Equal(creditsBefore - bet + spin.GetCreditsAwarded() + grant, User.Credits, 6);
		EngineHost.RunFrames(30);
	}

	[Fact]
	public void D1_LegacyMachineSpinsIntoFreeSpinsAndABonusAndBackToTheLobby()
	{
		GameHost.BootToLobby();
		GameLogic game = Enter("LegacySevens");
		Assert.Same(game.MainSlot, game.CurrentScreen);
		double bet = User.BetAmount;
		int level = User.Level.LevelNum;

		double credits = User.Credits;
		// Seeded right before the click so this spin draws from the seed.
		SlotRandom.Seed(FreeSpinSeed);
		GameHost.Click("SpinButton");
		RunUntil(() => EngineHost.Find("FreeSpinTransition/Option2") != null);
		// The 8 free spins are granted before the transition's option is picked.
		Assert.Equal(8, User.GetResource("FreeSpin").Count);
		GameHost.Click("FreeSpinTransition/Option2");
		RunUntil(() => State is FreeSpinGameState);
		Assert.Same(game.FreeSpinSlot, game.CurrentScreen);
		Assert.Contains(User.BuffManager.ActiveBuffs, b => b is FreeSpinMultiplierBuff);
		// 3000 frames for all 8 spins to play out; the count must then be back to 0.
		RunUntil(() => State is PlayingGameState, 3000);
		Assert.Equal(0, User.GetResource("FreeSpin").Count);
		AssertSpinPaid(game, credits, bet, level);

		credits = User.Credits;
		SlotRandom.Seed(BonusSeed);
		BonusStateMachine bonus = PlayBonus(game);
		Assert.IsType<PickRandomBonusMachine>(bonus.Machine);
		Assert.True(bonus.TotalWinnings > 0);
		Assert.Equal(0, User.GetResource("Bonus").Count);
		AssertSpinPaid(game, credits, bet, level);

		GameHost.Click("ClassicMachineSpecificUI(Clone)/LobbyButton");
		RunUntil(() => EngineHost.SceneName == "LobbyLoader" && State is LobbyGameState, 300);
		// Two frames let the machine's objects go before they are checked.
		EngineHost.RunFrames(2);
		Assert.Null(game.UI);
		Assert.Null(Object.FindObjectOfType<UILogic>().CurrentSlotMachineUI);
		Assert.Null(EngineHost.Find("ClassicMachineSpecificUI(Clone)"));
	}

	[Fact]
	public void D2_EachLegacyBonusGamePlaysToItsEndAndPays()
	{
		GameHost.BootToLobby();
		// a level-2 player: the max bet (500) qualifies for LegacySevens' progressive bonus
		User.Exp = 100;
		User.CheckLevelUp();
		var machines = new[]
		{
			Tuple.Create("LegacyDealNoDeal", typeof(DealNoDealBonusMachine)),
			Tuple.Create("LegacyMoneyBags", typeof(MoneyBagsBonusMachine)),
			Tuple.Create("LegacyFindPair", typeof(FindPairBonusMachine)),
			Tuple.Create("LegacyHiLo", typeof(HiLoBonusMachine)),
			Tuple.Create("LegacyWheel", typeof(WheelBonusMachine)),
			Tuple.Create("LegacyPachinko", typeof(PachinkoBonusMachine)),
			Tuple.Create("LegacyMegaWheel", typeof(MegaWheelBonusMachine)),
			Tuple.Create("LegacyTripleWheel", typeof(TripleWheelBonusMachine)),
			Tuple.Create("LegacySevens", typeof(PyramidProgressiveMachine)),
		};
		foreach (var machine in machines)
		{
			GameLogic game = Enter(machine.Item1);
			bool progressive = machine.Item2 == typeof(PyramidProgressiveMachine);
			if (progressive)
			{
				// Two raises reach the qualifying max bet. Only the progressive machine is seeded
				// here.
				GameHost.Click("BetAddButton");
				GameHost.Click("BetAddButton");
				Assert.True(game.IsQualifyingBet);
				SlotRandom.Seed(BonusSeed);
			}
			double credits = User.Credits;
			double bet = User.BetAmount;
			int level = User.Level.LevelNum;
			BonusStateMachine bonus = PlayBonus(game);
			Assert.IsType(machine.Item2, bonus.Machine);
			Assert.Same(progressive ? game.Progressive : game.Bonus, bonus.View);
			Assert.True(bonus.TotalWinnings > 0, machine.Item1);
			Assert.Equal(0, User.GetResource("Bonus").Count);
			AssertSpinPaid(game, credits, bet, level);

			// Back to the lobby so the next machine is entered from there.
			GameHost.Click("ClassicMachineSpecificUI(Clone)/LobbyButton");
			RunUntil(() => EngineHost.SceneName == "LobbyLoader" && State is LobbyGameState, 300);
		}
	}

	[Fact]
	public void D3_MultiSlotMachinesSpinTogetherOnOneBetAndPay()
	{
		GameHost.BootToLobby();
		GameHost.Click("ClassicMultiLobbyCard(Clone)");
		MultiSlotView view = null;
		RunUntil(() => (view = Object.FindObjectOfType<MultiSlotView>()) != null && view.UI != null, 300);
		Assert.Equal(Util.MULTI_SLOT_LOADER_SCENE, EngineHost.SceneName);
		// The multi-slot loader leaves no LoadTarget behind.
		Assert.Null(Object.FindObjectOfType<LoadTarget>());
		Assert.Equal(3, view.GameLogic.Machines.Count);
		Assert.All(view.MachineViews, m => Assert.NotNull(m.Machine));
		EngineHost.RunFrames(30);
		view.UI.DialogManager.CloseAllDialogs();

		double credits = User.Credits;
		double bet = User.BetAmount;
		// The bet display shows the bet of all three machines; for example, 100 each shows 300.
		Assert.Equal(Util.CreditFormat(3 * bet, decimals: Util.DecimalFormat.NoDecimals), Text("MultiMachineSpecificUI(Clone)/BetDisplay"));
		SlotRandom.Seed(MultiWinSeed);
		GameHost.Click("SpinButton");
		// The spin settles within the click. won = credits now - (credits before - 3 × bet), so
		// 10250 - (10000 - 300) = 550.
		double won = User.Credits - (credits - view.GameLogic.Machines.Count * bet);
		Assert.True(won > 0);
		tk2dTextMesh win = EngineHost.Find("MultiMachineSpecificUI(Clone)/WinDisplay").GetComponent<tk2dTextMesh>();
		tk2dTextMesh balance = EngineHost.Find("MultiMachineSpecificUI(Clone)/CreditDisplay").GetComponent<tk2dTextMesh>();
		RunUntil(() => win.text == Util.CreditFormat(won, decimals: Util.DecimalFormat.NoDecimals)
			&& balance.text == Util.CreditFormat(User.Credits, decimals: Util.DecimalFormat.NoDecimals), 600);

		// an instant balance stops a running roll-up, and a large drop shows at once
		BaseMachineSpecificUI hud = view.UI.CurrentSlotMachineUI;
		hud.UpdateCredits(User.Credits + bet, false, true);
		hud.UpdateCredits(User.Credits, true);
		EngineHost.RunFrames(60);
		// Sixty frames later the HUD still shows the instant value, so the roll-up did not resume.
		Assert.Equal(User.Credits, hud.Credits);
		// A drop this large shows without any frame run.
		hud.UpdateCredits(User.Credits - 300000);
		Assert.Equal(User.Credits - 300000, hud.Credits);
		// Puts the HUD back on the real balance.
		hud.UpdateCredits(User.Credits, true);

		// a Seven locks reels of its own machine only: with no reel locked before a spin, the three machines are charged
		bool locked = false;
		for (int i = 0; i < 12; i++)
		{
			EngineHost.RunFrames(180);
			// Read before the click. A spin with locked reels left is free; any other adds one
			// spin on each of the three machines.
			bool free = User.BuffManager.ActiveBuffs.OfType<LockedReelBuff>().Any(b => b.TurnsRemaining > 0);
			double spins = User.GetResource("ClassicSevens_SpinCount").Count;
			GameHost.Click("SpinButton");
			Assert.True(free || User.GetResource("ClassicSevens_SpinCount").Count == spins + 3, "round " + i);
			locked |= free;
		}
		// At least one of the 12 rounds must have run on locked reels.
		Assert.True(locked);
	}

	[Fact]
	public void D4_TrialsCompleteOncePayAndOpenTheNextGroupAndTheHighRollerMachinePaysElements()
	{
		GameHost.BootToLobby();
		// a level-3 player (Temple Gates opens) who has won its bonus 10 times: its first paid spin completes
		// "Gate Opener", the tenth "Temple Regular" (10 spins in the data) and with it group 1
		User.Exp = GameConfig.Instance.Levels.First(l => l.LevelNum == 3).RequiredExp;
		User.CheckLevelUp();
		User.GetResource("TempleGates_BonusWins").Count = 10;
		GameLogic.JumpToMachine("TempleGates", "Local", true);
		SimpleMachineRoot root = null;
		RunUntil(() => (root = Object.FindObjectOfType<SimpleMachineRoot>()) != null && root.Logic != null, 300);
		EngineHost.RunFrames(30);
		root.UI.DialogManager.CloseAllDialogs();
		double credits = User.Credits;
		int level = User.Level.LevelNum;
		SlotRandom.Seed(TrialSeed);
		for (int i = 0; i < 11; i++)
		{
			GameHost.Click("SpinButton");
			EngineHost.RunFrames(5);
			GameHost.Click("SpinButton");
			RunUntil(() => root.MainMachineView.CanSpin(), 3000);
			Spin spin = root.MainMachineView.LastSpinResult.Spin;
			Assert.DoesNotContain(spin.Result.Winnings, w => w.Payout.IsBonus);
			// The balance expected from the spin alone is its award minus its bet plus the grant
			// of a new level; what is left over is the achievement pay.
			credits += spin.GetCreditsAwarded() - spin.BetAmount + (User.Level.LevelNum > level ? User.Level.CreditGrant : 0);
			level = User.Level.LevelNum;
			// The first spin pays 50000 and the tenth 100000 + 250000; the others pay nothing.
			Assert.Equal(i == 0 ? 50000 : i == 9 ? 100000 + 250000 : 0, User.Credits - credits, 6);
			credits = User.Credits;
		}
		// Completed once, not again on the eleventh spin.
		Assert.Equal(1, User.GetResource("AchievementComplete_TempleGatesSpins500").Count);

		GameHost.Click("ClassicMachineSpecificUI(Clone)/LobbyButton");
		RunUntil(() => EngineHost.SceneName == "LobbyLoader", 300);
		GameLogic game = Enter("LegacyMegaWheel");
		AchievementDialog dialog = game.AchievementDialog;
		Assert.True(dialog.gameObject.activeInHierarchy);
		// Group 1 shows both tasks finished and its completed mark.
		Assert.Equal("achievement_task_finished", Sprite("Group1/Item1"));
		Assert.Equal("achievement_task_finished", Sprite("Group1/Item2"));
		Assert.True(dialog.Groups[0].CompletedUI.activeSelf);
		Assert.Equal("Lucky Sevens", Text("Group2/Item1/Title"));
		Assert.Equal("achievement_task_active", Sprite("Group2/Item1"));
		GameHost.Click("Group2/Item1");
		Shown("AchievementInfo(Clone)");
		// The Lucky Sevens task starts with nothing done.
		Assert.Equal("0 / 500", Text("AchievementInfo(Clone)/ProgressText"));
		GameHost.Click("AchievementInfo(Clone)/OkayButton");
		EngineHost.RunFrames(10);
		GameHost.Click("Group2/Item2");
		Shown("GenericDialog(Clone)");
		game.UI.DialogManager.CloseAllDialogs();

		// the rules (the machine's help) open over the dialog and give it back
		GameHost.Click("AchievementDialog(Clone)/RulesButton");
		// The rules hide the dialog; the rules panel's PlayButton brings it back.
		Assert.False(dialog.gameObject.activeSelf);
		Shown("LoadingPanel(Clone)");
		GameHost.Click("LoadingPanel(Clone)/PlayButton");
		Assert.True(dialog.gameObject.activeSelf);
		EngineHost.RunFrames(10);

		// the machine's paytable grants the elements (two Sevens, Bar2s or Bar1s); the HUD's button shows them
		GameHost.Click("AchievementDialog(Clone)/PlayButton");
		Assert.False(dialog.gameObject.activeSelf);
		SlotRandom.Seed(ElementSeed);
		PlayBonus(game);
		Spin elements = ((SlotsStateMachine)((SlotMachineView)game.MainSlot).GetStateMachine()).LastSpin;
		GameHost.Click("ClassicMachineSpecificUI(Clone)/AchievementButton");
		Assert.True(dialog.gameObject.activeSelf);
		foreach (string element in new[] { "Water", "Fire", "Lightning" })
		{
			// The new data folder starts with no elements, so each balance equals what this one
			// spin awarded.
			double won = elements.Result.Winnings.Where(w => w.Award != null && w.Award.Name == element).Sum(w => w.Award.Count);
			Assert.Equal(won, User.GetResource(element).Count);
			Assert.Equal(won.ToString(), Text("AchievementDialog(Clone)/" + element + "Text"));
		}
		// At least one element must have been won, or the loop above would pass on zeros.
		Assert.True(new[] { "Water", "Fire", "Lightning" }.Sum(e => User.GetResource(e).Count) > 0);
	}

	// Rules the legacy machine rests on: the bet ladder of the player's level (GameLogic.AdjustBet through the HUD's bet
	// buttons) and a spin without the credits for the bet, which does not spin.
	[Fact]
	public void LegacyBetStaysOnTheLevelsLadderAndASpinNeedsItsBet()
	{
		GameHost.BootToLobby();
		GameLogic game = Enter("LegacyHiLo", true);
		var bets = GameConfig.Instance.GetBetsForLevel(User.Level.LevelNum).Select(b => b.BetAmount).ToList();
		Assert.True(bets.Count > 1);
		// One click more than the ladder has steps reaches the bottom from any starting bet.
		for (int i = 0; i <= bets.Count; i++)
		{
			GameHost.Click("BetSubtractButton");
		}
		Assert.Equal(bets.First(), User.BetAmount);
		GameHost.Click("BetAddButton");
		Assert.Equal(bets[1], User.BetAmount);
		for (int i = 0; i <= bets.Count; i++)
		{
			GameHost.Click("BetAddButton");
		}
		Assert.Equal(bets.Last(), User.BetAmount);
		// The machine's bet follows the user's.
		Assert.Equal(bets.Last(), game.Bet);

		// One credit short of the bet: the spin must not take credits, grant a bonus or leave the
		// playing state.
		User.Credits = bets.Last() - 1;
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(60);
		Assert.Equal(bets.Last() - 1, User.Credits);
		Assert.Equal(0, User.GetResource("Bonus").Count);
		Assert.IsType<PlayingGameState>(State);
	}

	// Multi-slot rules: one spin needs the bet on every machine, the default bet follows the credits from level 5, and a
	// multi-slot machine without its config sends the player back to the lobby.
	[Fact]
	public void MultiSlotBetCoversEveryMachineAndAMissingMachineReturnsToTheLobby()
	{
		GameHost.BootToLobby();
		MultiMachineConfig config = new MultiMachineConfig { Name = "ClassicMulti", Machines = new System.Collections.Generic.List<string> { "ClassicSevens", "ClassicSevens", "ClassicSevens" } };
		// Three machines built straight from their Resources configs, without the loader scene.
		var machines = config.Machines.Select(m => new SingleLineSlotMachine(new SingleLineSlotConfig(new System.IO.MemoryStream(Resources.Load<TextAsset>(m + "_config_new").bytes)), null)).ToList();
		MultiGameLogic logic = new MultiGameLogic(config, machines, Object.FindObjectOfType<UILogic>());
		User.BetAmount = 100;
		// 250 is less than 3 × 100, so there is no spin; 300 covers it exactly.
		User.Credits = 250;
		Assert.False(logic.CanSpin());
		User.Credits = 300;
		Assert.True(logic.CanSpin());

		var levelOneBets = GameConfig.Instance.GetBetsForLevel(User.Level.LevelNum);
		Assert.Equal(levelOneBets[0].BetAmount, logic.GetDefaultBet());
		// Enough experience for level 5 or above.
		User.Exp = 100000;
		User.CheckLevelUp();
		Assert.True(User.Level.LevelNum >= 5);
		var bets = GameConfig.Instance.GetBetsForLevel(User.Level.LevelNum);
		// Credits are set to bets[2] / 0.06, so a 600 bet gives 10000 credits; the default bet
		// must then pick bets[2].
		User.Credits = bets[2].BetAmount / 0.06;
		Assert.Equal(bets[2].BetAmount, logic.GetDefaultBet());

		// An unknown multi-slot name sends the player back to the lobby within 60 frames.
		MultiSlotLoader.TargetMachine = "NoSuchMulti";
		Application.LoadLevel(Util.MULTI_SLOT_LOADER_SCENE);
		RunUntil(() => EngineHost.SceneName == "LobbyLoader", 60);
		Assert.Null(Object.FindObjectOfType<MultiSlotView>());
	}

	// An achievement's progress shows the user's count, capped at the achievement's count, and the full count once
	// the achievement is complete.
	[Fact]
	public void AchievementProgressIsCappedAndFullOnceComplete()
	{
		GameHost.BootToLobby();
		Engine.Config.Achievement achievement = GameConfig.Instance.Achievements.First(a => a.Name == "TempleGatesBonus10");
		AchievementInfoDialog info = Object.Instantiate(Resources.Load<AchievementInfoDialog>("AchievementInfo"));
		// 25 is above the achievement's 10, so the text caps at 10 / 10 and the bar is full.
		User.GetResource(achievement.GetResourceKey()).Count = 25;
		info.Build(achievement, User);
		Assert.Equal("10 / 10", info.ProgressText.text);
		Assert.Equal(1f, info.ProgressFill.ClipRect.width);

		// Nothing is counted but the completion key is set, so it still shows full.
		User.GetResource(achievement.GetResourceKey()).Count = 0;
		User.SetResource(achievement.GetCompletionKey(), 1);
		info.Build(achievement, User);
		Assert.Equal("10 / 10", info.ProgressText.text);
	}

	// Waits until a dialog shows and has started (its buttons are hooked in Start).
	static void Shown(string path)
	{
		RunUntil(() => EngineHost.Find(path) != null, 60);
		// Two frames so the dialog's Start has run.
		EngineHost.RunFrames(2);
	}

	static string Text(string path)
	{
		return EngineHost.Find(path).GetComponent<tk2dTextMesh>().text;
	}

	static string Sprite(string path)
	{
		return EngineHost.Find(path).GetComponent<tk2dSprite>().CurrentSprite.name;
	}
}
