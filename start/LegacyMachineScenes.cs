/*
 * Builds in code the object trees for the legacy slot machines, the achievement dialog and the
 * multi-slot prefab, and registers each builder with EngineHost under its prefab or scene name. A
 * tree is then built fresh each time that name is requested. All the machines share
 * RegisterMachine, which takes each machine's config names and the factory that adds its bonus
 * view. Every tree is made of named children from the two Child helpers. Register must run before
 * anything loads these names, while AddLegacyUI is called on its own with the persistent UILogic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The legacy machines (prefabs "<Name>Machine" whose root holds GameLogic with its screens, reels and BGManager),
// the high-roller achievement prefab, and the multi-slot scene ("MultiSlotLoader") with its "<Name>Machine" prefab.
public static class LegacyMachineScenes
{
	public static void Register()
	{
		// Only LegacySevens has its own free-spin config and a progressive screen. The others pass
		// null for both, so their free-spin screen reuses name + "_config" and they get no
		// Progressive screen.
		RegisterMachine("LegacySevens", "LegacySevens_freespin_config", "PickRandomBonus_config", PickRandom, "PyramidBonus_config", Pyramid);
		RegisterMachine("LegacyDealNoDeal", null, "DealNoDealBonus_config", DealNoDeal, null, null);
		RegisterMachine("LegacyMoneyBags", null, "MoneyBagsBonus_config", MoneyBags, null, null);
		RegisterMachine("LegacyFindPair", null, "FindPairBonus_config", FindPair, null, null);
		RegisterMachine("LegacyHiLo", null, "HiLoBonus_config", HiLo, null, null);
		RegisterMachine("LegacyWheel", null, "WheelBonus_config", Wheel, null, null);
		RegisterMachine("LegacyPachinko", null, "PachinkoBonus_config", Pachinko, null, null);
		RegisterMachine("LegacyMegaWheel", null, "MegaWheelBonus_config", MegaWheel, null, null);
		RegisterMachine("LegacyTripleWheel", null, "TripleWheelBonus_config", TripleWheel, null, null);
		EngineHost.RegisterPrefab("AchievementDialog", AchievementDialogPrefab);

		// The scene builder creates the main camera before the MultiSlotLoader root.
		EngineHost.RegisterScene(Util.MULTI_SLOT_LOADER_SCENE, () =>
		{
			Scenes.CreateCamera();
			EngineHost.CreateRoot<MultiSlotLoader>("MultiSlotLoader");
		});
		EngineHost.RegisterPrefab("ClassicMultiMachine", () => MultiMachine(3));
	}

	// What the persistent UILogic holds for the legacy machines: the transition dialog whose button confirms, and the
	// high-roller achievement dialog prefab.
	public static void AddLegacyUI(UILogic ui)
	{
		// Each call adds a new "TouchToBegin" child to the dialog and hooks another click handler,
		// so calling it twice gives two buttons.
		tk2dUIItem touch = Child<tk2dUIItem>(ui.TransitionDialog, "TouchToBegin");
		touch.OnClick += ui.UITransitionConfirm;
		ui.TransitionDialog.SetActive(false);
		// Any existing achievement dialog object is destroyed before the field is pointed at the
		// prefab, which is loaded under the name that Register gives AchievementDialogPrefab.
		if (ui.AchievementsDialog != null)
		{
			UnityEngine.Object.Destroy(ui.AchievementsDialog.gameObject);
		}
		ui.AchievementsDialog = Resources.Load<AchievementDialog>("AchievementDialog");
	}

	/// <summary>
	/// The lambda captures the arguments, and each prefab request builds a new tree. The
	/// progressive factory is only called when progressiveConfig is non-null, so passing null for
	/// both is allowed.
	/// </summary>
	static void RegisterMachine(string name, string freeSpinConfig, string bonusConfig, Func<GameObject, LegacyBonusView> bonus,
		string progressiveConfig, Func<GameObject, LegacyBonusView> progressive)
	{
		EngineHost.RegisterPrefab(name + "Machine", () =>
		{
			GameObject root = new GameObject(name + "Machine");
			// BGManager starts before GameLogic, which sends it the first screen's message in its Start
			BGManager background = root.AddComponent<BGManager>();
			root.AddComponent<tk2dSprite>();
			// The multiplier pick is created as a child before GameLogic is added, and it starts
			// inactive.
			background.FreeSpinTransition = MultiplierPick(root);
			GameLogic game = root.AddComponent<GameLogic>();
			game.Background = background;

			// Screens keep the order MainSlot, FreeSpinSlot, Bonus and then Progressive if
			// present. For example, "LegacyHiLo" ends up with three screens, and the main slot
			// reads "LegacyHiLo_config".
			List<ScreenBehavior> screens = new List<ScreenBehavior>();
			game.MainSlot = SlotScreen(root, "MainSlot", name + "_config", "Normal");
			screens.Add(game.MainSlot);
			// a machine without free spins still has the screen (GameLogic.ShiftSlotMachine moves it); it is never shown
			game.FreeSpinSlot = SlotScreen(root, "FreeSpinSlot", freeSpinConfig ?? name + "_config", "FreeSpin");
			screens.Add(game.FreeSpinSlot);
			game.Bonus = BonusScreen(root, game, "Bonus", bonusConfig, bonus);
			screens.Add(game.Bonus);
			if (progressiveConfig != null)
			{
				game.Progressive = BonusScreen(root, game, "Progressive", progressiveConfig, progressive);
				screens.Add(game.Progressive);
			}
			game.Screens = screens.ToArray();
			return root;
		});
	}

	/// <summary>
	/// Each slot screen gets three reels and five payline children, Payline1 to Payline5, all
	/// hidden until something activates them.
	/// </summary>
	static SlotMachineView SlotScreen(GameObject root, string name, string config, string screenType)
	{
		SlotMachineView view = Child<SlotMachineView>(root, name);
		view.ConfigName = config;
		view.ScreenType = screenType;
		view.Reels = Reels(view.gameObject, 3);
		view.PaylineObjects = new GameObject[5];
		for (int i = 0; i < view.PaylineObjects.Length; i++)
		{
			view.PaylineObjects[i] = Child(view.gameObject, "Payline" + (i + 1));
			view.PaylineObjects[i].SetActive(false);
		}
		return view;
	}

	static List<ReelView> Reels(GameObject parent, int count)
	{
		List<ReelView> reels = new List<ReelView>();
		for (int i = 0; i < count; i++)
		{
			ReelView reel = Child<ReelView>(parent, "Reel" + i);
			reel.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 0f);
			// Reels are centred on the parent, 2 units apart, which matches the collider width.
			// With count 3 the offset is (i - 1) * 2, giving x = -2, 0 and 2.
			reel.transform.localPosition = new Vector3((i - (count - 1) / 2f) * 2f, 0f, 0f);
			reels.Add(reel);
		}
		return reels;
	}

	/// <summary>
	/// The factory adds the view to the empty child. The view then gets the config, uses the
	/// child's name ("Bonus" or "Progressive") as its ScreenType, and gets the owning GameLogic.
	/// </summary>
	static ScreenBehavior BonusScreen(GameObject root, GameLogic game, string name, string config, Func<GameObject, LegacyBonusView> build)
	{
		GameObject screen = Child(root, name);
		LegacyBonusView view = build(screen);
		view.ConfigName = config;
		view.ScreenType = name;
		view.GameLogic = game;
		return view;
	}

	// The free-spin entrance that lets the player pick the multiplier (BGManager.ShowFreeSpinTransition).
	static GameObject MultiplierPick(GameObject root)
	{
		// There are three options, Option1 to Option3, each with its own sprite and a "Value" text
		// child.
		GameObject pick = Child(root, "FreeSpinTransition");
		TempleGatesFreespinTransition transition = pick.AddComponent<TempleGatesFreespinTransition>();
		transition.OptionButtons = new tk2dUIItem[3];
		for (int i = 0; i < 3; i++)
		{
			tk2dUIItem option = Child<tk2dUIItem>(pick, "Option" + (i + 1));
			option.gameObject.AddComponent<tk2dSprite>();
			Child<tk2dTextMesh>(option.gameObject, "Value");
			transition.OptionButtons[i] = option;
		}
		pick.SetActive(false);
		return pick;
	}

	static LegacyBonusView PickRandom(GameObject screen)
	{
		PickRandomBonusView view = screen.AddComponent<PickRandomBonusView>();
		// There are twelve items, Item1 to Item12.
		view.Items = Buttons(screen, "Item", 12);
		return view;
	}

	static LegacyBonusView FindPair(GameObject screen)
	{
		FindPairBonusView view = screen.AddComponent<FindPairBonusView>();
		// There are ten tiles, Tile1 to Tile10, each with a "Picture" sprite child.
		view.Items = Buttons(screen, "Tile", 10);
		foreach (tk2dUIItem tile in view.Items)
		{
			Child<tk2dSprite>(tile.gameObject, "Picture");
		}
		return view;
	}

	/// <summary>
	/// These four bonus views (here and the wheel variants below) get no children or fields from
	/// this builder.
	/// </summary>
	static LegacyBonusView DealNoDeal(GameObject screen)
	{
		return screen.AddComponent<DealNoDealBonusView>();
	}

	static LegacyBonusView MoneyBags(GameObject screen)
	{
		MoneyBagsBonusView view = screen.AddComponent<MoneyBagsBonusView>();
		// The four bags are text meshes, but the view stores them as GameObjects.
		view.Bags = new GameObject[4];
		for (int i = 0; i < view.Bags.Length; i++)
		{
			view.Bags[i] = Child<tk2dTextMesh>(screen, "Bag" + (i + 1)).gameObject;
		}
		return view;
	}

	static LegacyBonusView HiLo(GameObject screen)
	{
		// RewardTexts and RewardBackings are added to but never created here, so HiLoBonusView
		// must supply empty lists. Index i of each list belongs to the same reward row.
		HiLoBonusView view = screen.AddComponent<HiLoBonusView>();
		view.Card = Child<SimplePlayingCard>(screen, "Card");
		view.Card.Values = new List<tk2dBaseSprite> { Child<tk2dSprite>(view.Card.gameObject, "Value") };
		view.Card.Suits = new List<tk2dBaseSprite> { Child<tk2dSprite>(view.Card.gameObject, "Suit") };
		for (int i = 0; i < 8; i++)
		{
			view.RewardTexts.Add(Child<tk2dTextMesh>(screen, "Reward" + (i + 1)));
			view.RewardBackings.Add(Child(view.RewardTexts[i].gameObject, "Lit"));
		}
		return view;
	}

	static LegacyBonusView Wheel(GameObject screen)
	{
		return screen.AddComponent<WheelBonusView>();
	}

	static LegacyBonusView Pachinko(GameObject screen)
	{
		PachinkoBonusView view = screen.AddComponent<PachinkoBonusView>();
		// The nine bins are symmetric: 10 at both edges, falling to 0.5 in the middle bin (index
		// 4).
		view.BinMultipliers = new double[] { 10, 5, 2, 1, 0.5, 1, 2, 5, 10 };
		return view;
	}

	static LegacyBonusView Pyramid(GameObject screen)
	{
		// Each of the four levels gets three Pick buttons as children. The view only holds the
		// levels themselves.
		PyramidProgressiveBonusView view = screen.AddComponent<PyramidProgressiveBonusView>();
		view.Levels = new GameObject[4];
		for (int i = 0; i < view.Levels.Length; i++)
		{
			view.Levels[i] = Child(screen, "Level" + (i + 1));
			Buttons(view.Levels[i], "Pick", 3);
		}
		return view;
	}

	static LegacyBonusView MegaWheel(GameObject screen)
	{
		return screen.AddComponent<MegaWheelBonusView>();
	}

	static LegacyBonusView TripleWheel(GameObject screen)
	{
		return screen.AddComponent<TripleWheelBonusView>();
	}

	// Two groups of three trials; each item shows its title and icon, and opens its info when pressed.
	static GameObject AchievementDialogPrefab()
	{
		GameObject root = new GameObject("AchievementDialog");
		AchievementDialog dialog = root.AddComponent<AchievementDialog>();
		dialog.Groups = new List<AchievementGroupUI>();
		for (int g = 0; g < 2; g++)
		{
			AchievementGroupUI group = Child<AchievementGroupUI>(root, "Group" + (g + 1));
			group.Items = new List<tk2dSprite>();
			for (int i = 0; i < 3; i++)
			{
				tk2dSprite item = Child<tk2dSprite>(group.gameObject, "Item" + (i + 1));
				item.gameObject.AddComponent<tk2dUIItem>();
				Child<tk2dTextMesh>(item.gameObject, "Title");
				Child<tk2dSprite>(item.gameObject, "Icon");
				group.Items.Add(item);
			}
			// The "Completed" marker of each group starts hidden.
			group.CompletedUI = Child(group.gameObject, "Completed");
			group.CompletedUI.SetActive(false);
			dialog.Groups.Add(group);
		}
		return root;
	}

	// The multi-slot prefab: a MultiSlotView over <count> single machines of three reels each.
	static GameObject MultiMachine(int count)
	{
		GameObject root = new GameObject("ClassicMultiMachine");
		MultiSlotView view = root.AddComponent<MultiSlotView>();
		view.MachineViews = new List<SingleMachineView>();
		for (int i = 0; i < count; i++)
		{
			SingleMachineView machine = Child<SingleMachineView>(root, "Machine" + (i + 1));
			// Machines are stacked from top to bottom: y = (1 - i) * 4 gives 4, 0 and -4 for count
			// 3.
			machine.transform.localPosition = new Vector3(0f, (1 - i) * 4f, 0f);
			machine.Reels = Reels(machine.gameObject, 3);
			view.MachineViews.Add(machine);
		}
		return root;
	}

	/// <summary>
	/// Children are named with a 1-based index, such as Item1, and each one has a "Text" text mesh.
	/// </summary>
	static tk2dUIItem[] Buttons(GameObject parent, string name, int count)
	{
		tk2dUIItem[] buttons = new tk2dUIItem[count];
		for (int i = 0; i < count; i++)
		{
			buttons[i] = Child<tk2dUIItem>(parent, name + (i + 1));
			Child<tk2dTextMesh>(buttons[i].gameObject, "Text");
		}
		return buttons;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// Passing false keeps the new child's local position at the origin, so it sits exactly on
		// its parent.
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}
}
