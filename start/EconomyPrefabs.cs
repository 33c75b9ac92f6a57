using UnityEngine;

// The economy dialog prefabs whose rows, buttons and labels the code indexes or looks up (placeholders hold
// empty arrays and bare children): the buy page, the sale dialog, the out-of-credits dialogs, the piggy bank.
public static class EconomyPrefabs
{
	public static void Register()
	{
		EngineHost.RegisterPrefab("VIPPurchaseDialogWithPages", BuyPage);
		EngineHost.RegisterPrefab("SaleDialogB", Sale);
		EngineHost.RegisterPrefab("OutOfCreditsDialogV2", () => OutOfCredits<OutOfCreditsDialogV2>("OutOfCreditsDialogV2"));
		EngineHost.RegisterPrefab("OutOfCreditsDialogXPromo", () => OutOfCredits<OutOfCreditsDialogXPromo>("OutOfCreditsDialogXPromo"));
		EngineHost.RegisterPrefab("PiggyBankCollectDialog", PiggyBankCollect);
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
