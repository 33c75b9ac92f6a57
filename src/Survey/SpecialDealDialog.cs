/*
 * Builds and queues a special offer dialog that may carry a downloaded image and a countdown.
 * LoadSpecialDealDialog is a coroutine. When the offer has an image URL, it waits for the download
 * and creates the dialog only if the download succeeded; otherwise it creates the dialog with no
 * image. Initialize shows and sets the timer from the user's SpecialDealEnd date when countdown is
 * requested, and hides it otherwise. Update ticks the timer only while it is visible.
 */
using System;
using System.Collections;
using Assets.SlotMachineLogic;
using UnityEngine;

public class SpecialDealDialog : SpecialOfferDialog
{
    public CountdownTimer Timer;
    public static IEnumerator LoadSpecialDealDialog(SpecialOffer offer, Action onPurchaseComplete, bool CountdownTimer)
	{
        UILogic UI = UnityEngine.Object.FindObjectOfType<UILogic>();

		SpecialDealDialog specialDealInstance = null;

		if (!String.IsNullOrEmpty (offer.ImageURL)) {
			WWW www = new WWW (offer.ImageURL);
			yield return www;
			
			// On a download error or a missing texture, no dialog is created and nothing is
			// queued.
			if (String.IsNullOrEmpty (www.error) && www.texture != null) {
				specialDealInstance = UI.DialogManager.CreateDialog<SpecialDealDialog> (offer.PrefabName);
				specialDealInstance.Initialize (offer, onPurchaseComplete, www.texture, CountdownTimer);
			}
		} else {
			specialDealInstance = UI.DialogManager.CreateDialog<SpecialDealDialog> (offer.PrefabName);
			specialDealInstance.Initialize (offer, onPurchaseComplete, null, CountdownTimer);
		}
		
		if (specialDealInstance != null)
			UI.DialogManager.Queue (specialDealInstance, false);
	}

	public void Initialize(SpecialOffer offer, System.Action onPurchaseComplete = null, UnityEngine.Texture2D offerImageOverride = null, bool SpecialDealCountdown = false)
	{
		base.Initialize(offer, onPurchaseComplete, offerImageOverride);
		// The timer is turned on only when the countdown flag is set and the timer exists;
		// otherwise the second branch hides any timer that is present.
		if (Timer != null && Timer.gameObject != null && SpecialDealCountdown)
		{
			Timer.gameObject.SetActive(true);
			Timer.SetEnd(UserManager.Instance.User.GetDate("SpecialDealEnd").Value);
		}
		else if (Timer != null && Timer.gameObject != null)
		{
			Timer.gameObject.SetActive(false);
		}
	}

    void Update()
    {
        // Only a visible timer is ticked, so a hidden timer costs nothing per frame.
        if(Timer != null && Timer.gameObject != null && Timer.gameObject.activeSelf)
        {
            Timer.UpdateTimer();
        }
    }
}
