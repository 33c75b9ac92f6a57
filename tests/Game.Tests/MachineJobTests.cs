/*
 * Tests slot machine play end to end by driving the game through its engine host. Each test boots
 * to the lobby and enters a machine through its lobby card. It seeds SlotRandom so the next spin
 * lands on the outcome its asserts expect, then clicks objects by name and runs frames until a
 * condition holds or a frame budget runs out. The helpers and tests share the singletons
 * UserManager.Instance.User and GameConfig.Instance, so credits, resources and levels are read
 * straight off the user and compared with what the spin result reports. The last test runs machine
 * logic with no scene, building its own user and machine from the config assets.
 */
using System;
using System.Linq;
using Engine;
using UnityEngine;
using Xunit;

// Jobs C1-C12: playing a slot machine.
public class MachineJobTests
{
	// Boots to the lobby and presses the machine's lobby card (it loads "SlotLoader").
	static SimpleMachineRoot EnterMachine(string name)
	{
		// Every entry starts with a lobby boot. The call in the first test that passes newDataDir:
		// false is the variant that reloads saved data.
		GameHost.BootToLobby();
		PressCard(name);
		SimpleMachineRoot root = null;
		// The assignment inside the lambda keeps the root it found, so it can be returned. Both
		// the root and its Logic must exist within 300 frames, or the engine's collected errors go
		// into the exception message.
		if (!EngineHost.RunUntil(() => (root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>()) != null && root.Logic != null, 300))
		{
			throw new InvalidOperationException("machine not loaded: " + string.Join("\n", EngineHost.Errors));
		}
		// Waiting first gives whatever opens on entering time to appear, so the close below
		// catches it. The second wait lets the close settle before the caller spins.
		EngineHost.RunFrames(30);
		// the player dismisses what opened on entering (the challenge of the day)
		root.UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(30);
		return root;
	}

	// The player presses the machine's lobby card, having reached the level that unlocks it.
	static void PressCard(string name)
	{
		User user = UserManager.Instance.User;
		// Single throws if the bundle config lists the name zero times or more than once, so a
		// misspelled machine name fails here.
		int level = user.LastBundleConfig.Bundles.Single(b => b.Name == name).Level;
		// A user already at or above the unlock level is left as is.
		if (user.Level.LevelNum < level)
		{
			// Levels is indexed from zero, so a card that unlocks at level 5 sets Exp to
			// Levels[4].RequiredExp. CheckLevelUp then raises the user to that level.
			user.Exp = GameConfig.Instance.Levels[level - 1].RequiredExp;
			user.CheckLevelUp();
		}
		// The card is found by its instantiated object name, for example
		// "ClassicSevensLobbyCard(Clone)".
		GameHost.Click(name + "LobbyCard(Clone)");
	}

