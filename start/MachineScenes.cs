using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The machine scene ("SlotLoader", which Util.LoadSlotLevel loads) and the machine prefabs "<Name>Machine".
public static class MachineScenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("SlotLoader", () =>
		{
			Scenes.CreateCamera();
			if (Object.FindObjectOfType<UILogic>() == null)
			{
				CreateUILogic();
			}
			LevelUpToaster();
			EngineHost.CreateRoot<SlotLoader>("SlotLoader");
		});

		EngineHost.RegisterPrefab("MachineUI/ClassicMachineSpecificUI", ClassicHud);
		EngineHost.RegisterPrefab("MachineUI/HourlyMachineSpecificUI", () =>
		{
			HourlyMachineSpecificUI hud = Hud<HourlyMachineSpecificUI>("HourlyMachineSpecificUI");
			hud.SpinImageButton = SpinImage(hud.SpinButton, "button_spin", "button_freespin", "button_autospin");
			return hud.gameObject;
		});
		EngineHost.RegisterPrefab("MachineUI/MultiMachineSpecificUI", () =>
		{
			MultiMachineSpecificUI hud = Hud<MultiMachineSpecificUI>("MultiMachineSpecificUI");
			hud.SpinImageButton = SpinImage(hud.SpinButton, "button_spin", "button_freespin", "button_autospin");
			return hud.gameObject;
		});

		EngineHost.RegisterPrefab("ClassicSevensMachine", ClassicSevens);
	}

	// The UILogic a scene with slot machines holds: the modal backgrounds carry their sprite.
	public static UILogic CreateUILogic()
	{
		UILogic ui = EngineHost.CreateRoot<UILogic>("UILogic");
		ui.ModalBG.AddComponent<tk2dSprite>();
		ui.ModalPrefab = Child(ui.transform, "ModalPrefab");
		ui.ModalPrefab.AddComponent<tk2dSprite>();
		ui.ModalPrefab.SetActive(false);
		return ui;
	}

	// The level-up toaster UILogic.ShowLevelUpDialog finds in the scene: its content shows while it counts up.
	static void LevelUpToaster()
	{
		GameObject go = new GameObject("LevelUpV3Dialog");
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

	static T Hud<T>(string name) where T : BaseMachineSpecificUI
	{
		T hud = new GameObject(name).AddComponent<T>();
		hud.gameObject.AddComponent<PiggyBankLobbyLogic>();
		hud.gameObject.AddComponent<SaleBadge>();
		hud.SpinButton = Child(hud.transform, "SpinButton").AddComponent<tk2dUIItem>();
		hud.SpinDooberEmitter = Emitter(hud.transform, "SpinDooberEmitter");
		hud.BetDooberEmitter = Emitter(hud.transform, "BetDooberEmitter");
		hud.MachineCreditEmitter = Emitter(hud.transform, "MachineCreditEmitter");
		return hud;
	}

	// Doobers fly from the emitter to its target.
	static DooberEmitter Emitter(Transform parent, string name)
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
		image.OnDownImage = images.Select(i => i + "_down").ToArray();
		return image;
	}

	static GameObject ClassicSevens()
	{
		SimpleMachineRoot root = Root<SimpleMachineRoot>("ClassicSevensMachine");
		root.MainMachineView = View<DeluxeMachine>(root, "SlotMachine", 3, 3, 1);
		return root.gameObject;
	}

	static T Root<T>(string name) where T : SimpleMachineRoot
	{
		T root = new GameObject(name).AddComponent<T>();
		root.SecondaryMachines = new List<SimpleMachineRoot.SecondaryMachine>();
		return root;
	}

	// A reel view: reels of symbols one unit high, one payline object per line (shown by its sprite name).
	static T View<T>(SimpleMachineRoot root, string name, int reels, int rows, int lines) where T : SimpleMachineView
	{
		T view = Child(root.transform, name).AddComponent<T>();
		view.Reels = new List<SimpleReelView>();
		for (int i = 0; i < reels; i++)
		{
			SimpleReelView reel = Child(view.transform, "Reel" + i).AddComponent<SimpleReelView>();
			reel.Box = reel.gameObject.AddComponent<BoxCollider>();
			reel.Box.size = new Vector3(1, rows, 1);
			view.Reels.Add(reel);
		}
		view.Paylines = Child(view.transform, "Paylines").AddComponent<SimplePaylines>();
		view.Paylines.Lines = new List<GameObject>();
		for (int i = 0; i < lines; i++)
		{
			GameObject line = Child(view.Paylines.transform, "Line" + i);
			line.AddComponent<tk2dSprite>().SetSprite("payline_" + (i + 1));
			view.Paylines.Lines.Add(line);
		}
		view.ReelStopCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, -0.15f), new Keyframe(0.25f, 0));
		return view;
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}
}
