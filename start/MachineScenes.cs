using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The machine scene ("SlotLoader", which Util.LoadSlotLevel loads) and the machine prefabs "<Name>Machine".
public static class MachineScenes
{
	public static void Register()
	{
		// Each load of the scene runs this builder: the camera, then the level-up toaster, then
		// the SlotLoader root.
		EngineHost.RegisterScene(Util.SLOT_LOADER_SCENE, () =>
		{
			Scenes.CreateCamera();
			LevelUpToaster();
			EngineHost.CreateRoot<SlotLoader>("SlotLoader");
		});

		EngineHost.RegisterPrefab("MachineUI/ClassicMachineSpecificUI", ClassicHud);
		EngineHost.RegisterPrefab("MachineUI/HourlyMachineSpecificUI", () =>
		{
			HourlyMachineSpecificUI hud = Hud<HourlyMachineSpecificUI>("HourlyMachineSpecificUI");
			// State order for this HUD is 0 spin, 1 free spin, 2 autospin; the classic HUD swaps 1
			// and 2.
			hud.SpinImageButton = SpinImage(hud.SpinButton, "button_spin", "button_freespin", "button_autospin");
			hud.SessionTimer = Child(hud.transform, "SessionTimer").AddComponent<CountdownTimer>();
			// The timer's text mesh sits on the timer's own object.
			hud.SessionTimer.Text = hud.SessionTimer.gameObject.AddComponent<tk2dTextMesh>();
			// Registered as its own asset under "MachineEffects/FlyupTextWin" and loaded back from
			// there.
			hud.FlyupTextWin = Asset("FlyupTextWin", () =>
			{
				GameObject flyup = new GameObject("FlyupTextWin");
				Child(flyup.transform, "Text").AddComponent<tk2dTextMesh>();
				flyup.AddComponent<FlyupText>();
				return flyup;
			});
			return hud.gameObject;
		});
		EngineHost.RegisterPrefab("MachineUI/MultiMachineSpecificUI", () =>
		{
			MultiMachineSpecificUI hud = Hud<MultiMachineSpecificUI>("MultiMachineSpecificUI");
			hud.NumberOfMachines = 3; // the bet shown covers the three machines of the multi
			hud.SpinImageButton = SpinImage(hud.SpinButton, "button_spin", "button_freespin", "button_autospin");
			return hud.gameObject;
		});

		EngineHost.RegisterPrefab("ClassicSevensMachine", ClassicSevens);
		EngineHost.RegisterPrefab("TempleGatesMachine", TempleGates);
		EngineHost.RegisterPrefab("ClassicSevens_MysteryReel", MysteryReel);
		// Each entry registers a sprite prefab: "superspin_onstart" gives
		// "VFX_TempleGates_superspin_onstart", which shows the sprite "hype_superspin_onstart".
		foreach (string hype in new[] { "superspin_onstart", "superspin_reelonstart", "superspin_reelland", "slowtease_lock", "slowtease_unlocked" })
		{
			// A fresh local per pass, so each factory captures its own name and sprite.
			string name = "VFX_TempleGates_" + hype;
			EngineHost.RegisterPrefab(name, () => Sprite(null, name, "hype_" + hype));
		}
		EngineHost.RegisterPrefab("HourlyBonusMachine", HourlyBonus);
		EngineHost.RegisterPrefab("VegasNightsMachine", VegasNights);
		EngineHost.RegisterPrefab("SymbolUpgradeDialog", SymbolUpgrade);
		EngineHost.RegisterPrefab("SimpleProgressiveBetDialog", ProgressiveBet);
		// Each key names a text mesh child of the paytable that shows that key's payout.
		EngineHost.RegisterPrefab("ClassicSevens_reward", () => Paytable("ClassicSevens_reward",
			"Wild_3", "Seven_3", "RedSeven_3", "BlueSeven_3", "Bar3_3", "Bar2_3", "Bar1_3", "Cherry_2", "Cherry_1"));
		EngineHost.RegisterPrefab("TempleGates_reward_physical", () => Paytable("TempleGates_reward_physical",
			"Wild_5", "Idol_5", "Scarab_5", "Ankh_5", "Eye_5", "A_5", "K_5", "Q_5", "J_5", "Gate_5"));
	}

