/*
 * Pop-up for a timed game event that shows the event image, the remaining time and coming-soon
 * text in the event's font color, and one action button. Start wires both buttons and scales the
 * dialog up from zero over half a second. Init supplies the event and image and logs a view. Open
 * starts a countdown that refreshes once per second, which Close stops before unhooking the
 * buttons and logging a cancel. Close uses both the coroutine from Open and the event from Init,
 * so both calls must come before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Attached to: GameEventDialogPanel
/// </summary>
public class GameEventDialog : DialogView
{
    public tk2dUIItem ActionButton;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh TimeRemaining;
    public tk2dTextMesh ComingSoon;
    public tk2dSprite EventImage;
    /// <summary>
    /// Handle from Open, kept so that Close can stop the countdown.
    /// </summary>
    private Coroutine timeUpdate;
    private GameEvent activeEvent;

    private void Start()
    {
        if (ActionButton != null)
        {
            ActionButton.OnClick += ActionButton_OnClick;
        }

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        // The scale set in the scene is saved as the tween target before the dialog shrinks to
        // zero.
        var oldScale = transform.localScale;
        transform.localScale = Vector3.zero;
        // Enlarge dialog scale
        HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", oldScale));
    }

    /// <summary>
    /// Wraps the texture in a one-sprite collection named "Image" that covers the whole texture and
    /// is anchored at its center. For example, a 400x200 texture gets its anchor at (200, 100).
    /// </summary>
    public void Init(GameEvent activeEvent, Texture2D eventImage)
    {
        this.activeEvent = activeEvent;

        tk2dSpriteCollectionData spriteCollection = tk2dSpriteCollectionData.CreateFromTexture(eventImage, tk2dSpriteCollectionSize.PixelsPerMeter(2.0f), new[] { "Image" },
            new[] { new Rect(0, 0, eventImage.width, eventImage.height) }, new[] { new Vector2(eventImage.width/2.0f, eventImage.height/2.0f) });

        EventImage.SetSprite(spriteCollection, "Image");
        EventImage.SortingOrder = 2;
        EventImage.gameObject.SetActive(true);

        TimeRemaining.text = GameEventManager.Instance.FormatRemainingTime(activeEvent);
        TimeRemaining.color = activeEvent.FontColor;
        ComingSoon.text = activeEvent.ComingSoon;
        ComingSoon.color = activeEvent.FontColor;

		StatsManager.Instance.LogEvent("gameEventDialogView",
            new Dictionary<string, object>
            { 
                { "event", activeEvent.Key }
            });
    }

    /// <summary>
    /// Runs until it is stopped. The wait comes first, so the first refresh happens one second
    /// after Open; Init has already set the initial text.
    /// </summary>
    private IEnumerator UpdateTimeRemaining()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);

            if (activeEvent != null)
            {
                TimeRemaining.text = GameEventManager.Instance.FormatRemainingTime(activeEvent);
            }
        }
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    /// <summary>
    /// Opens the purchase dialog only when an active PurchaseDialogModifier has the action "Open"
    /// and a UILogic is found. The dialog closes in every case.
    /// </summary>
    private void ActionButton_OnClick()
    {
        var purchaseDialogModifier = Modifier.GetActive<PurchaseDialogModifier>();

        if (purchaseDialogModifier != null)
        {
            if (purchaseDialogModifier.Action == "Open")
            {
                var uiLogic = (UILogic) FindObjectOfType(typeof (UILogic));
                if (uiLogic != null)
                {
                    uiLogic.ShowPurchaseDialog("game_event_dialog", string.Empty, null, "MainPage");
                }
            }
        }

        Close();
    }

    public override void Open()
    {
        base.Open();
        timeUpdate = StartCoroutine(UpdateTimeRemaining());
    }

    public override void Close()
    {
        StopCoroutine(timeUpdate);

        ActionButton.OnClick -= ActionButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;

        base.Close();

		StatsManager.Instance.LogEvent("gameEventDialogCancel",
            new Dictionary<string, object>
            { 
                { "event", activeEvent.Key }
            });
    }
}
