/*
 * Dialog that asks the player for email feedback. Start wires both buttons and commits the text.
 * OK raises OnOKButton. Close logs a cancel stat, then raises OnClose. Either path then calls
 * Close.
 */
using System;
using UnityEngine;

public class RateAppFeedback : DialogView {
    public tk2dUIItem CloseButton;
    public tk2dUIItem OKButton;
    public tk2dTextMesh TextContent;

    public event Action OnClose;
    public event Action OnOKButton;

    private void Start() {
        CloseButton.OnClick += CloseButton_OnClick;
        OKButton.OnClick += OKButton_OnClick;

        TextContent.text = GameStrings.RateAppFeedbackText;
        TextContent.Commit();
    }

    private void OKButton_OnClick() {
        if (OnOKButton != null) {
            OnOKButton();
        }
        Close();
    }

    private void CloseButton_OnClick() {
        // The cancel stat is logged before the OnClose listeners run.
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogCancel", StatsManager.Instance.BuildPlayerStateStats());

        if (OnClose != null) {
            OnClose();
        }
        Close();
    }
}
