using UnityEngine;

// The engagement prefabs whose buttons, lists and sprites the code indexes or looks up (placeholders hold empty
// lists and bare children): the rate-app and survey dialogs, the spin stats dialog, the cross-promotion card and
// banner; and the lobby's friends panel (MFSDialog) with its button and the menu button's notification jewel.
public static class EngagementPrefabs
{
	public static void Register()
	{
		EngineHost.RegisterPrefab("RateAppDialog_Step1", RateAppV2);
		EngineHost.RegisterPrefab("RateAppDialog", RateAppV1);
		EngineHost.RegisterPrefab("NPSDialog", Survey);
		EngineHost.RegisterPrefab("SpinStatsDialog", SpinStats);
		EngineHost.RegisterPrefab("DialogPrefabs/CrossPromoLobbyCard", PromoCard);
		EngineHost.RegisterPrefab("CarouselPrefabs/XPromoBanner", PromoBanner);
	}

	// The lobby's friends panel opened (MFSDialog.Init) by its button, the jewel on the menu button that a press
	// hides for some days (NotifJewel.Trigger), both as the prefab's messages wire them, and the rate-us button's text.
	public static void LobbyObjects(LobbyOrthoLogic lobby)
	{
		GameObject panel = new GameObject("FriendsDialog");
		panel.SetActive(false);
		MFSDialog friends = panel.AddComponent<MFSDialog>();
		friends.SendAllButton = Child<tk2dUIItem>(panel, "SendAllButton");
		friends.SendAllButton.gameObject.AddComponent<BoxCollider>();
		Child<tk2dSlicedSprite>(friends.SendAllButton.gameObject, "Background");
		Child<tk2dTextMesh>(friends.SendAllButton.gameObject, "Text");
		friends.Loading = Label(panel, "Loading", "Loading friends...");
		friends.NoFriendsDisplay = Label(panel, "NoFriendsDisplay", "No friends playing yet");
		friends.PlayingToggle = Toggle(panel, "PlayingToggle", "PlayingOnToggle");
		friends.PlayingToggle.IsOn = true;
		friends.SuggestedToggle = Toggle(panel, "SuggestedToggle", "SuggestedOnToggle");
		friends.SelectAllToggle = Toggle(panel, "SelectAllToggle", "SelectAllOnToggle");
		EngineHost.Wire(friends);
		panel.SetActive(true);

		tk2dUIItem open = new GameObject("FriendsButton").AddComponent<tk2dUIItem>();
		open.sendMessageTarget = panel;
		open.SendMessageOnClickMethodName = "Init";

		// the rate-us button that takes the bonus button's place during its cooldown shows the cooldown
		Child<tk2dTextMesh>(lobby.RateAppPostBonusUI.gameObject, "Text");

		NotifJewel jewel = Child<NotifJewel>(lobby.MenuButtonSM.gameObject, "MenuJewel");
		jewel.DateTimeKey = "MenuJewel";
		jewel.gameObject.AddComponent<tk2dSprite>().SetSprite("notif_jewel");
		lobby.MenuButtonSM.sendMessageTarget = jewel.gameObject;
		lobby.MenuButtonSM.SendMessageOnClickMethodName = "Trigger";
	}

	// RateAppDialogV2: five star buttons, each with its star sprite; Submit turns green once a star is chosen.
	static GameObject RateAppV2()
	{
		GameObject root = new GameObject("RateAppDialog_Step1");
		RateAppDialogV2 dialog = root.AddComponent<RateAppDialogV2>();
		dialog.StarButtons = new System.Collections.Generic.List<tk2dUIItem>();
		dialog.StarImages = new System.Collections.Generic.List<tk2dSprite>();
		for (int i = 1; i <= 5; i++)
		{
			tk2dUIItem star = Child<tk2dUIItem>(root, "Star" + i);
			dialog.StarButtons.Add(star);
			dialog.StarImages.Add(star.gameObject.AddComponent<tk2dSprite>());
		}
		dialog.SubmitButton = Child<tk2dUIItem>(root, "SubmitButton");
		dialog.SubmitButton.gameObject.AddComponent<BoxCollider>();
		dialog.SubmitButtonImage = Child<tk2dSlicedSprite>(dialog.SubmitButton.gameObject, "Background");
		return root;
	}

