/*
 * Shows the player's current piggy bank as an offer to buy and hands the purchase to a purchase
 * dialog. Init must run before any click: it reads the current bank and its package from
 * PiggyBankManager, fills the text, sprites and button, and sets the two fields that both click
 * handlers use. Start only wires the buttons. Clicking OK with a positive credit grant queues a
 * PurchaseExecutor. A successful purchase hides this object, and closing the executor closes this
 * dialog. Each step logs a stats event with the bank name and credit amount.
 */
using System.Collections.Generic;
using Assets.Payments;
using UnityEngine;

public class PiggyBankCollectDialog : DialogView {
	public tk2dTextMesh TitleText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh ValueText;
	public tk2dSprite PigSprite;
	public tk2dSprite CollectInfoSprite;
	public tk2dUIItem OkButton;
	public tk2dUIItem CloseButton;
	public GameObject ValueObject;
	private PiggyBank BankToPurchase;

	private PurchasePackage PiggyBankPackage;

	// Use this for initialization
	void Start() {
		if (OkButton != null) {
			OkButton.OnClick += OkButton_OnClick;
		}
		if (CloseButton != null) {
			CloseButton.OnClick += CloseButton_OnClick;
		}
	}

	public void Init() {
		BankToPurchase = PiggyBankManager.Instance.GetCurrentPiggyBank();
		PiggyBankPackage = PiggyBankManager.Instance.GetCurrentPiggyBankPackage();

		double credits = PiggyBankPackage.GetGrantValue("Credits");
		DescriptionText.text = Util.CreditFormat(credits);

		//Show the originalPrice
		float originalPrice = PurchaseUtils.CalculateOriginalPrice("Credits", (float)credits);
		if(ValueObject != null && ValueText != null){
			// The crossed-out value shows only when the package costs less than the computed
			// original price of its credits; an equal or higher price hides it.
			if(PiggyBankPackage.Price < originalPrice) {
				ValueObject.SetActive(true);
				ValueText.text = PurchaseUtils.SimplePriceFormat(originalPrice, true);
			} else {
				ValueObject.SetActive(false);
			}
		}

		if (PigSprite != null) {
			if (PiggyBankManager.Instance.IsPiggyBankFull()) {
				PigSprite.SetSprite("pig_big_pink_full");
				CollectInfoSprite.gameObject.SetActive(false);
			} else {
				PigSprite.SetSprite("pig_big_pink");
				CollectInfoSprite.gameObject.SetActive(true);
			}
		}

		if (OkButton != null) {
			var cachedButton = OkButton.GetComponent<GenericButton>();
			// Price is scaled by 0.01 for display, so a Price of 499 shows as "Break Now for
			// $4.99".
			cachedButton.SetText("Break Now for " + string.Format("${0:0.00}", (PiggyBankPackage.Price * 0.01f)));
			// The gray background marks an empty bank; with zero credits OkButton_OnClick does
			// nothing.
			cachedButton.SetBackground(credits > 0 ? "ui_button_chrome_green" : "ui_button_chrome_gray");
		}

		var dict = new Dictionary<string, object> {
			{ "bank_type", BankToPurchase.Name },
			{ "bank_quantity", credits }
		};
		StatsManager.Instance.LogEvent("piggyBankView", dict);
	}

	private void CloseButton_OnClick() {
		var dict = new Dictionary<string, object> {
			{ "bank_type", BankToPurchase.Name },
			{ "bank_quantity", PiggyBankPackage.GetGrantValue("Credits") }
		};
		StatsManager.Instance.LogEvent("piggyBankClose", dict);
		Close();
	}

	private void OkButton_OnClick() {
		if (PiggyBankPackage.GetGrantValue("Credits") > 0) {
			var uiLogic = (UILogic)UILogic.FindObjectOfType(typeof(UILogic));
			if (uiLogic != null) {
				PurchaseExecutor dlg = uiLogic.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");

				// The GameObject is captured so the success callback can compare it with null and
				// skip hiding if this dialog was destroyed before the purchase finished.
				GameObject capturedGO = gameObject;

				dlg.Init(PiggyBankPackage, "piggybank", string.Empty, true);
				dlg.OnSuccess += () => {
					if (capturedGO != null) {
						capturedGO.SetActive(false);
					}
				};
				dlg.OnClose += Close;
				uiLogic.DialogManager.Queue(dlg, true);
			}

			var dict = new Dictionary<string, object> {
			{ "bank_type", BankToPurchase.Name },
			{ "bank_quantity", PiggyBankPackage.GetGrantValue("Credits") }
			};
			StatsManager.Instance.LogEvent("piggyBankClickPackage", dict);
		}
	}
}
