/*
 * Sets a gift cell's reward text to "+" followed by the formatted BasicGift count from the user's
 * last bundle config.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

public class RocketGiftCell : FBGiftCell
{
    public override void Populate(FBRequest request, FBUser friend)
    {
        if (Reward != null)
        {
            Reward.text = "+" + Util.CreditFormat(UserManager.Instance.User.LastBundleConfig.GetGift("BasicGift").Count, false, false, Util.DecimalFormat.NoDecimals);
        }
    }
}
