/*
 * Review prompt shown after a five-star rating. Accept grants the configured review credits, marks
 * the incentive as taken for this game version, saves the user and opens the store URL. Decline
 * only closes. Close unhooks both buttons, raises OnClosed once and then clears it.
 */
using System;
using UnityEngine;
using Engine;

/// <summary>
/// Modal dialog that is shown immediately after the user gave
/// the app a 5-star rating.
/// </summary>
public class RateAppDialogV2FiveStar : DialogView {
	/// <summary>
	/// A label that shows the credit gain
	/// </summary>
	public tk2dTextMesh CreditTextField;

	public tk2dUIItem DeclineButton;
	public tk2dUIItem AcceptButton;

	public Action OnClosed { get; set; }
	private double CreditGrant { get; set; }
	private string RateAppURL { get; set; }

	private void Start() {
		StatsManager.Instance.LogEvent("reviewRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());

		RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();
		if (config != null) {
			// CreditGrant is read only when the label exists; without CreditTextField, Accept
			// grants nothing and the version date is not stored.
			if (CreditTextField != null) {
				CreditGrant = config.CreditReviewIncentive;
				CreditTextField.text = CreditGrant.ToString() + " Credits";
			}
			RateAppURL = config.Url;
		}

		AcceptButton.OnClick += AcceptButton_OnClick;
		DeclineButton.OnClick += DeclineButton_OnClick;
	}

	private void DeclineButton_OnClick() {
		Close();
	}

	private void AcceptButton_OnClick() {
		if (CreditGrant > 0d) {
			UserManager.Instance.User.Credits += CreditGrant;
			// This is the date RateAppDialogV2.CanShowThisVersion checks, so the rating dialog is
			// not offered again in this game version.
			UserManager.Instance.User.SetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION, DateTime.UtcNow);
		}

		StatsManager.Instance.LogEvent("reviewRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
		UserManager.Instance.Save(true);

		if (!string.IsNullOrEmpty(RateAppURL)) {
			Application.OpenURL(RateAppURL);
		}
		Close();
	}

	public override void Close() {
		AcceptButton.OnClick -= AcceptButton_OnClick;
		DeclineButton.OnClick -= DeclineButton_OnClick;
		if (OnClosed != null) {
			OnClosed();
			OnClosed = null;
		}
		base.Close();
	}
}
