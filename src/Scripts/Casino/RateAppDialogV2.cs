/*
 * Star rating dialog that, on submit, grants the configured credit incentive, records the rating
 * date and queues a follow-up dialog. A five-star rating leads to a review prompt and any lower
 * rating to an email prompt. Opening it logs a view and resets the RatingSessionDays count to 0,
 * and Submit stays disabled until a star is picked. OnClose is passed on to the follow-up dialog,
 * and Close unhooks every handler and clears OnClose. The static checks decide whether the dialog
 * may be shown after a win.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

/// <summary>
///	Star rating dialog that grants a credit incentive and leads to the follow-up dialogs
/// </summary>
public class RateAppDialogV2 : DialogView {


	public List<tk2dUIItem> StarButtons;
	public List<tk2dSprite> StarImages;

	public tk2dTextMesh CreditTextField;

	public tk2dUIItem SubmitButton;
	public tk2dSlicedSprite SubmitButtonImage;

	public tk2dUIItem CloseButton;
	public Action OnClose { get; set; }

	/// <summary>
	/// -1 means no star has been picked yet; otherwise the value runs from 1 to the number of star
	/// buttons.
	/// </summary>
	private int SelectedStarRating { get; set; }
	private double CreditGrant { get; set; }

	private void Start() {
		StatsManager.Instance.LogEvent("rateDialogView", StatsManager.Instance.BuildPlayerStateStats());
		UserManager.Instance.User.GetResource("RatingSessionDays").Count = 0d;

		SelectedStarRating = -1;
		EnableSubmitButton(false);

		RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();
		if (config == null) {
			Debug.LogError("RateAppConfig not found in PlatformConstants");
		} else {
			CreditGrant = config.CreditIncentive;
			if (CreditTextField != null) {
				CreditTextField.text = Util.CreditFormat(CreditGrant) + " Credits";
			}
		}

		foreach (tk2dUIItem starButton in StarButtons) {
			starButton.OnClickUIItem += starButton_OnClickUIItem;
		}
		SubmitButton.OnClick += SubmitButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	private void starButton_OnClickUIItem(tk2dUIItem obj) {
		// A button not in StarButtons is ignored. For the third button, index 2 gives rating 3, so
		// images 0 to 2 get the filled sprite and the rest the empty one.
		int index = StarButtons.IndexOf(obj);
		if (index < 0) {
			return;
		}

		SelectedStarRating = index + 1;
		for (int i = 0; i < StarImages.Count; i++) {
			string spriteName = "rateapp_star";
			if (i <= index) {
				spriteName = "rateapp_star_fun";
			}
			StarImages[i].SetSprite(spriteName);
		}
		EnableSubmitButton(true);
	}

	private void CloseButton_OnClick() {
		Close();
	}

	private void SubmitButton_OnClick() {
		if (SelectedStarRating < 0) {
			return;
		}

		var stats = StatsManager.Instance.BuildPlayerStateStats();
		stats["starRating"] = SelectedStarRating.ToString();
		StatsManager.Instance.LogEvent("rateDialogStarClicked", stats);

		if (CreditGrant > 0d) {
			// The incentive is granted on submit whatever the rating; a zero grant, or a missing
			// config, adds nothing.
			UserManager.Instance.User.Credits += CreditGrant;
		}
		UserManager.Instance.User.SetDate("LastRatingDate", DateTime.UtcNow);

		var uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
		if (SelectedStarRating == 5) {
			string bonusDialogName = "RateAppDialog_Step2A";
			string plainDialogName = "RateAppDialog_Step2C";
			string dialogName = plainDialogName;
			// The bonus variant of the five-star dialog is used only when the RateApp_Bonus
			// experiment value is above 0.
			if (UserManager.Instance.GetExperiment("RateApp_Bonus") > 0) {
				dialogName = bonusDialogName;
			}
			RateAppDialogV2FiveStar fiveStarDialog = uiLogic.DialogManager.CreateAndQueueDialog<RateAppDialogV2FiveStar>(dialogName, false);
			// OnClose is read here, before Close clears it, so the follow-up dialog inherits the
			// caller's callback.
			fiveStarDialog.OnClosed = OnClose;
		} else {
			RateAppDialogV2LowStar lowStarDialog = uiLogic.DialogManager.CreateAndQueueDialog<RateAppDialogV2LowStar>("RateAppDialog_Step2B", false);
			lowStarDialog.OnClose = OnClose;
		}
		Close();
	}

	public override void Close() {
		foreach (tk2dUIItem starButton in StarButtons) {
			starButton.OnClickUIItem -= starButton_OnClickUIItem;
		}
		SubmitButton.OnClick -= SubmitButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		OnClose = null;
		base.Close();
	}

	private void EnableSubmitButton(bool enabled) {
		BoxCollider boxCollider = SubmitButton.GetComponent<BoxCollider>();
		if (boxCollider != null) {
			boxCollider.enabled = enabled;
		}

		string spriteName = "ui_button_chrome_green";
		if (!enabled) {
			spriteName = "ui_button_chrome_gray";
		}
		SubmitButtonImage.SetSprite(spriteName);
	}

	public static bool CanShowThisVersion() {
		// Returns false once the five-star incentive has been taken in this game version, because
		// taking it stores a date keyed by the version.
		return !UserManager.Instance.User.GetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION).HasValue;
	}

	public static bool CanShowFromMultiplier(double winMultiplier) {
		if (winMultiplier >= 10d && CanShowThisVersion()) {
			var lastRatingDate = UserManager.Instance.User.GetDate("LastRatingDate");
			// All three conditions must hold: a win of at least 10 times, 7 or more days since the
			// last rating (or no rating yet), and a RatingSessionDays count of 3 or more. A 12x
			// win 6 days after rating returns false.
			if (!lastRatingDate.HasValue || (DateTime.UtcNow - lastRatingDate.Value).TotalDays >= 7d) {
				if (UserManager.Instance.User.GetResource("RatingSessionDays").Count >= 3d) {
					return true;
				}
			}
		}
		return false;
	}
}
