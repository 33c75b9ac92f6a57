/*
 * Shows a text dialog with an optional header, an optional action button, a close button and an
 * optional X button. Start wires the button clicks, and Init sets the text and visibility and adds
 * the callbacks for that use. Every click goes through Trigger, which closes the dialog, runs the
 * callback for that use, then runs the public OnClose or OnAction.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Attached to: Dialogs/GenericTextDialogTemplate
/// </summary>
public class GenericTextDialog : DialogView
{
    public GameObject HeaderImage;
    public tk2dTextMesh BodyText;
    public tk2dUIItem CloseButton;
    public tk2dUIItem ActionButton;
    public tk2dUIItem XButton;
    public AudioSource AchievementSound;

    /// <summary>
    /// Callbacks for one use, added by Init; Trigger sets both to null after any click.
    /// </summary>
    private Action ClickClose;
    private Action ClickAction;
    public Action OnClose;
    public Action OnAction;

    private void Start()
    {
        if (XButton != null)
        {
            XButton.OnClick += XButton_Click;
        }

        CloseButton.OnClick += CloseButton_Click;
        ActionButton.OnClick += ActionButton_Click;
    }

    public void Init(string text, Action onAction, Action onClose = null, bool showHeader = true, bool playSound = true, bool showXButton = false)
    {
        if (HeaderImage != null)
        {
            HeaderImage.SetActive(showHeader);
        }

        if (XButton != null)
        {
            XButton.gameObject.SetActive(showXButton);
        }

        if (!playSound && AchievementSound != null)
        {
            AchievementSound.Stop();
        }
        
        BodyText.text = text;

        // A null onAction hides the action button and moves the close button from x -87 to the
        // centre at x 0.
        var showAction = onAction != null;
        ActionButton.gameObject.SetActive(showAction);

        var closeButtonPosition = CloseButton.transform.localPosition;

        if (showAction)
        {
            // Added with +=, so two Init calls before a click run both callbacks.
            ClickAction += onAction;
            closeButtonPosition.x = -87f;
        }
        else
        {
            closeButtonPosition.x = 0f;
        }

        if (onClose != null)
        {
            ClickClose += onClose;
        }

        CloseButton.transform.localPosition = closeButtonPosition;
        
        BodyText.Commit();
    }

    private void XButton_Click()
    {
        // Passes no callback, so ClickClose is skipped, but the public OnClose still runs.
        Trigger(null, false);
    }

    private void CloseButton_Click()
    {
        Trigger(ClickClose, false);
    }

    private void ActionButton_Click()
    {
        Trigger(ClickAction, true);
    }

    private void Trigger(Action action, bool actionClick)
    {
        // The dialog is closed before any callback runs.
        base.Close();

        if (action != null)
        {
            action();
        }

        if (!actionClick)
        {
            if (OnClose != null)
            {
                OnClose();
            }
        }
        else
        {
            if (OnAction != null)
            {
                OnAction();
            }
        }

        OnClose = null;
        ClickAction = null;
        ClickClose = null;
    }
}