	// The level-up toaster UILogic.ShowLevelUpDialog finds in the scene: its content shows while it counts up.
	static void LevelUpToaster()
	{
		GameObject go = new GameObject("LevelUpV3Dialog");
		// Kept inactive until wired, so the toaster's Awake and OnEnable see its fields set.
		go.SetActive(false);
		LevelUpV3Dialog toaster = go.AddComponent<LevelUpV3Dialog>();
		toaster.Content = Child(go.transform, "Content");
		toaster.LevelImage = Child(toaster.Content.transform, "LevelImage");
		toaster.LevelImage.AddComponent<tk2dSprite>().SetSprite("level_up");
		toaster.RewardTextMiddle = Child(toaster.Content.transform, "RewardText").AddComponent<tk2dTextMesh>();
		toaster.AnimationInZoomDuration = 0.5f;
		toaster.AnimationOutZoomDuration = 0.5f;
		toaster.CountMoneyTime = 1f;
		toaster.WaitTimeTillClose = 2f;
		EngineHost.Wire(toaster);
		go.SetActive(true);
	}

	/// <summary>
	/// Every machine HUD gets these parts; callers add their own spin image.
	/// </summary>
	static T Hud<T>(string name) where T : BaseMachineSpecificUI
	{
		T hud = new GameObject(name).AddComponent<T>();
		hud.gameObject.AddComponent<PiggyBankLobbyLogic>();
		hud.gameObject.AddComponent<SaleBadge>();
		hud.SpinButton = Child(hud.transform, "SpinButton").AddComponent<tk2dUIItem>();
		hud.BetAddButton = BetButton(hud.transform, "BetAddButton", "button_bet_add");
		hud.BetSubtractButton = BetButton(hud.transform, "BetSubtractButton", "button_bet_subtract");
		hud.SpinDooberEmitter = Emitter(hud.transform, "SpinDooberEmitter");
		hud.BetDooberEmitter = Emitter(hud.transform, "BetDooberEmitter");
		hud.MachineCreditEmitter = Emitter(hud.transform, "MachineCreditEmitter");
		return hud;
	}

	// A bet button: its image, and a background the HUD turns blue or gray as the bet can go that way.
	static tk2dUIItem BetButton(Transform parent, string name, string image)
	{
		tk2dUIItem item = Child(parent, name).AddComponent<tk2dUIItem>();
		ImageButton button = item.gameObject.AddComponent<ImageButton>();
		button.ButtonObject = item;
		button.ImageSprite = Child(item.transform, "Image").AddComponent<tk2dSprite>();
		button.DefaultImage = image;
		// The pressed art is the image name plus "_down", e.g. "button_bet_add_down".
		button.OnDownImage = image + "_down";
		Child(item.transform, "Background").AddComponent<tk2dSlicedSprite>();
		return item;
	}

	// Doobers fly from the emitter to its target.
	internal static DooberEmitter Emitter(Transform parent, string name)
	{
		DooberEmitter emitter = Child(parent, name).AddComponent<DooberEmitter>();
		emitter.Doober = Child(emitter.transform, "Doober");
		emitter.Doober.AddComponent<Doober>();
		emitter.Doober.AddComponent<tk2dSprite>();
		return emitter;
	}

	static GameObject ClassicHud()
	{
		ClassicMachineSpecificUI hud = Hud<ClassicMachineSpecificUI>("ClassicMachineSpecificUI");
		hud.SpinImageButton = SpinImage(hud.SpinButton, "button_spin", "button_autospin", "button_freespin");
		return hud.gameObject;
	}

	// The spin button shows its state (one image per state index the HUD sets) on its own object.
	static MultiStateImageButton SpinImage(tk2dUIItem button, params string[] images)
	{
		MultiStateImageButton image = button.gameObject.AddComponent<MultiStateImageButton>();
		image.ButtonObject = button;
		image.ImageSprite = button.gameObject.AddComponent<tk2dSprite>();
		image.DefaultImage = images;
		// Pressed images follow the same state order, e.g. "button_spin_down", so DefaultImage and
		// OnDownImage stay the same length.
		image.OnDownImage = images.Select(i => i + "_down").ToArray();
		return image;
	}

