/*
 * Fills one row of a VIP purchase list from a PurchasePackage: the credit amount, the price split
 * into dollars and cents, VIP points, an optional rocket-card reward, a sale strike-through price
 * and an estimated value. Start hooks up the buy button and calls SafeStart, which Populate also
 * calls, so the starting text positions are captured once whichever runs first. When credits
 * exceed base credits, HOTween animates the public Credits property, and its setter rewrites
 * CreditText on each update. A click hands the package that was last populated to OnBuyClick.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;


public class VIPPackageRow : MonoBehaviour
{
    protected const float TransitionTimeSec = 0.6f;
    public tk2dTextMesh CreditText;
    public tk2dTextMesh VIPPointText;

    public tk2dTextMesh ButtonDollarText;
    public tk2dTextMesh ButtonCentsText;

    public tk2dUIItem BuyButton;

    /// <summary>
    /// Invoked by BuyButton_OnClick only after Populate has set a package.
    /// </summary>
    public System.Action<PurchasePackage> OnBuyClick { get; set; }

    /**ABtesting**/
    public Transform NoBonusCreditPosition;
    public Transform NoBonusVIPPointPosition;
    public tk2dTextMesh CrossedOffText;
    public GameObject SaleSprite;
    public tk2dSprite IconSprite;
    public tk2dSprite Badge;
    public tk2dSprite Coins;

    public bool ShowVIPText = true;

    public GameObject ExtraInfoRoot;
    public tk2dTextMesh SaveText;
    public tk2dTextMesh ValueText;
    /**ABtesting**/

    /**RocketCards**/
    public tk2dUIItem RocketCardTextContainer;
    public tk2dTextMesh RocketCardVIPText;
    public tk2dTextMesh RocketCardRewardText;
    /**RocketCards**/

    private Tweener CreditTween;

    /// <summary>
    /// Stays null until Populate runs, so clicks before then are ignored.
    /// </summary>
    protected PurchasePackage Package { get; set; }
    protected Vector3 StartingCreditPosition { get; set; }
    protected Vector3 StartingVIPPointPosition { get; set; }

    protected bool Started { get; set; }


    void Start()
    {
        if (BuyButton != null)
        {
            BuyButton.OnClick += BuyButton_OnClick;
        }

        SafeStart();
    }

    protected void SafeStart()
    {
        // The Started flag makes the position capture happen once, even though both Start and
        // Populate call this method.
        if (Started)
        {
            return;
        }
        Started = true;

        if (CreditText != null)
        {
            StartingCreditPosition = CreditText.transform.localPosition;
        }

        // With rocket cards enabled and both rocket fields set, Populate shows RocketCardVIPText
        // instead of VIPPointText, so that text's position is the one recorded.
        if (RocketCardManager.Instance.IsFeatureEnabled() && RocketCardTextContainer != null && RocketCardVIPText != null)
        {
            StartingVIPPointPosition = RocketCardVIPText.transform.localPosition;
        }
        else if (VIPPointText != null)
        {
            StartingVIPPointPosition = VIPPointText.transform.localPosition;
        }
    }

    private void BuyButton_OnClick()
    {
        if (Package == null)
        {
            return;
        }

        if (OnBuyClick != null)
        {
            OnBuyClick(Package);
        }
    }

    public void Populate(PurchasePackage package, VIPConfig config, float smallestCreditsPerDollar, bool saleActive)
    {
        SafeStart();

        Package = package;

        double credits = package.GetGrantValue("Credits");
        float baseCredits = (float)package.GetGrantValue("Base_Credits");

        if (CreditText != null)
        {
            // Base credits are shown first, and the branches below replace them with the full
            // amount either at once or through the tween.
            CreditText.text = String.Format("{0:n0}", baseCredits);
            if (saleActive)
            {
                if (UserManager.Instance.GetExperiment("AddsToVIP") > 0)
                {
                    // Sets the backing field directly so the tween starts at the base amount.
                    // HOTween then drives the property named "Credits" by reflection for 2 seconds
                    // after a 0.9 second delay, so that string must match the property name.
                    this.credits = baseCredits;
                    HOTween.To(this, 2,
                                    new TweenParms()
                                    .Prop("Credits", new PlugDouble(credits))
                                    .Delay(0.9f));
                }
                else
                {
                    CreditText.text = String.Format("{0:n0}", credits);
                }
            }
            else if (credits > baseCredits)
            {
                this.credits = baseCredits;
                HOTween.To(this, 2,
                                new TweenParms()
                                .Prop("Credits", new PlugDouble(credits))
                                .Delay(0.9f));
            }
        }

        if (BuyButton != null)
        {
            // Price is in cents: 1999 becomes 19.99, giving "$19" and ".99".
            decimal dollarPrice = ((decimal)package.Price) / new decimal(100);
            ButtonDollarText.text = "$" + (decimal.Truncate(dollarPrice));
            ButtonCentsText.text = "." + (decimal.Truncate((dollarPrice - decimal.Truncate(dollarPrice)) * new decimal(100)));
        }

        /********RocketCards****************/
        if (RocketCardTextContainer != null)
        {
            if (RocketCardManager.Instance.IsFeatureEnabled())
            {
                RocketCardTextContainer.gameObject.SetActive(true);
                // A null reward string hides the whole container, which makes the check below fall
                // back to VIPPointText.
                string bonusText = RocketCardManager.Instance.GetRewardStringForPackage(package, RocketCardVIPText == null);

                if (bonusText != null)
                {
                    RocketCardRewardText.gameObject.SetActive(true);
                    RocketCardRewardText.text = bonusText;
                }
                else
                {
                    RocketCardTextContainer.gameObject.SetActive(false);
                }
            }
            else
            {
                RocketCardTextContainer.gameObject.SetActive(false);
            }
        }


        // Depends on the active state set just above, so the rocket-card block must run first.
        if (RocketCardTextContainer != null && RocketCardVIPText != null && RocketCardTextContainer.gameObject.activeSelf)
        {
            VIPPointText.gameObject.SetActive(false);
            RocketCardVIPText.text = String.Format("+{0:n0}", package.GetGrantValue("VIPPoints"));
            if (ShowVIPText)
            {
                RocketCardVIPText.text += " VIP";
            }
        }
        else if (VIPPointText != null)
        {
            VIPPointText.gameObject.SetActive(true);
            VIPPointText.text = String.Format("+{0:n0}", package.GetGrantValue("VIPPoints"));
            if (ShowVIPText)
            {
                VIPPointText.text += " VIP";
            }
        }

        /**********ABTESTING****************/
        if (SaleSprite != null && CrossedOffText != null)
        {
            // The original price is struck through only when it differs from the current price and
            // a sale is active.
            if (package.OriginalPrice != package.Price && saleActive)
            {
                CrossedOffText.text = PurchaseUtils.SimplePriceFormat(package.OriginalPrice, true);
                SaleSprite.gameObject.SetActive(true);
            }
            else
            {
                SaleSprite.gameObject.SetActive(false);
            }
        }

        // For example, 5000 base credits at 999 cents gives about 500.5 credits per dollar.
        float creditsPerDollar = baseCredits / (package.Price / 100f);

        // Shown only for packages whose rate differs from the smallest rate, and only while no
        // sale is running.
        if (ExtraInfoRoot != null && smallestCreditsPerDollar > 0 && creditsPerDollar != smallestCreditsPerDollar && SaleManager.Instance.ActiveSale == null)
        {
            // This is the price the credits would cost at the smallest rate. For example, 20000
            // credits at 1000 per dollar gives 20, which stays 20, and a price of 9.99 gives a
            // saving of 10 and a save of 50 percent.
            float value = Estimate(baseCredits / smallestCreditsPerDollar);  //to create the save percentage
            float saveAmount = Estimate(value - (package.Price / 100f)); // to get the store selling price
            float save = Mathf.Round((saveAmount / value) * 100); // save percentage rounded to nearest percent
            if (save > 0 && saveAmount>0)
            {
                ExtraInfoRoot.SetActive(true);
            }

            // The value text is shown whether or not the saving is positive, but ExtraInfoRoot is
            // only switched on when it is.
            ValueText.transform.parent.gameObject.SetActive(true);
            ValueText.text = string.Format("${0:n0}", value);
            ValueText.Commit();
        }
        /**********ABTESTING****************/
    }

    /// <summary>
    /// Values above 20 are floored to a multiple of 5, so 37.8 becomes 35. Values of 20 or less are
    /// rounded to a whole number, so 12.4 becomes 12.
    /// </summary>
    protected float Estimate(float val)
    {
        if (val > 20)
        {
            return Mathf.Floor(val / 5) * 5;
        }
        else
        {
            return Mathf.Round(val);
        }
    }

    /// <summary>
    /// This is the tween target, and each write refreshes CreditText, which must not be null while
    /// a tween runs.
    /// </summary>
    public double Credits
    {
        get { return credits; }
        set
        {
            credits = value;
            CreditText.text = String.Format("{0:n0}", credits);
        }
    }

    protected double credits = 0;
}