	// A click on the spin button, then a second one that stops the reels at once (the game's quick stop), and
	// the frames until the machine is idle again.
	static Spin SpinAndWait(SimpleMachineRoot root)
	{
		GameHost.Click("SpinButton");
		// The five frames let the spin start before the second click, which then acts as a stop
		// rather than a new spin.
		EngineHost.RunFrames(5);
		GameHost.Click("SpinButton");
		// The machine counts as idle when the view's CanSpin is true; the wait allows 3000 frames.
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000), "the spin did not end: " + string.Join("\n", EngineHost.Errors));
		// The returned Spin is the one the view last displayed, so callers compare user state with
		// the same result the player saw.
		return root.MainMachineView.LastSpinResult.Spin;
	}

	// The reels show what the engine's spin landed on.
	static void AssertReelsShow(SimpleMachineRoot root, Spin spin)
	{
		for (int reel = 0; reel < root.MainMachineView.Reels.Count; reel++)
		{
			// Only rows 0 to 2 are compared, so this check assumes three visible rows on every
			// reel.
			for (int row = 0; row < 3; row++)
			{
				Assert.Equal(spin.Result.MachineSymbols[reel][row].Name, root.MainMachineView.GetSymbol(reel, row).Name);
			}
		}
	}

	// The credits the levels reached since grantedBefore gave (exp from spins levels the player up).
	static double LevelGrants(User user, int grantedBefore)
	{
		// Sums CreditGrant over levels with grantedBefore < LevelNum <= HighestGrantedLevel. For
		// example, grantedBefore 9 and HighestGrantedLevel 11 add the grants of levels 10 and 11.
		// When no new level was granted the sum is 0.
		return GameConfig.Instance.Levels.Where(l => l.LevelNum > grantedBefore && l.LevelNum <= user.HighestGrantedLevel).Sum(l => l.CreditGrant);
	}

	// Frames at Unity's pace (1/30 s of wall clock each), for what the game times by the clock (DateTime).
	static bool RunUntilInRealTime(Func<bool> condition, double seconds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		// The condition is checked first, so one that already holds returns true without running a
		// frame. The timeout is checked before each frame, giving about seconds × 30 frames at
		// most.
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
			{
				return false;
			}
			EngineHost.Frame();
			System.Threading.Thread.Sleep(33);
		}
		return true;
	}

	[Fact]
	public void SpinChargesStopsOnTheResultPaysHoldingAutospinsTooFewCreditsAskForMoreAndSaves()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		BaseMachineSpecificUI hud = root.UI.CurrentSlotMachineUI;
		double before = user.Credits;
		double bet = user.BetAmount;

		// With this seed the spin is expected to pay, as the asserts below require.
		SlotRandom.Seed(35);
		Spin spin = SpinAndWait(root);

		double won = spin.GetCreditsAwarded();
		Assert.True(won > 0);
		// Exact equality: credits after the spin equal the credits before, less the bet, plus the
		// award.
		Assert.Equal(before - bet + won, user.Credits);
		AssertReelsShow(root, spin);
		Assert.True(root.MainMachineView.Paylines.Lines[0].activeSelf);
		Assert.Equal(Util.CreditFormat(won), hud.WinDisplay.text);
		Assert.Equal(Util.CreditFormat(user.Credits), hud.CreditDisplay.text);

		double credits = user.Credits;
		// One credit short of the bet means the spin cannot be paid. The assert after the click
		// shows nothing was taken.
		user.Credits = user.BetAmount - 1;
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		// The dialog may be shown or still waiting in the queue, so both lists are searched.
		Assert.Contains(root.UI.DialogManager.GetCurrentDialogs().Concat(root.UI.DialogManager.GetQueuedDialogs()), d => d is OutOfCreditsDialogV2);
		Assert.Equal(user.BetAmount - 1, user.Credits);
		root.UI.DialogManager.CloseAllDialogs();
		// The real balance is restored so the autospin part can pay its bets.
		user.Credits = credits;

		tk2dUIItem spinButton = EngineHost.Find("SpinButton").GetComponent<tk2dUIItem>();
		// Pressing without releasing is the hold. The wait ends once the session's autospin count
		// reaches 2, with up to 30000 frames allowed.
		spinButton.SimulatePress();
		Assert.True(EngineHost.RunUntil(() => user.GetResource("ClassicSevens_AutoSpinCountSession").Count >= 2, 30000), "no autospin");
		spinButton.SimulateRelease();
		// After release, one click stops the autospins. The wait then lets the running spin
		// finish.
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000));
		double autospins = user.GetResource("ClassicSevens_AutoSpinCountSession").Count;
		// Ninety idle frames with an unchanged autospin count show that no further autospin
		// started.
		EngineHost.RunFrames(90);
		Assert.Equal(autospins, user.GetResource("ClassicSevens_AutoSpinCountSession").Count);
		// Manual and auto spins are counted as separate session resources. The manual count is
		// expected to be exactly 2.
		Assert.Equal(2, user.GetResource("ClassicSevens_ManualSpinCountSession").Count);

		double saved = user.Credits;
		// Rebooting on the same data dir reloads the saved user, whose credits must match those
		// held before the reboot.
		GameHost.BootToLobby(newDataDir: false);
		Assert.Equal(saved, UserManager.Instance.User.Credits);
	}

	[Fact]
	public void BetButtonsStepThroughTheLevelsBetsAndShowTheBet()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		BaseMachineSpecificUI hud = root.UI.CurrentSlotMachineUI;
		// These are the bets offered at the user's current level, from lowest to highest as the
		// asserts read them.
		double[] bets = root.Logic.PrimaryMachine.GetBetsForLevel(user.Level.LevelNum).Select(b => b.BetAmount).ToArray();
		GameHost.Click("BetSubtractButton");
		GameHost.Click("BetSubtractButton");
		// The asserts require two Subtract presses from the starting bet to end on the lowest bet.
		Assert.Equal(bets[0], user.BetAmount);
		GameHost.Click("BetAddButton");
		Assert.Equal(bets[1], user.BetAmount);
		Assert.Equal(Util.CreditFormat(bets[1]), hud.BetDisplay.text);
		// bets.Length + 1 presses overshoot the top. With 5 bets, starting at index 1, three
		// presses reach index 4 and the other three find nothing higher. Landing on the last bet
		// shows it stops at the top rather than wrapping.
		for (int i = 0; i < bets.Length + 1; i++)
		{
			GameHost.Click("BetAddButton");
		}
		Assert.Equal(bets[bets.Length - 1], user.BetAmount);
		GameHost.Click("BetSubtractButton");
		Assert.Equal(bets[bets.Length - 2], user.BetAmount);
		Assert.Equal(Util.CreditFormat(bets[bets.Length - 2]), hud.BetDisplay.text);

		// Max bet jumps straight to the highest bet and updates the display.
		root.UI.UIMaxBet();
		Assert.Equal(bets[bets.Length - 1], user.BetAmount);
		Assert.Equal(Util.CreditFormat(bets[bets.Length - 1]), hud.BetDisplay.text);
	}

	[Fact]
	public void GatesStartTheWheelThenFreeSpinsCountDownPayAndReturn()
	{
		SimpleMachineRoot root = EnterMachine("TempleGates");
		User user = UserManager.Instance.User;
		// In this machine the first secondary machine's view is the free-spin machine.
		HypeMachine freeSpins = (HypeMachine)root.SecondaryMachines[0].View;
		SlotRandom.Seed(5);
		SpinAndWait(root);
		// After this seeded spin the current machine takes the wheel's bet resource. This shows
		// the wheel has become the active machine.
		Assert.Equal("TempleGatesWheel", root.Logic.CurrentMachine.GetBetResourceName());
		// the wheel's own transition shows the wheel, not the timed pick
		Assert.True(root.SecondaryMachines[1].View.gameObject.activeSelf);
		Assert.False(root.SecondaryMachines[2].View.gameObject.activeSelf);
		// Credits and the granted level are captured here, before any free spin pays, for the sum
		// checked at the end.
		double credits = user.Credits;
		int level = user.HighestGrantedLevel;

		Assert.True(EngineHost.RunUntil(() => root.Logic.IsInFreeSpin() && freeSpins.gameObject.activeSelf, 3000), "no free spins");
		Assert.False(root.MainMachineView.gameObject.activeSelf);
		Assert.Equal("8", freeSpins.FreeSpinCounterText.text);
		int spins = 0;
		double paid = 0;
		Spin seen = null;
		// Each frame, the view's last Spin is compared by reference with the last one counted, so
		// each free spin is counted and paid once. The loop ends when the main view is back and
		// the free-spin view is idle.
		Assert.True(EngineHost.RunUntil(() =>
		{
			Spin spin = freeSpins.LastSpinResult == null ? null : freeSpins.LastSpinResult.Spin;
			if (spin != seen)
			{
				seen = spin;
				spins++;
				paid += spin.GetCreditsAwarded();
				// A free spin may cost a resource other than credits. The assert only requires
				// that its credit cost is zero.
				Assert.Equal(0, spin.Result.SpinCost.Name == "Credits" ? spin.Result.SpinCost.Count : 0);
			}
			return root.MainMachineView.gameObject.activeSelf && freeSpins.CanSpin();
		}, 100000), "the free spins did not end");

		Assert.True(spins >= 8);
		Assert.Equal(0, user.GetResource("TempleGatesFreeSpins").Count);
		Assert.Same(root.Logic.PrimaryMachine, root.Logic.CurrentMachine);
		// Expected credits are the starting credits plus each free spin's award plus any level
		// grants from exp earned meanwhile. The comparison uses 3 decimal places.
		Assert.Equal(credits + paid + LevelGrants(user, level), user.Credits, 3);
		Assert.False(freeSpins.gameObject.activeSelf);
		Assert.True(root.UI.CurrentSlotMachineUI.gameObject.activeInHierarchy);
	}

	[Fact]
	public void ExpFromASpinLevelsUpShowsTheToasterAndGrantsCreditsAndARocketCard()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		Level tenth = GameConfig.Instance.Levels.First(l => l.LevelNum == 10);
		// Exp one short of level 10, with HighestGrantedLevel at 9, leaves level 10's grant still
		// due. UpdateLevel sets the level from that exp, so a single spin's exp crosses into level
		// 10.
		user.Exp = tenth.RequiredExp - 1;
		user.HighestGrantedLevel = 9;
		user.UpdateLevel();
		double credits = user.Credits;

		Spin spin = SpinAndWait(root);

		EngineHost.RunFrames(60);
		Assert.Equal(10, user.Level.LevelNum);
		// Exact equality, so the level-10 grant must be paid once, on top of the spin's own net
		// result.
		Assert.Equal(credits - spin.BetAmount + spin.GetCreditsAwarded() + tenth.CreditGrant, user.Credits);
		LevelUpV3Dialog toaster = UnityEngine.Object.FindObjectOfType<LevelUpV3Dialog>();
		// The toaster shows the grant with plain ToString rather than CreditFormat.
		Assert.Equal(tenth.CreditGrant.ToString(), toaster.RewardTextMiddle.text);
		Assert.Contains(root.UI.DialogManager.GetCurrentDialogs().Concat(root.UI.DialogManager.GetQueuedDialogs()), d => d is RocketCardGrantDialog);
	}

	[Fact]
	public void MenuHelpAndPaytableOpenAndTheMapGoesBackToTheLobby()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		DialogManager dialogs = root.UI.DialogManager;
		// Which menu button exists depends on the layout, so the test clicks whichever is present.
		GameHost.Click(EngineHost.Find("MenuButton") != null ? "MenuButton" : "MenuButtonSM");
		EngineHost.RunFrames(5);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is MenuDialog);

		GameHost.Click("HelpButton");
		EngineHost.RunFrames(5);
		Assert.DoesNotContain(dialogs.GetCurrentDialogs(), d => d is MenuDialog);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is IndividualMachineInfoDialog);
		// The paytable entry for three sevens is expected to read 200.
		Assert.Equal("200", EngineHost.Find("Seven_3").GetComponent<tk2dTextMesh>().text);
		GameHost.Click("ClassicSevens_reward(Clone)/PlayButton");
		EngineHost.RunFrames(30);
		// Play inside the reward panel closes every dialog and must also turn modal mode off.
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
		// The map leads back to the lobby scene. The machine root must then be gone, and UILogic
		// must no longer hold a slot machine UI.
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
		// With this seed the spin opens the hi-lo view and hides the reels and the machine HUD, as
		// asserted.
		SlotRandom.Seed(305);
		SpinAndWait(root);
		Assert.True(view.gameObject.activeSelf);
		Assert.False(root.MainMachineView.gameObject.activeSelf);
		Assert.False(root.UI.CurrentSlotMachineUI.gameObject.activeSelf);
		// The bonus resource drops to 0 once the bonus machine takes it. Credits are read after
		// that, as the base for the reward.
		Assert.True(EngineHost.RunUntil(() => user.GetResource("ClassicSevensBonus").Count == 0, 300), "the bonus machine was not played");
		double credits = user.Credits;

		int guesses = 0;
		// Guesses alternate Hi and Lo, with 90 frames after each, until the view closes or 10
		// guesses are made.
		while (view.gameObject.activeSelf && guesses < 10)
		{
			GameHost.Click(guesses % 2 == 0 ? "HiButton" : "LoButton");
			guesses++;
			EngineHost.RunFrames(90);
		}

		// The reward is looked up for step guesses − 1 at the current bet. If the view closed
		// after the third guess, step 2 is paid.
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
		// With this seed the spin opens the timed pick and leaves one pick-N bonus pending.
		SlotRandom.Seed(1081);
		SpinAndWait(root);
		Assert.True(pick.gameObject.activeSelf);
		Assert.Equal(1, user.GetResource("TempleGatesPickN").Count);
		double credits = user.Credits;
		double bet = user.BetAmount;

		int picked = 0;
		// Each frame clicks the first enabled pickable. The sleep after the first pick spends real
		// time, while frames do not advance, and later targets must still arrive.
		Assert.True(EngineHost.RunUntil(() =>
		{
			GameObject target = EngineHost.Find("Pickable(Clone)");
			if (target != null && target.GetComponent<tk2dUIItem>().enabled)
			{
				target.GetComponent<tk2dUIItem>().SimulateClick();
				if (++picked == 1)
				{
					// the player pauses after the first pick: the targets due meanwhile still come
					System.Threading.Thread.Sleep(2500);
				}
			}
			return root.MainMachineView.gameObject.activeSelf && pick.CanSpin();
		}, 200000), "the timed pick did not end");
		// Every target spawned must have been clicked.
		Assert.Equal(pick.TotalToSpawn, picked);
		double won = user.Credits - credits;
		// The timed pick's win divided by the bet must equal one of the configured total
		// multipliers.
		Assert.Contains(won / bet, ((TimedPickBonusMachine)root.Logic.SecondaryMachines[2]).Config.PossibleTotalMultipliers.Select(m => m.Count));

		// The pending pick-N resource makes this click open the pick-N bonus instead of a normal
		// spin.
		GameHost.Click("SpinButton");
		Assert.True(pickN.gameObject.activeSelf);
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.gameObject.activeSelf && pickN.CanSpin(), 3000), "the pick-N bonus did not end");
		PickNConfig config = (PickNConfig)root.SecondaryMachines[3].Config;
		Assert.Equal(config.NumPicks, pickN.Items.Count(i => i.Selected.activeSelf));
		Assert.Equal(0, user.GetResource("TempleGatesPickN").Count);
		// Credits must rise above the timed pick's result, so the pick-N bonus paid too.
		Assert.True(user.Credits > credits + won);
		Assert.Same(root.Logic.PrimaryMachine, root.Logic.CurrentMachine);
	}

	[Fact]
	public void HourlySessionUpgradesStatsAndUnlockForEnergy()
	{
		HourlyBonusMachineRoot root = (HourlyBonusMachineRoot)EnterMachine("HourlyBonus");
		User user = UserManager.Instance.User;
		HourlyMachineSpecificUI hud = (HourlyMachineSpecificUI)root.UI.CurrentSlotMachineUI;
		DialogManager dialogs = root.UI.DialogManager;
		SlotConfig config = root.Logic.Config;
		SlotRandom.Seed(2);
		// Tokens are read before the upgrade so its cost can be checked exactly.
		double tokens = user.GetResource("UpgradeTokens").Count;

		GameHost.Click("SymbolUpgradeButton");
		EngineHost.RunFrames(5);
		// Upgrading the first symbol sets the coin resource to 1 and charges SymbolUpgradeCosts[0]
		// tokens. The HUD and the dialog's symbol sprite must follow.
		GameHost.Click("Symbol1/SymbolContainer(Clone)/UpgradeButton");
		Assert.Equal(1, user.GetResource("HourlyBonusCoin").Count);
		Assert.Equal(tokens - config.SymbolUpgradeCosts[0], user.GetResource("UpgradeTokens").Count);
		Assert.Equal((tokens - config.SymbolUpgradeCosts[0]).ToString(), hud.UpgradeResource.text);
		Assert.Equal("symbol_coin_1", EngineHost.Find("Symbol1/SymbolContainer(Clone)/SymbolPic").GetComponent<tk2dSprite>().CurrentSprite.name);
		// Every Coin symbol already on the reels must switch to the upgraded sprite too.
		Assert.All(root.MainMachineView.Reels.SelectMany(r => r.GetSymbolViews()).Where(s => s.SymbolName == "Coin"), s => Assert.Equal("symbol_coin_1", s.Sprite.CurrentSprite.name));
		GameHost.Click("Symbol1/SymbolContainer(Clone)/InfoButton");
		EngineHost.RunFrames(5);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is SymbolInfoDialog);
		// Closing the info dialog leaves the upgrade dialog open beneath it.
		GameHost.Click("SymbolInfoDialog(Clone)/CloseButton");
		EngineHost.RunFrames(5);
		Assert.Contains(dialogs.GetCurrentDialogs(), d => d is SymbolUpgradeDialog);
		dialogs.CloseAllDialogs();
		EngineHost.RunFrames(30);

		double credits = user.Credits;
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(120);
		TimeSpan left = hud.SessionTimer.GetTimeRemaining();
		// After 120 frames of the session the timer must show between 25 and 30 seconds left.
		Assert.InRange(left.TotalSeconds, 25, 30);
		Spin spin = SpinAndWait(root);
		// Spins within the session cost nothing.
		Assert.Equal(0, spin.Result.SpinCost.Count);
		// the rest of the 30 seconds pass
		Assert.True(EngineHost.RunUntil(() => dialogs.GetCurrentDialogs().Any(d => d is SpinStatsDialog), 900), "no spin stats after the session");
		Assert.True(user.Credits >= credits);

		GameHost.Click("CollectButton");
		EngineHost.RunFrames(60);
		// Once the session is collected the spin button is hidden until the session is unlocked
		// again.
		Assert.False(hud.SpinButton.gameObject.activeSelf);
		double energy = user.GetResource("Energy").Count;
		GameHost.Click("UnlockBonusSessionButton");
		EngineHost.RunFrames(5);
		// The energy cost is read from the dialog's button text. Single requires that dialog to be
		// the only one open.
		double cost = double.Parse(((SpendEnergyDialog)dialogs.GetCurrentDialogs().Single()).ButtonText.text);
		GameHost.Click("SpendEnergyDialog(Clone)/BuyButton");
		EngineHost.RunFrames(5);
		Assert.Equal(energy - cost, user.GetResource("Energy").Count);
		Assert.Equal(1, user.GetResource("HourlyBonusSession").Count);
		Assert.True(hud.SpinButton.gameObject.activeSelf);
	}

	[Fact]
	public void MachineFeaturesPlayOnTheReels()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;

		SlotRandom.Seed(4);
		Spin spin = SpinAndWait(root);
		// With this seed one reel is locked and a respin counter is shown.
		Assert.Single(user.BuffManager.GetLockedReels("ClassicSevens", null));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<RespinCounterDialog>());
		Spin respin = SpinAndWait(root);
		Assert.Equal(0, respin.Result.SpinCost.Count);
		// The respin is free, reel 0 shows a Seven in its middle row, and the counter is gone
		// afterwards.
		Assert.Equal("Seven", root.MainMachineView.GetSymbol(0, 1).Name);
		Assert.Null(UnityEngine.Object.FindObjectOfType<RespinCounterDialog>());

		SlotRandom.Seed(184);
		spin = SpinAndWait(root);
		Assert.NotNull(spin.Result.MysteryReveal);
		// The mystery symbol must be among reel 0's symbols. The middle row of reels 0 to 2 must
		// show the revealed results.
		Assert.Contains(root.MainMachineView.Reels[0].ReelSymbols, s => s.Symbol.Name == "Mystery");
		AssertReelsShow(root, spin);
		Assert.Equal(spin.Result.MysteryReveal.ActualResults.Select(s => s.Name), Enumerable.Range(0, 3).Select(reel => root.MainMachineView.GetSymbol(reel, 1).Name));

		SlotRandom.Seed(372);
		double credits = user.Credits;
		spin = SpinAndWait(root);
		// A replay spin is charged once: the bet is taken a single time against the total award.
		Assert.Equal(1, spin.Result.ReplayCount);
		Assert.Equal(credits - spin.BetAmount + spin.GetCreditsAwarded(), user.Credits);
		AssertReelsShow(root, spin);

		// Entering again reboots to the lobby, so this part starts in a fresh TempleGates session.
		root = EnterMachine("TempleGates");
		// Every grid cell above 0 in the chain state must have a matching object named Chain…
		// under the reel view.
		Assert.Equal(root.Logic.PrimaryMachine.GetFeature<BreakingChainsSlotFeature>().ChainState.Grid.SelectMany(r => r).Count(c => c > 0),
			root.MainMachineView.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Chain")));
		SlotRandom.Seed(1);
		spin = SpinAndWait(root);
		WildBurstDisplayMechanic burst = spin.Result.DisplayMechanics.OfType<WildBurstDisplayMechanic>().Single();
		// Each burst position's x and y are cast to int and used as reel and row, and every such
		// cell must show Wild.
		Assert.All(burst.WildPositions, p => Assert.Equal("Wild", root.MainMachineView.GetSymbol((int)p.x, (int)p.y).Name));
		AssertReelsShow(root, spin);
		SlotRandom.Seed(3);
		spin = SpinAndWait(root);
		Assert.Single(spin.Result.DisplayMechanics.OfType<SuperStackDisplayMechanic>());
		AssertReelsShow(root, spin);
		SlotRandom.Seed(36);
		spin = SpinAndWait(root);
		Assert.Contains(spin.Result.PositionShifts, shift => shift != 0);
		AssertReelsShow(root, spin);
		SlotRandom.Seed(8);
		spin = SpinAndWait(root);
		Assert.NotEmpty(root.MainMachineView.FlushVFXInstances);
		AssertReelsShow(root, spin);
	}

	[Fact]
	public void ATeaseChosenByTheHypeManagerPlaysAndCompletes()
	{
		SimpleMachineRoot root = EnterMachine("TempleGates");
		// The hype config is changed in place before the spin, with the Win entry for SuperSpin
		// set to 1.
		root.Logic.Config.Hype.Win[HypeType.SuperSpin] = 1;
		SlotRandom.Seed(4);
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => EngineHost.Find("VFX_TempleGates_superspin_onstart(Clone)") != null, 300), "no super spin");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000), "the super spin did not end");
		// The super spin's start effect must be gone once the machine is idle again.
		Assert.Null(EngineHost.Find("VFX_TempleGates_superspin_onstart(Clone)"));
		Spin spin = root.MainMachineView.LastSpinResult.Spin;
		Assert.NotEmpty(spin.Result.Winnings);
		AssertReelsShow(root, spin);
	}

	[Fact]
	public void ProgressiveBetChoiceJackpotMeterWinDrainAndReset()
	{
		// The card is pressed directly rather than through EnterMachine, because that helper would
		// close the bet choice that opens on entering.
		GameHost.BootToLobby();
		User user = UserManager.Instance.User;
		PressCard("TempleGates");
		// Credits are set before the choice is made.
		user.Credits = 10000;
		Assert.True(EngineHost.RunUntil(() => EngineHost.Find("QualifyingBtn") != null, 300), "no progressive bet choice");
		SimpleMachineRoot root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>();
		BaseMachineSpecificUI hud = root.UI.CurrentSlotMachineUI;
		var progressive = (ProgressiveJackpotConfig)GameConfig.Instance.GetProgressiveConfigForMachine("TempleGates");
		var tier = progressive.Jackpots.Single(j => j.Name == "MiniJackpot");
		double minBet = progressive.MinBet;
		// The qualifying choice sets the bet to the progressive's minimum bet.
		GameHost.Click("QualifyingBtn");
		Assert.Equal(minBet, user.BetAmount);
		Assert.True(hud.GreenProgressiveToaster.activeSelf);
		root.UI.DialogManager.CloseAllDialogs();

		double grand = double.Parse(hud.GrandJackpot.text);
		// The jackpot meter runs on the clock, so it is watched for up to 5 seconds of wall time.
		Assert.True(RunUntilInRealTime(() => double.Parse(hud.GrandJackpot.text) > grand, 5), "the jackpot meter does not grow");

		double credits = user.Credits;
		int granted = user.HighestGrantedLevel;
		SlotRandom.Seed(909);
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		GameHost.Click("SpinButton");
		// This seeded spin wins a jackpot, which waits for Collect before the spin can finish.
		Assert.True(EngineHost.RunUntil(() => EngineHost.Find("CollectButton") != null, 3000), "no jackpot to collect");
		Spin spin = root.MainMachineView.LastSpinResult.Spin;
		WinningProgressiveJackpot jackpot = spin.Result.Winnings.OfType<WinningProgressiveJackpot>().Single();
		Assert.Equal("MiniJackpot", jackpot.JackPotTier);
		Assert.True(jackpot.Payout.Amount >= tier.StartValue);
		GameHost.Click("CollectButton");
		EngineHost.RunFrames(60);
		Assert.True(double.Parse(hud.GrandJackpot.text) < user.GetJackpot("TempleGates", "GrandJackpot"));
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000), "the jackpot win did not end");
		// Besides the jackpot, any level grants from the spin's exp are added to the expected
		// credits.
		Assert.Equal(credits - minBet + spin.GetCreditsAwarded() + LevelGrants(user, granted), user.Credits);
		// The mini tier must be reset, so its stored value stays below its start value plus five
		// seconds of growth.
		Assert.True(user.GetJackpot("TempleGates", "MiniJackpot") < tier.StartValue + tier.PerSecond * 5);
	}

	// Rules and branches the jobs rest on.

	[Fact]
	public void BetAndLobbyWaitForTheReelsAndALevelShowingTheBetReminderEndsTheSpin()
	{
		SimpleMachineRoot root = EnterMachine("ClassicSevens");
		User user = UserManager.Instance.User;
		Level second = GameConfig.Instance.Levels.First(l => l.LevelNum == 2);
		// Level 2 must be a level that shows the bet reminder. With exp one short, this spin
		// reaches it.
		Assert.Equal("Bet", second.DialogType);
		user.Exp = second.RequiredExp - 1;
		double bet = user.BetAmount;

		SlotRandom.Seed(1);
		GameHost.Click("SpinButton");
		// Bet and lobby clicks made while the reels turn must be ignored: the bet stays the same
		// and the scene stays SlotLoader.
		GameHost.Click("BetSubtractButton");
		GameHost.Click("BetAddButton");
		GameHost.Click("LobbyButton");
		EngineHost.RunFrames(5);
		Assert.Equal(bet, user.BetAmount);
		Assert.Equal("SlotLoader", EngineHost.SceneName);
		// This click stops the reels, and the spin must still end despite the level-up reminder.
		GameHost.Click("SpinButton");
		Assert.True(EngineHost.RunUntil(() => root.MainMachineView.CanSpin(), 3000), "the level-up spin did not end");
		Assert.Equal(2, user.Level.LevelNum);
	}

	[Fact]
	public void FreeSpinsPlayOnWithNoCreditsLeftAndOnlyThenTheMachineAsksForCredits()
	{
		SimpleMachineRoot root = EnterMachine("TempleGates");
		User user = UserManager.Instance.User;
		SlotRandom.Seed(5);
		SpinAndWait(root);
		// Credits are emptied after the spin that triggers free spins, which must still play on.
		user.Credits = 0;
		Assert.True(EngineHost.RunUntil(() => root.Logic.IsInFreeSpin(), 3000), "no free spins");
		// The wait ends only when free spins are over and both the main view and the free-spin
		// view are idle.
		Assert.True(EngineHost.RunUntil(() => !root.Logic.IsInFreeSpin() && root.MainMachineView.gameObject.activeSelf
			&& root.MainMachineView.CanSpin() && root.SecondaryMachines[0].View.CanSpin(), 100000), "the free spins did not end");
		Assert.Equal(0, user.GetResource("TempleGatesFreeSpins").Count);
		Assert.DoesNotContain(root.UI.DialogManager.GetCurrentDialogs().Concat(root.UI.DialogManager.GetQueuedDialogs()), d => d is OutOfCreditsDialogV2);

		EngineHost.RunFrames(30);
		// Credits are set to 0 again, because the free spins may have paid. The next paid spin
		// must then ask for credits.
		user.Credits = 0;
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		Assert.Contains(root.UI.DialogManager.GetCurrentDialogs().Concat(root.UI.DialogManager.GetQueuedDialogs()), d => d is OutOfCreditsDialogV2);
	}

	[Fact]
	public void ASpinPaysOneProgressiveJackpotTheHighestWonAndOnlyAtTheQualifyingBet()
	{
		// Config is loaded from the resource bytes, so this test runs without a scene.
		GameConfig.Instance.LoadConfig(new System.IO.MemoryStream(Resources.Load<TextAsset>("Game").bytes));
		User user = new User();
		user.EnsureSetup("jackpot-test");
		user.SetupNewUser(true);
		// Credits are set high so both bets below can be paid.
		user.Credits = 1e7;
		ISlotMachine machine = new SlotConfig(new System.IO.MemoryStream(Resources.Load<TextAsset>("TempleGates_config").bytes)).CreateMachine(null);
		double minBet = GameConfig.Instance.GetProgressiveConfigForMachine("TempleGates").MinBet;

		SlotRandom.Seed(1589);
		// At the minimum bet this seed wins exactly one progressive, the Major tier, paid at the
		// user's stored Major value.
		Spin qualified = machine.Spin(minBet, user, new SpinOptions());
		WinningProgressiveJackpot jackpot = Assert.Single(qualified.Result.Winnings.OfType<WinningProgressiveJackpot>());
		Assert.Equal("MajorJackpot", jackpot.JackPotTier);
		Assert.Equal(user.GetJackpot("TempleGates", "MajorJackpot"), jackpot.Award.Count, 0);

		// Reseeding with the same value and halving the bet gives the same final reel positions.
		// Only the bet changes, and no jackpot is paid.
		SlotRandom.Seed(1589);
		Spin small = machine.Spin(minBet / 2, user, new SpinOptions());
		Assert.Equal(qualified.Result.FinalPositions, small.Result.FinalPositions);
		Assert.Empty(small.Result.Winnings.OfType<WinningProgressiveJackpot>());
	}
}