	// ClassicSevens: 3 reels on a centre line; its bonus is the Hi-Lo card game.
	static GameObject ClassicSevens()
	{
		SimpleMachineRoot root = Root<SimpleMachineRoot>("ClassicSevensMachine");
		// 3 reels, 3 rows, 1 payline.
		DeluxeMachine main = View<DeluxeMachine>(root.transform, "SlotMachine", 3, 3, 1);
		root.MainMachineView = main;
		SimpleHiLoMachine hiLo = HiLo(root.transform);
		Secondary(root, "_bonus_config", hiLo);
		// Entering the bonus hides the HUD and swaps the reels for Hi-Lo; leaving reverses both.
		root.Transitions = new[]
		{
			Transition(root.transform, "EnterBonus", false, new[] { main.gameObject }, new[] { hiLo.gameObject }),
			Transition(root.transform, "ExitBonus", true, new[] { hiLo.gameObject }, new[] { main.gameObject })
		};
		return root.gameObject;
	}

	// TempleGates: 5 reels, 10 lines, chains and a wild burst; Gates start the pre-free-spin wheel and then the free
	// spins (sticky wilds), Masks the timed pick (3) and the pick-N bonus (4).
	static GameObject TempleGates()
	{
		SimpleMachineRoot root = Root<SimpleMachineRoot>("TempleGatesMachine");
		DeluxeMachine main = View<DeluxeMachine>(root.transform, "SlotMachine", 5, 3, 10);
		Chains(main);
		WildBurstFeatureView burst = main.gameObject.AddComponent<WildBurstFeatureView>();
		// Switches no views and leaves the HUD alone; only its one-second step runs.
		burst.BurstTransition = Transition(main.transform, "WildBurst", null, new GameObject[0], new GameObject[0]);
		root.MainMachineView = main;

		HypeMachine freeSpins = View<HypeMachine>(root.transform, "FreeSpins", 5, 3, 10);
		freeSpins.gameObject.AddComponent<StickyWildsFeatureView>();
		// 12 slots; the wheel is given the free-spin view it leads to.
		PreFSWheelMachine wheel = Wheel(root.transform, freeSpins, 12);
		SimpleTimedPickMachine pick = TimedPick(root.transform);
		// Four pick items, each paying the Credits resource.
		SimplePickNMachineView pickN = PickN(root.transform, "Credits", "Credits", "Credits", "Credits");
		Secondary(root, "_freespin_config", freeSpins);
		Secondary(root, "_wheel_config", wheel);
		Secondary(root, "_pick_config", pick);
		Secondary(root, "_pickn_config", pickN);

		GameObject[] none = new GameObject[0];
		// Null leaves the HUD as it is, true shows it and false hides it.
		root.Transitions = new[]
		{
			Transition(root.transform, "EnterBonus", null, new[] { main.gameObject }, new[] { wheel.gameObject }),
			Transition(root.transform, "EnterTimedPick", null, new[] { main.gameObject }, new[] { pick.gameObject }),
			Transition(root.transform, "EnterPickN", null, new[] { main.gameObject }, new[] { pickN.gameObject }),
			Transition(root.transform, "ExitBonus", true, new[] { pick.gameObject, pickN.gameObject }, new[] { main.gameObject }),
			Transition(root.transform, "EnterFreeSpin", true, new[] { main.gameObject, wheel.gameObject, pick.gameObject }, new[] { freeSpins.gameObject }),
			Transition(root.transform, "RetriggerFreeSpin", null, none, none),
			Transition(root.transform, "EnterTempleGatesWheel", null, none, none),
			Transition(root.transform, "ExitFreeSpin", true, new[] { freeSpins.gameObject }, new[] { main.gameObject })
		};
		return root.gameObject;
	}

	// VegasNights: 3 reels on a centre line; the lobby downloads it (its bundle is on the content server).
	static GameObject VegasNights()
	{
		SimpleMachineRoot root = Root<SimpleMachineRoot>("VegasNightsMachine");
		root.MainMachineView = View<SimpleMachineView>(root.transform, "SlotMachine", 3, 3, 1);
		return root.gameObject;
	}

	static T Root<T>(string name) where T : SimpleMachineRoot
	{
		T root = new GameObject(name).AddComponent<T>();
		// Created empty so Secondary can add to it; Add on a null list would throw.
		root.SecondaryMachines = new List<SimpleMachineRoot.SecondaryMachine>();
		return root;
	}

