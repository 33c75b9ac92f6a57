/*
 * Feedback prompt shown after a rating below five stars. Send logs an accept event and opens a
 * support email under the RateApp topic, and Decline only closes. Either way, Close unhooks both
 * buttons and raises OnClose once before clearing it.
 */
using System;
using UnityEngine;

/// <summary>
/// Implements a prompt to send an email when not given a 5 star rating
/// </summary>
public class RateAppDialogV2LowStar : DialogView {
	public tk2dUIItem SendEmailButton;
	public tk2dUIItem DeclineButton;

	public Action OnClose;

	private void Start() {
		StatsManager.Instance.LogEvent("emailFeedbackRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());
		SendEmailButton.OnClick += SendEmailButton_OnClick;
		DeclineButton.OnClick += DeclineButton_OnClick;
	}

	private void DeclineButton_OnClick() {
		Close();
	}

	private void SendEmailButton_OnClick() {
		StatsManager.Instance.LogEvent("emailFeedbackRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
		UserManager.Instance.InvokeSupportEmail("RateApp", null);
		Close();
	}

	public override void Close() {
		SendEmailButton.OnClick -= SendEmailButton_OnClick;
		DeclineButton.OnClick -= DeclineButton_OnClick;
		if (OnClose != null) {
			OnClose();
			OnClose = null;
		}
		base.Close();
	}
}
