/*
 * Runs the rating dialog chain. TryFire checks the win size, the time since the last rating and
 * the session count, then queues RateAppDialog and hooks its callbacks. A star rating is logged
 * and queues a review request for five stars or a feedback request otherwise, then saves the user
 * and raises OnCreditUpdate. Accepting the review stores LastRatingDate and opens the configured
 * URL; accepting feedback opens a support email. Closing any dialog in the chain runs Close, which
 * clears IsOpen and raises OnClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

/// <summary>
/// Class that represents the chain of dialogs/for the Rate this app system
/// </summary>
public class RateAppFlow : MonoBehaviour {
    public FlyupText FlyupTextPrefab;
    //fired after a star rating has been recorded
    public event Action OnCreditUpdate;
    //fired on close of dialog
    public event Action OnClose;

    /// <summary>
    /// Both flags start false in Start; only TryFire sets IsOpen and only Close clears it.
    /// </summary>
    public bool ShouldFireOnLobbyLoad;
    public bool IsOpen;

    private RateAppDialog rateAppDialogInstance;

    private void Start() {
        ShouldFireOnLobbyLoad = false;
        IsOpen = false;
    }

    private void RateAppRequest_OnOKButton() {
        UserManager.Instance.User.SetDate("LastRatingDate", DateTime.UtcNow);
        StatsManager.Instance.LogEvent("reviewRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());

        RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();
        if (config != null) {
            Application.OpenURL(config.Url);
        }
        Close();
    }

    private void RateAppFeedback_OnOKButton() {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
        UserManager.Instance.InvokeSupportEmail("RateApp", null);
        Close();
    }

    private void RateAppDialog_OnStar(int rating) {
        var stats = StatsManager.Instance.BuildPlayerStateStats();
        stats["starRating"] = rating.ToString();
        StatsManager.Instance.LogEvent("rateDialogStarClicked", stats);

        if (rating == 5) {
            StatsManager.Instance.LogEvent("reviewRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());
            var uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
            RateAppRequest request = uiLogic.DialogManager.CreateDialog<RateAppRequest>("RateAppRequest");
            // Closing the request ends the flow through Close, so OnClose reaches this class's
            // subscribers.
            request.OnClose += Close;
            request.OnOKButton += RateAppRequest_OnOKButton;
            uiLogic.DialogManager.Queue(request, false);
        } else {
            StatsManager.Instance.LogEvent("emailFeedbackRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());
            var uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
            RateAppFeedback feedback = uiLogic.DialogManager.CreateDialog<RateAppFeedback>("RateAppFeedback");
            feedback.OnClose += Close;
            feedback.OnOKButton += RateAppFeedback_OnOKButton;
            uiLogic.DialogManager.Queue(feedback, false);
        }

        UserManager.Instance.Save(true);
        if (OnCreditUpdate != null) {
            OnCreditUpdate();
        }
    }

    private void Close() {
        IsOpen = false;
        if (OnClose != null) {
            OnClose();
        }
    }

    public bool TryFire(double winMultiplier) {
        if (winMultiplier >= 10d) {
            var lastRatingDate = UserManager.Instance.User.GetDate("LastRatingDate");
            // Needs a win of at least 10 times, plus either no stored rating date or more than 11
            // days since it; exactly 11 days is not enough.
            if (!lastRatingDate.HasValue || (DateTime.UtcNow - lastRatingDate.Value).TotalDays > 11d) {
                if (UserManager.Instance.User.GetResource("RatingSessionDays").Count >= 3d) {
                    IsOpen = true;
                    // The session count resets as soon as the dialog is queued, so a declined
                    // dialog needs 3 more session days before it can fire again.
                    UserManager.Instance.User.GetResource("RatingSessionDays").Count = 0d;

                    var uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
                    rateAppDialogInstance = uiLogic.DialogManager.CreateDialog<RateAppDialog>("RateAppDialog");
                    rateAppDialogInstance.OnClose += Close;
                    rateAppDialogInstance.OnStar += RateAppDialog_OnStar;
                    uiLogic.DialogManager.Queue(rateAppDialogInstance, false);

                    StatsManager.Instance.LogEvent("rateDialogView", StatsManager.Instance.BuildPlayerStateStats());
                    return true;
                }
            }
        }

        // When the conditions fail but the earlier dialog is still active, this still returns
        // true, so callers see a rating dialog in progress.
        if (rateAppDialogInstance != null && rateAppDialogInstance.gameObject.activeInHierarchy) {
            return true;
        }
        return false;
    }
}
