/*
 * Adds a cross-promotion to the out-of-credits dialog. Init picks a promotion and logs a view
 * event, then loads the promotion's image asynchronously and shows the sprite once it arrives.
 * Clicking the promotion triggers it for the same out-of-credits placement and closes the dialog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Payments;

public class OutOfCreditsDialogXPromo : OutOfCreditsDialogV2
{
    /// <summary>
    /// Set in Init and used by CrossPromoClick, so Init must run before a click.
    /// </summary>
    protected CrossPromotion m_crossPromotion;

    public tk2dSprite CrossPromoSprite;

    public override void Init(Action onPurchaseComplete)
    {
        base.Init(onPurchaseComplete);

        m_crossPromotion = CrossPromotionManager.GetCrossPromotion();

        StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object>
        {
            { "promoID", m_crossPromotion.Id },
            { "source", CrossPromotion.Placement.Ooc.ToString() },
            { "version", "2" },
        });

        CrossPromotionManager.GetCrossPromoImage(m_crossPromotion, CrossPromotion.Placement.Ooc, delegate(tk2dSpriteCollectionData promoSpriteData)
        {
            // The image may arrive after the dialog is destroyed. Unity makes a destroyed object
            // compare equal to null, so this check skips the update.
            if (this.gameObject == null)
            {
                return;
            }

            // Picks the sprite named "Image" from the loaded collection.
            CrossPromoSprite.GetComponent<tk2dSprite>().SetSprite(promoSpriteData, "Image");
            CrossPromoSprite.gameObject.SetActive(true);
        });
    }

    public void CrossPromoClick()
    {
        CrossPromotionManager.TriggerCrossPromo(m_crossPromotion, CrossPromotion.Placement.Ooc);
        CloseDialog();
    }
}
