using System;
using UnityEngine;

/// <summary>
/// This is a simple message dialog but modified for use while purchases are in progress
/// It is usually shown and then changed immediately before the purchase is complete
/// The dialog manages its own lifetime.
/// </summary>
public class PurchaseMessageDialog : MonoBehaviour {
	public const string DefaultWaitingText = "Waiting for purchase data...";
	public const string DefaultSuccessText = "Purchase Successful! Good luck!";
	public const string DefaultErrorText = "We were unable to process your order at this time. Please check your internet connection or try again in 30 minutes.";
	public const string DefaultError2Text = "We were unable to process your order at this time. Please check your internet connection or try again in 30 minutes.  For additional support, please contact customer service.";
	public int TimesShown { get; private set; }

	public tk2dUIItem CustomerSupportButton;
	public tk2dUIItem CloseButton;

	public tk2dTextMesh Text;

	private string SelectedPackage { get; set; }

	private void Start() {
		if (CloseButton != null) {
			CloseButton.OnClick += CloseButton_OnClick;
		}
		if (CustomerSupportButton != null) {
			CustomerSupportButton.OnClick += CustomerSupportButton_OnClick;
		}
	}

	private void CloseButton_OnClick() {
		gameObject.SetActive(false);
	}

	///<summary>
	///Show the message dialog with the specified information.
	///</summary>
	public void Show(string text, string packageId, bool showCloseButton, bool showCustomerSupportButton) {
		gameObject.SetActive(true);

		TimesShown++;
		SelectedPackage = packageId;

		if (Text != null) {
			Text.text = text;
		}

		if (CloseButton != null) {
			CloseButton.gameObject.SetActive(showCloseButton);
		}
		if (CustomerSupportButton != null) {
			CustomerSupportButton.gameObject.SetActive(showCustomerSupportButton);
		}
	}

	///<summary>
	///Show a message that the purchase was successful
	///</summary>
	public void ShowSuccess() {
		Show(DefaultSuccessText, null, true, false);
	}

	///<summary>
	///Show a waiting message
	///</summary>
	public void ShowWaiting() {
		Show(DefaultWaitingText, null, false, false);
	}

	///<summary>
	///Show a message that the purchase was unsuccessful
	///</summary>
	public void ShowError(string packageId) {
		//if it has shown 3 times, switch over to showing the customer support version
		var lastText = TimesShown >= 3;
		var errorText = lastText ? DefaultError2Text : DefaultErrorText;

		Show(errorText, packageId, true, lastText);
	}

	private void CustomerSupportButton_OnClick() {
		try {
			UserManager.Instance.InvokeSupportEmail("PaymentFailure",
				new PurchaseFailedPayload {
					PackageName = SelectedPackage,
					PurchaseTime = DateTime.UtcNow,
					TimeZone = TimeZone.CurrentTimeZone.StandardName,
				});
		} catch {

			UserManager.Instance.InvokeSupportEmail("PaymentFailure",
				new PurchaseFailedPayload {
					PackageName = SelectedPackage,
					PurchaseTime = DateTime.UtcNow,
					TimeZone = string.Empty,
				});
		}
	}
}
