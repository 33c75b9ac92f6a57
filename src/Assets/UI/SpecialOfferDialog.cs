/*
 * Shows a timed purchase offer for one store package, with the discount, credit amount, old and
 * new prices and an optional downloaded image. The static coroutine builds and queues the dialog,
 * and `Initialize` must run before any button is pressed, since it resolves the package and wires
 * both buttons. Buying opens a separate purchase executor dialog whose success and close events
 * feed back into this dialog. Every close stamps the offer's last-viewed time and raises
 * `OnClosed`, and view, click and cancel events go to analytics.
 */
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class SpecialOfferDialog : DialogView
{
	public Transform scaleRoot;
	public tk2dTextMesh PercentageDiscount;
	public tk2dTextMesh PercentageDiscountShadow;
	public tk2dUIItem CloseButton;
	public tk2dUIItem PurchaseButton;
	public tk2dTextMesh CreditAmount;
	public tk2dTextMesh WasDollarCost;
	public tk2dTextMesh WasCentCost;
	public tk2dTextMesh NowDollarCost;
	public tk2dTextMesh NowDollarCostShadow;
	public tk2dTextMesh NowCentCost;
	public tk2dTextMesh NowCentCostShadow;
	public tk2dSprite OfferImage;

	/// <summary>
	/// Set by Initialize. Close and both analytics calls read its Key, so they need Initialize to
	/// have run first.
	/// </summary>
	private SpecialOffer CurrentOffer;
	/// <summary>
	/// Called after a successful purchase. The coroutine passes null, so queued offers have no
	/// callback.
	/// </summary>
	private Action ExternalOnPurchaseComplete;

	public event Action OnClosed;

    private PurchasePackage Package = null;

	/// <summary>
	/// Coroutine that builds and queues the dialog. When an image URL is given, the dialog is
	/// created only after the download succeeds; on a download error or null texture nothing is
	/// created or queued.
	/// </summary>
	public static IEnumerator LoadSpecialOfferDialog(SpecialOffer offer)
	{
        var UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
		SpecialOfferDialog specialOfferInstance = null;
		if(!string.IsNullOrEmpty(offer.ImageURL))
		{
			WWW www = new WWW(offer.ImageURL);
			yield return www;
			if(string.IsNullOrEmpty(www.error) && www.texture != null)
			{
				specialOfferInstance = UI.DialogManager.CreateDialog<SpecialOfferDialog>( offer.PrefabName );
				specialOfferInstance.Initialize(offer, null, www.texture);
			}
		}
		else
		{
			specialOfferInstance = UI.DialogManager.CreateDialog<SpecialOfferDialog>( offer.PrefabName );
			specialOfferInstance.Initialize(offer, null);
		}
		if(specialOfferInstance != null)
		{
			UI.DialogManager.Queue(specialOfferInstance);
		}
		yield break;
	}

    void Start()
    {
    }

	/// <summary>
	/// Fills every optional label that is present. Prices come from the package in cents.
	/// </summary>
	public void Initialize(SpecialOffer offer, Action onPurchaseComplete = null, Texture2D offerImageOverride = null)
	{
		CurrentOffer = offer;
        Package = PlatformConstants.PurchaseManager.GetPackageByName(offer.PackageName);

        // With an unknown package only the close button is wired, so the dialog can still be
        // dismissed; labels stay at prefab defaults and no view event is logged.
        if (Package == null)
        {
            Debug.LogError("Invalid package set in Special Offer: " + offer.PackageName);
            CloseButton.OnClick += new Action(CloseButton_OnClick);
            return;
        }

        if (PercentageDiscount != null && PercentageDiscount.gameObject != null)
        {
            // Fraction to whole percent: 0.5 becomes Floor(50) = "50".
            string percentageString = string.Format("{0:n0}", Mathf.Floor(CurrentOffer.PercentageDiscount * 100f));
            PercentageDiscountShadow.text = percentageString;
            PercentageDiscount.text = percentageString;
        }

        CloseButton.OnClick += new Action(CloseButton_OnClick);
        PurchaseButton.OnClick += new Action(PurchaseButton_OnClick);

        if (CreditAmount != null)
        {
            CreditAmount.text = String.Format("{0:n0}", Package.GetGrantValue("Credits"));
        }

        // With no format string, prices split into dollar and cent labels: OriginalPrice 499 gives
        // "$4" and ".99".
        if (string.IsNullOrEmpty(offer.OldPriceFormat))
        {
            if (WasDollarCost != null)
            {
                WasDollarCost.text = String.Format("${0:n0}", Mathf.Floor(Package.OriginalPrice / 100f));
            }

            if (WasCentCost != null && WasCentCost.gameObject != null)
            {
                WasCentCost.text = String.Format(".{0:00}", Package.OriginalPrice % 100);
            }
        }
        else if (WasDollarCost != null)
        {
            // A custom format gets the price in dollars as a float (499 becomes 4.99), and only
            // the dollar label is written, so the cent label keeps its prefab text.
            WasDollarCost.text = string.Format(offer.OldPriceFormat, Package.OriginalPrice / 100f);
        }
        if (string.IsNullOrEmpty(offer.NewPriceFormat))
        {
            if (NowDollarCost != null)
            {
                NowDollarCost.text = String.Format("${0:n0}", Mathf.Floor(Package.Price / 100f));
                if (NowDollarCostShadow != null)
                {
                    NowDollarCostShadow.text = NowDollarCost.text;
                }
            }

            if (NowCentCost != null && NowCentCost.gameObject != null)
            {
                NowCentCost.text = String.Format(".{0:00}", Package.Price % 100);
                if (NowCentCostShadow != null)
                {
                    NowCentCostShadow.text = NowCentCost.text;
                }
            }
        }
        else if (NowDollarCost != null)
        {
            NowDollarCost.text = string.Format(offer.NewPriceFormat, Package.Price / 100f);
        }

        Vector3 targetScale;
        // animateIn is false here, so the dialog pops in by scaling scaleRoot from zero to its
        // prefab scale over half a second.
        if (!animateIn)
        {
            targetScale = scaleRoot.localScale;
            scaleRoot.localScale = Vector3.zero;
            HOTween.To(scaleRoot, .5f, new TweenParms().Prop("localScale", targetScale));
        }

        ExternalOnPurchaseComplete = onPurchaseComplete;

        if (offerImageOverride != null)
        {
            // Wraps the downloaded texture as a one-sprite collection named "Image", covering the
            // whole texture with its anchor at the centre, at 33 pixels per meter.
            tk2dSpriteCollectionData images = tk2dSpriteCollectionData.CreateFromTexture(offerImageOverride, tk2dSpriteCollectionSize.PixelsPerMeter(33f), new string[] { "Image" }, new Rect[] { new Rect(0, 0, offerImageOverride.width, offerImageOverride.height) }, new Vector2[] { new Vector2(offerImageOverride.width / 2f, offerImageOverride.height / 2f) });
            OfferImage.SetSprite(images, "Image");
            OfferImage.SortingOrder = 3;
            OfferImage.gameObject.SetActive(true);
        }

        StatsManager.Instance.LogEvent(
            "offerDialogView",
            new Dictionary<string, object>() {
                    { "offerName", CurrentOffer.Key }
                }
        );
	}

	/// <summary>
	/// Analytics logs the click even when no UILogic is found and no purchase starts.
	/// </summary>
	public void PurchaseButton_OnClick()
	{
		UILogic UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
		if(UI != null)
		{
			var purchaseExecutor = UI.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor");
			// Captured so the success handler can check the GameObject with Unity's null test,
			// which is false once it has been destroyed, before hiding it.
			var capturedGO = this.gameObject;
			purchaseExecutor.OnSuccess += () =>
			{
				if (capturedGO != null)
				{
					capturedGO.SetActive(false);
				}
				if (ExternalOnPurchaseComplete != null)
				{
					ExternalOnPurchaseComplete();
				}
			};
			// Closing the executor also closes this offer, so its cancel event is logged after a
			// purchase as well.
			purchaseExecutor.OnClose += this.Close;
			purchaseExecutor.Init(Package, "SpecialOffer", Package.Name, true);
			UI.DialogManager.Queue(purchaseExecutor, true);
		}

        StatsManager.Instance.LogEvent(
            "offerDialogClick",
            new Dictionary<string, object>() {
                    { "offerName", CurrentOffer.Key },
                }
        );
	}

	public override void Close()
	{
		// Stamped in UTC before listeners run, so OnClosed handlers see the new view time.
		CurrentOffer.LastViewed = DateTime.UtcNow;
		if (OnClosed != null)
		{
			OnClosed();
		}    
		base.Close();

        StatsManager.Instance.LogEvent(
            "offerDialogCancel",
            new Dictionary<string, object>() {
                    { "offerName", CurrentOffer.Key },
                }
        );
	}

	private void CloseButton_OnClick()
	{
		this.Close();
	}
}