	// The first rate-app dialog: five star buttons.
	static GameObject RateAppV1()
	{
		GameObject root = new GameObject("RateAppDialog");
		RateAppDialog dialog = root.AddComponent<RateAppDialog>();
		dialog.StarButton = new tk2dUIItem[5];
		for (int i = 0; i < 5; i++)
		{
			dialog.StarButton[i] = Child<tk2dUIItem>(root, "Star" + (i + 1));
		}
		return root;
	}

	// NPSDialog: five radio buttons (a TabSet) and an action button whose background it greys out until one is set.
	static GameObject Survey()
	{
		GameObject root = new GameObject("NPSDialog");
		NPSDialog dialog = root.AddComponent<NPSDialog>();
		dialog.RadioButtons = Child<TabSet>(root, "RadioButtons");
		dialog.RadioButtons.Tabs = new System.Collections.Generic.List<Tab>();
		for (int i = 1; i <= 5; i++)
		{
			Tab tab = Child<Tab>(dialog.RadioButtons.gameObject, "Rating" + i);
			tab.Button = tab.gameObject.AddComponent<tk2dUIItem>();
			dialog.RadioButtons.Tabs.Add(tab);
		}
		dialog.ActionButton = Child<tk2dUIItem>(root, "ActionButton");
		GenericButton action = dialog.ActionButton.gameObject.AddComponent<GenericButton>();
		action.Background = Child<tk2dSlicedSprite>(action.gameObject, "Background");
		return root;
	}

	// SpinStatsDialog: one slot per symbol of the hourly machine, each filled with a SpinStatsContainer.
	static GameObject SpinStats()
	{
		GameObject root = new GameObject("SpinStatsDialog");
		SpinStatsDialog dialog = root.AddComponent<SpinStatsDialog>();
		dialog.Containers = new Transform[6];
		for (int i = 0; i < dialog.Containers.Length; i++)
		{
			dialog.Containers[i] = Child<Transform>(root, "Slot" + (i + 1));
		}
		GameObject container = new GameObject("SpinStatsContainer");
		SpinStatsContainer stats = container.AddComponent<SpinStatsContainer>();
		stats.SymbolPic = Child<tk2dSprite>(container, "SymbolPic");
		stats.SymbolName = Child<tk2dTextMesh>(container, "SymbolName");
		stats.SymbolWinnings = Child<tk2dTextMesh>(container, "SymbolWinnings");
		dialog.StatsContainerPrefab = container;
		return root;
	}

	// The lobby card of a cross promotion: its image is the sprite, the card a button.
	static GameObject PromoCard()
	{
		GameObject root = new GameObject("CrossPromoLobbyCard");
		root.AddComponent<tk2dSprite>();
		root.AddComponent<tk2dUIItem>();
		return root;
	}

	// The carousel banner of a cross promotion: a button (with the collider the carousel toggles) over the image.
	static GameObject PromoBanner()
	{
		GameObject root = new GameObject("XPromoBanner");
		root.AddComponent<BoxCollider>();
		root.AddComponent<tk2dUIItem>();
		Child<tk2dSprite>(root, "Image");
		root.AddComponent<CarouselCrossPromoLogic>();
		return root;
	}

	static GameObject Label(GameObject parent, string name, string text)
	{
		tk2dTextMesh label = Child<tk2dTextMesh>(parent, name);
		label.text = text;
		label.gameObject.SetActive(false);
		return label.gameObject;
	}

	static tk2dUIToggleButton Toggle(GameObject parent, string name, string message)
	{
		tk2dUIItem item = Child<tk2dUIItem>(parent, name);
		tk2dUIToggleButton toggle = item.gameObject.AddComponent<tk2dUIToggleButton>();
		toggle.sendMessageTarget = parent;
		toggle.SendMessageOnToggleMethodName = message;
		return toggle;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}
}