	// The reel that spins over a mystery symbol's cell until it lands on what the mystery turned into.
	static GameObject MysteryReel()
	{
		GameObject effect = new GameObject("ClassicSevens_MysteryReel");
		SimpleReelView reel = Child(effect.transform, "MysteryReel").AddComponent<SimpleReelView>();
		reel.Box = reel.gameObject.AddComponent<BoxCollider>();
		// One unit wide and three high: a three-row reel of one-unit symbols.
		reel.Box.size = new Vector3(1, 3, 1);
		return effect;
	}

	// The hourly bonus machine: 3 reels whose symbols show their upgrade level, a cover while no session is open,
	// the time to the next session and the symbol upgrade button.
	static GameObject HourlyBonus()
	{
		HourlyBonusMachineRoot root = Root<HourlyBonusMachineRoot>("HourlyBonusMachine");
		// 3 reels, 3 rows, 5 paylines; passing the art set makes them UpgradeableReelViews.
		root.MainMachineView = View<SimpleMachineView>(root.transform, "SlotMachine", 3, 3, 5, UpgradedSymbols());
		root.SymbolUpgradeButton = Child(root.transform, "SymbolUpgradeButton").AddComponent<tk2dUIItem>();
		root.LockedCover = Sprite(root.transform, "LockedCover", "hourly_locked");
		return root.gameObject;
	}

	// The art of the hourly machine's symbols, with the upgraded art ("<art>_<level>") of the upgradeable ones.
	static tk2dSpriteCollectionData UpgradedSymbols()
	{
		return Asset("HourlySymbols", () =>
		{
			// Ten definitions: symbol_blank first, then each symbol at levels 1 to 3, e.g.
			// "symbol_coin_1" to "symbol_coin_3".
			List<tk2dSpriteDefinition> art = new List<tk2dSpriteDefinition> { new tk2dSpriteDefinition { name = "symbol_blank" } };
			foreach (string symbol in new[] { "symbol_coin", "symbol_gem", "symbol_bell" })
			{
				for (int level = 1; level <= 3; level++)
				{
					art.Add(new tk2dSpriteDefinition { name = symbol + "_" + level });
				}
			}
			GameObject go = new GameObject("HourlySymbols");
			go.AddComponent<tk2dSpriteCollectionData>().spriteDefinitions = art.ToArray();
			return go;
		}).GetComponent<tk2dSpriteCollectionData>();
	}

	// The choice, on entering a progressive machine, between the smallest bet and the least bet that can win the
	// jackpots (each button shows its bet), with the grand jackpot.
	static GameObject ProgressiveBet()
	{
		SimpleProgressiveBetDialog dialog = new GameObject("SimpleProgressiveBetDialog").AddComponent<SimpleProgressiveBetDialog>();
		dialog.QualifyingBtn = Child(dialog.transform, "QualifyingBtn").AddComponent<tk2dUIItem>();
		Child(dialog.QualifyingBtn.transform, "Bet").AddComponent<tk2dTextMesh>();
		dialog.NonQualifyingBtn = Child(dialog.transform, "NonQualifyingBtn").AddComponent<tk2dUIItem>();
		Child(dialog.NonQualifyingBtn.transform, "Bet").AddComponent<tk2dTextMesh>();
		return dialog.gameObject;
	}

	// One symbol container (picture, level, upgrade cost and buttons) per symbol of the machine.
	static GameObject SymbolUpgrade()
	{
		SymbolUpgradeDialog dialog = new GameObject("SymbolUpgradeDialog").AddComponent<SymbolUpgradeDialog>();
		// new Vector3[6] gives six container points, all at the local origin, named Symbol1 to
		// Symbol6.
		dialog.Containers = Points(dialog.transform, "Symbol", new Vector3[6]).ToArray();
		dialog.SymbolContainerPrefab = Asset("SymbolContainer", () => new GameObject("SymbolContainer").AddComponent<SymbolContainer>().gameObject);
		return dialog.gameObject;
	}

	static void Secondary(SimpleMachineRoot root, string configSuffix, SimpleMachineFeature view)
	{
		root.SecondaryMachines.Add(new SimpleMachineRoot.SecondaryMachine { ConfigSuffix = configSuffix, View = view });
	}

