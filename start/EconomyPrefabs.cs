using UnityEngine;

// The economy dialog prefabs whose rows, buttons and labels the code indexes or looks up (placeholders hold
// empty arrays and bare children): the buy page, the sale dialog, the out-of-credits dialogs, the piggy bank,
// the special deal, the rocket card pack and album.
public static class EconomyPrefabs
{
	public static void Register()
	{
		EngineHost.RegisterPrefab("VIPPurchaseDialogWithPages", BuyPage);
		EngineHost.RegisterPrefab("SaleDialogB", Sale);
		EngineHost.RegisterPrefab("OutOfCreditsDialogV2", () => OutOfCredits<OutOfCreditsDialogV2>("OutOfCreditsDialogV2"));
		EngineHost.RegisterPrefab("OutOfCreditsDialogXPromo", () => OutOfCredits<OutOfCreditsDialogXPromo>("OutOfCreditsDialogXPromo"));
		EngineHost.RegisterPrefab("PiggyBankCollectDialog", PiggyBankCollect);
		EngineHost.RegisterPrefab("SpecialDealDialog", SpecialDeal);
		EngineHost.RegisterPrefab("RocketCard_GrantCards", RocketCardGrant);
		EngineHost.RegisterPrefab("RocketCard_Album", RocketCardAlbum);
	}

	// VIPPurchaseDialogWithPages.Populate needs one row per package of a page (6).
	static GameObject BuyPage()
	{
		GameObject root = new GameObject("VIPPurchaseDialogWithPages");
		VIPPurchaseDialogWithPages dialog = root.AddComponent<VIPPurchaseDialogWithPages>();
		dialog.PackageRows = new VIPPackageRow[6];
		for (int i = 0; i < dialog.PackageRows.Length; i++)
		{
			dialog.PackageRows[i] = Child<VIPPackageRowWithPages>(root, "Row" + (i + 1));
		}
		return root;
	}

	// SaleDialog.Setup fills three package slots, each buy button a GenericButton showing the price.
	static GameObject Sale()
	{
		GameObject root = new GameObject("SaleDialogB");
		SaleDialog dialog = root.AddComponent<SaleDialog>();
		int n = SaleDialog.NumberOfSlots;
		dialog.PurchaseButtons = new tk2dUIItem[n];
		dialog.CreditAmount = new tk2dTextMesh[n];
		dialog.WasCost = new tk2dTextMesh[n];
		dialog.NowCost = new tk2dTextMesh[n];
		dialog.VIPPointText = new tk2dTextMesh[n];
		for (int i = 0; i < n; i++)
		{
			GameObject slot = new GameObject("Slot" + (i + 1));
			slot.transform.SetParent(root.transform, false);
			dialog.PurchaseButtons[i] = Button(slot, "BuyButton");
			dialog.CreditAmount[i] = Child<tk2dTextMesh>(slot, "Credits");
			dialog.WasCost[i] = Child<tk2dTextMesh>(slot, "WasCost");
			dialog.NowCost[i] = Child<tk2dTextMesh>(slot, "NowCost");
			dialog.VIPPointText[i] = Child<tk2dTextMesh>(slot, "VIPPoints");
		}
		return root;
	}

	// OutOfCreditsDialogV2.Init writes each slot's price into the text under its button.
	static GameObject OutOfCredits<T>(string name) where T : OutOfCreditsDialogV2
	{
		GameObject root = new GameObject(name);
		T dialog = root.AddComponent<T>();
		dialog.Slot1Button = Child<tk2dUIItem>(root, "Slot1Button");
		Child<tk2dTextMesh>(dialog.Slot1Button.gameObject, "Price");
		dialog.Slot2Button = Child<tk2dUIItem>(root, "Slot2Button");
		Child<tk2dTextMesh>(dialog.Slot2Button.gameObject, "Price");
		OutOfCreditsDialogXPromo xpromo = dialog as OutOfCreditsDialogXPromo;
		if (xpromo != null)
		{
			// the promotion's image is a button sending the dialog its CrossPromoClick message
			tk2dUIItem promo = Child<tk2dUIItem>(root, "CrossPromoSprite");
			xpromo.CrossPromoSprite = promo.gameObject.AddComponent<tk2dSprite>();
			promo.sendMessageTarget = root;
			promo.SendMessageOnClickMethodName = "CrossPromoClick";
		}
		return root;
	}