	// A transition of one step whose spawned effect switches views off and on (SetActiveScript) and shows or hides
	// the HUD (ShowMachineUIScript), as the animation prefabs of the machine's transitions do.
	static SimpleTransition Transition(Transform parent, string name, bool? showHud, GameObject[] hide, GameObject[] show)
	{
		SimpleTransition transition = Child(parent, name).AddComponent<SimpleTransition>();
		GameObject effect = Child(transition.transform, name + "Effect");
		foreach (GameObject target in hide)
		{
			SetActiveScript off = effect.AddComponent<SetActiveScript>();
			off.Target = target;
		}
		foreach (GameObject target in show)
		{
			SetActiveScript on = effect.AddComponent<SetActiveScript>();
			on.Target = target;
			on.IsActive = true;
		}
		if (showHud.HasValue)
		{
			effect.AddComponent<ShowMachineUIScript>().Visible = showHud.Value;
		}
		// The effect is the template the step spawns; it is kept inactive so its scripts run no
		// Start or Update on the template itself.
		effect.SetActive(false);
		transition.Steps = new List<SimpleTransition.TransitionStep>
		{
			new SimpleTransition.TransitionStep { DurationSeconds = 1f, PrefabToSpawn = new[] { effect } }
		};
		return transition;
	}

	// A reel view: reels of symbols one unit high, one payline object per line (shown by its sprite name).
	// Reels given an art set are UpgradeableReelViews whose symbols show the art for their upgrade level.
	static T View<T>(Transform parent, string name, int reels, int rows, int lines, tk2dSpriteCollectionData upgradedArt = null) where T : SimpleMachineView
	{
		T view = Child(parent, name).AddComponent<T>();
		view.Reels = new List<SimpleReelView>();
		for (int i = 0; i < reels; i++)
		{
			GameObject reelObject = Child(view.transform, "Reel" + i);
			SimpleReelView reel = upgradedArt == null ? reelObject.AddComponent<SimpleReelView>() : reelObject.AddComponent<UpgradeableReelView>();
			if (upgradedArt != null)
			{
				reel.SymbolViewPrefab = Asset("UpgradeableSymbol", () =>
				{
					SimpleSymbol symbol = new GameObject("Symbol").AddComponent<SimpleSymbol>();
					symbol.Sprite = Child(symbol.transform, "Sprite").AddComponent<tk2dSprite>();
					symbol.Sprite.Collection = upgradedArt;
					return symbol.gameObject;
				}).GetComponent<SimpleSymbol>();
			}
			reel.Box = reel.gameObject.AddComponent<BoxCollider>();
			// Box height is the row count, one unit per symbol row; 3 rows give a 1×3×1 box.
			reel.Box.size = new Vector3(1, rows, 1);
			view.Reels.Add(reel);
		}
		view.Paylines = Child(view.transform, "Paylines").AddComponent<SimplePaylines>();
		view.Paylines.Lines = new List<GameObject>();
		for (int i = 0; i < lines; i++)
		{
			GameObject line = Child(view.Paylines.transform, "Line" + i);
			// Lines are numbered from 0 but their sprites from 1, so Line0 shows "payline_1".
			line.AddComponent<tk2dSprite>().SetSprite("payline_" + (i + 1));
			view.Paylines.Lines.Add(line);
		}
		// The curve dips to -0.15 at 0.1 and returns to 0 at 0.25.
		view.ReelStopCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, -0.15f), new Keyframe(0.25f, 0));
		return view;
	}

	// Chains over the symbols: one chain prefab per chain level, and the breaking transitions.
	static void Chains(SimpleMachineView view)
	{
		ChainsMachineFeatureView chains = view.gameObject.AddComponent<ChainsMachineFeatureView>();
		chains.ChainLevelPrefabs = new[] { Asset("Chain1", "chain_1"), Asset("Chain2", "chain_2") };
		chains.BreakGeneric = Transition(view.transform, "BreakChain", null, new GameObject[0], new GameObject[0]);
		chains.BreakFinal = Transition(view.transform, "BreakLastChain", null, new GameObject[0], new GameObject[0]);
	}

	// The Hi-Lo card game: the ladder of rewards, the current and the revealed card, Hi and Lo.
	static SimpleHiLoMachine HiLo(Transform parent)
	{
		SimpleHiLoMachine hiLo = Child(parent, "HiLo").AddComponent<SimpleHiLoMachine>();
		hiLo.RewardsList = new List<tk2dTextMesh>();
		hiLo.RewardBackings = new List<tk2dSprite>();
		// Seven ladder steps; RewardsList[i] and RewardBackings[i] belong to the same step,
		// Step(i+1).
		for (int i = 0; i < 7; i++)
		{
			GameObject step = Child(hiLo.transform, "Step" + (i + 1));
			hiLo.RewardsList.Add(step.AddComponent<tk2dTextMesh>());
			hiLo.RewardBackings.Add(Sprite(step.transform, "Backing", "hilo_step_lit").GetComponent<tk2dSprite>());
		}
		hiLo.HiButton = Child(hiLo.transform, "HiButton").AddComponent<tk2dUIItem>();
		hiLo.LoButton = Child(hiLo.transform, "LoButton").AddComponent<tk2dUIItem>();
		hiLo.CurrentCard = Card(hiLo.transform, "CurrentCard");
		hiLo.RevealCard = Card(hiLo.transform, "RevealCard");
		// Built without a parent so the card template stands alone as its own asset.
		hiLo.CardPrefab = Asset("PlayingCard", () => Card(null, "PlayingCard").gameObject).GetComponent<SimplePlayingCard>();
		return hiLo;
	}

	static SimplePlayingCard Card(Transform parent, string name)
	{
		SimplePlayingCard card = Child(parent, name).AddComponent<SimplePlayingCard>();
		card.Values = new List<tk2dBaseSprite> { Sprite(card.transform, "Value", "").GetComponent<tk2dSprite>() };
		card.Suits = new List<tk2dBaseSprite> { Sprite(card.transform, "Suit", "").GetComponent<tk2dSprite>() };
		return card;
	}

	// The pre-free-spin wheel: one selection box (sprite and amount) with its two highlights per wheel slot.
	static PreFSWheelMachine Wheel(Transform parent, SimpleMachineFeature freeSpins, int slots)
	{
		PreFSWheelMachine wheel = Child(parent, "Wheel").AddComponent<PreFSWheelMachine>();
		wheel.SelectionBoxes = new List<GameObject>();
		wheel.SelectionVFXSelect = new List<GameObject>();
		wheel.SelectionVFXSelected = new List<GameObject>();
		// Boxes, Select and Selected lists are filled together, so index i is the same slot in all
		// three.
		for (int i = 0; i < slots; i++)
		{
			GameObject box = Child(wheel.transform, "Slot" + (i + 1));
			box.AddComponent<tk2dSprite>().SetSprite("wheel_slot");
			Child(box.transform, "Amount").AddComponent<tk2dTextMesh>();
			wheel.SelectionBoxes.Add(box);
			wheel.SelectionVFXSelect.Add(Sprite(box.transform, "Select", "wheel_select"));
			wheel.SelectionVFXSelected.Add(Sprite(box.transform, "Selected", "wheel_selected"));
		}
		wheel.SelectWinVFX = Sprite(wheel.transform, "SelectWinVFX", "wheel_win");
		wheel.FreeSpinView = freeSpins.gameObject;
		return wheel;
	}

	// The timed pick: targets fly from a spawn point over some waypoints to an end point; a click picks one.
	static SimpleTimedPickMachine TimedPick(Transform parent)
	{
		SimpleTimedPickMachine pick = Child(parent, "TimedPick").AddComponent<SimpleTimedPickMachine>();
		pick.PickablePrefab = Asset("Pickable", () =>
		{
			TimedPickableItem item = Sprite(null, "Pickable", "pick_target").AddComponent<TimedPickableItem>();
			item.ClickableElement = item.gameObject.AddComponent<tk2dUIItem>();
			item.RewardVFXPrefab = Asset("PickReward", () =>
			{
				GameObject reward = new GameObject("PickReward");
				Child(reward.transform, "Multiplier").AddComponent<tk2dTextMesh>();
				return reward;
			});
			return item.gameObject;
		}).GetComponent<TimedPickableItem>();
		pick.PickableRoot = Child(pick.transform, "Pickables").transform;
		// Two spawn points low at the sides (x ±8, y -4), three waypoints arching up to y 3, and
		// two end points high at y 6.
		pick.SpawnPoints = Points(pick.transform, "Spawn", new Vector3(-8, -4, 0), new Vector3(8, -4, 0));
		pick.Waypoints = Points(pick.transform, "Waypoint", new Vector3(-4, 2, 0), new Vector3(0, 3, 0), new Vector3(4, 2, 0));
		pick.EndPoints = Points(pick.transform, "End", new Vector3(-8, 6, 0), new Vector3(8, 6, 0));
		pick.BonusDuration = 5f;
		// Five targets over a BonusDuration of 5; each carries a multiplier from 0.5 to 5 and
		// passes 1 or 2 of the 3 waypoints.
		pick.TotalToSpawn = 5;
		pick.MinMultiplierPerSpawn = 0.5;
		pick.MaxMultiplierPerSpawn = 5;
		pick.MoveSpeed = 2f;
		pick.MinWaypoints = 1;
		pick.MaxWaypoints = 2;
		pick.MultiplierTotalDisplay = Child(pick.transform, "MultiplierTotal").AddComponent<CreditAmountTarget>();
		pick.MultiplierTotalDisplay.TextField = pick.MultiplierTotalDisplay.gameObject.AddComponent<tk2dTextMesh>();
		pick.BetAmountTarget = Child(pick.transform, "Bet").AddComponent<CreditAmountTarget>();
		pick.BetAmountTarget.TextField = pick.BetAmountTarget.gameObject.AddComponent<tk2dTextMesh>();
		pick.MultiplierCountUpTime = 0.5f;
		return pick;
	}

	static List<Transform> Points(Transform parent, string name, params Vector3[] positions)
	{
		List<Transform> points = new List<Transform>();
		for (int i = 0; i < positions.Length; i++)
		{
			// Names are 1-based: "Spawn1", "Spawn2".
			Transform point = Child(parent, name + (i + 1)).transform;
			point.localPosition = positions[i];
			points.Add(point);
		}
		return points;
	}

	// The pick-N bonus: one item per prize (named for the resource it pays), lit, dark or picked.
	static SimplePickNMachineView PickN(Transform parent, params string[] resources)
	{
		SimplePickNMachineView pickN = Child(parent, "PickN").AddComponent<SimplePickNMachineView>();
		for (int i = 0; i < resources.Length; i++)
		{
			PickNBonusItem item = Child(pickN.transform, "Item" + (i + 1)).AddComponent<PickNBonusItem>();
			item.ResourceName = resources[i];
			item.Enabled = Sprite(item.transform, "Enabled", "pickn_item");
			item.Disabled = Sprite(item.transform, "Disabled", "pickn_item_dark");
			item.Selected = Sprite(item.transform, "Selected", "pickn_item_picked");
			pickN.Items.Add(item);
		}
		return pickN;
	}

	// A machine's paytable for IndividualMachineInfoDialog: the payout of each listed key, and the play button.
	static GameObject Paytable(string name, params string[] keys)
	{
		IndividualMachineInfoPanel panel = new GameObject(name).AddComponent<IndividualMachineInfoPanel>();
		Child(panel.transform, "PlayButton").AddComponent<tk2dUIItem>();
		panel.PayoutTextMeshes = keys.Select(key => new IndividualMachineInfoPanel.PayoutEntry
		{
			Key = key,
			TextMeshes = Child(panel.transform, key).AddComponent<tk2dTextMesh>()
		}).ToArray();
		return panel.gameObject;
	}

	// A prefab of its own (an asset the machine refers to, outside the machine's hierarchy).
	static GameObject Asset(string name, Func<GameObject> build)
	{
		// The prefab is registered under "MachineEffects/<name>", e.g. "MachineEffects/Chain1",
		// then loaded back by that path.
		string path = "MachineEffects/" + name;
		EngineHost.RegisterPrefab(path, build);
		return Resources.Load<GameObject>(path);
	}

	static GameObject Asset(string name, string sprite)
	{
		return Asset(name, () => Sprite(null, name, sprite));
	}

	static GameObject Sprite(Transform parent, string name, string sprite)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<tk2dSprite>().SetSprite(sprite);
		return go;
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		// With no parent the object stays at the scene root; the standalone templates are built
		// this way.
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}
}