	// PiggyBankCollectDialog.Init labels its OK button "Break Now for $x" through GenericButton.
	static GameObject PiggyBankCollect()
	{
		GameObject root = new GameObject("PiggyBankCollectDialog");
		PiggyBankCollectDialog dialog = root.AddComponent<PiggyBankCollectDialog>();
		dialog.OkButton = Button(root, "OkButton");
		return root;
	}

	// The deal's dialog counts down on its own timer.
	static GameObject SpecialDeal()
	{
		GameObject root = new GameObject("SpecialDealDialog");
		SpecialDealDialog dialog = root.AddComponent<SpecialDealDialog>();
		dialog.Timer = Child<CountdownTimer>(root, "Timer");
		dialog.Timer.Text = Child<tk2dTextMesh>(dialog.Timer.gameObject, "Text");
		return root;
	}

	// A card pack: the closed pack (Pane1) opens onto the pane holding the cards and the buttons that follow.
	static GameObject RocketCardGrant()
	{
		GameObject root = new GameObject("RocketCard_GrantCards");
		RocketCardGrantDialog dialog = root.AddComponent<RocketCardGrantDialog>();
		dialog.Pane1 = Child<tk2dUIItem>(root, "Pane1");
		dialog.OpenButton = Child<tk2dUIItem>(dialog.Pane1.gameObject, "OpenButton");
		dialog.Pane2 = Child<tk2dUIItem>(root, "Pane2");
		GameObject pane = dialog.Pane2.gameObject;
		dialog.RocketCard1 = Child<RocketCard>(pane, "RocketCard1");
		dialog.RocketCard2 = Child<RocketCard>(pane, "RocketCard2");
		dialog.RocketCard3 = Child<RocketCard>(pane, "RocketCard3");
		dialog.RocketCard4 = Child<RocketCard>(pane, "RocketCard4");
		dialog.RocketCard5 = Child<RocketCard>(pane, "RocketCard5");
		dialog.OpenMoreButton = Child<tk2dUIItem>(pane, "OpenMoreButton");
		dialog.AlbumButton = Child<tk2dUIItem>(pane, "AlbumButton");
		dialog.CloseButton = Child<tk2dUIItem>(pane, "CloseButton");
		return root;
	}

	// The album page has ten card places; the data's collections have five cards, so places 6-10 stay hidden
	// (PopulateCards fills only a collection's cards).
	static GameObject RocketCardAlbum()
	{
		GameObject root = new GameObject("RocketCard_Album");
		RocketCardAlbumDialog dialog = root.AddComponent<RocketCardAlbumDialog>();
		for (int i = 1; i <= 10; i++)
		{
			RocketCard card = Child<RocketCard>(root, "RocketCard" + i);
			card.gameObject.SetActive(i <= 5);
			typeof(RocketCardAlbumDialog).GetField("RocketCard" + i).SetValue(dialog, card);
		}
		return root;
	}

	// A GenericButton: a tk2dUIItem whose label is the text under Content.
	static tk2dUIItem Button(GameObject parent, string name)
	{
		tk2dUIItem item = Child<tk2dUIItem>(parent, name);
		GenericButton button = item.gameObject.AddComponent<GenericButton>();
		button.Content = new GameObject("Content");
		button.Content.transform.SetParent(item.transform, false);
		Child<tk2dTextMesh>(button.Content, "Label");
		return item;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}
}
