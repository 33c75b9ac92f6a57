/*
 * Offers two credit packages when the player runs out of credits, plus a link to the full store.
 * Init fetches two packages for "OutOfCreditsPage", puts the one granting more credits in slot 1,
 * binds each slot button to buy its package and fills in prices, sale markers and credit amounts.
 * Buying goes through a queued PurchaseExecutor dialog. The X button closes and may queue a
 * cross-promotion and a piggy bank dialog, while See More closes and opens the main store page.
 */
using System;
using System.Collections.Generic;
using Assets.Payments;
using UnityEngine;
using Engine;

public class OutOfCreditsDialogV2 : DialogView
{
    //Text
    public tk2dTextMesh Title;
    public tk2dTextMesh Description;
    public tk2dTextMesh Slot1Text;
    public tk2dTextMesh Slot2Text;
    public tk2dTextMesh CrossedOffText1;
    public GameObject SaleSprite1;
    public tk2dTextMesh CrossedOffText2;
    public GameObject SaleSprite2;
    public GameObject Starburst1;
    public tk2dTextMesh WasTest1;
    public GameObject Starburst2;
    public tk2dTextMesh WasTest2;

    //Sprites
    public tk2dSprite Badge1;
    public tk2dSprite Badge2;
    public tk2dSprite Coins1;
    public tk2dSprite Coins2;
    
    //Buttons
    public tk2dUIItem Slot1Button;
    public tk2dUIItem Slot2Button;
    public tk2dUIItem SeeMoreButton;
    public tk2dUIItem XButton;

    /// <summary>
    /// A plain public field assigned by the caller; CloseDialog and ExitDialog both invoke it after
    /// Close.
    /// </summary>
    public Action OnClose;
    /// <summary>
    /// Set by Init; run when a purchase succeeds, and handed on to the store opened by See More.
    /// </summary>
    private Action OnPurchaseComplete;
    
    void Start()
    {
        if (this.XButton != null)
        {
            XButton.OnClick += XButton_Click;
        }

        SeeMoreButton.OnClick += SeeMoreButton_Click;
    }

    public virtual void Init(Action onPurchaseComplete)
    {
        StatsManager.Instance.QuickEvent("oocDialogView");

        OnPurchaseComplete = onPurchaseComplete;

        // Expects at least two packages back; only the first two are used.
        var purchasePackages = PlatformConstants.PurchaseManager.GetPackagesForPage("OutOfCreditsPage", 2);

        PurchasePackage package1 = purchasePackages[0];
        double package1CreditURAmount = package1.GetGrantValue("Credits");
        
        PurchasePackage package2 = purchasePackages[1];
        double package2CreditURAmount = package2.GetGrantValue("Credits");

        // Ensures slot 1 holds the larger credit grant: grants of 5000 and 12000 are swapped so
        // slot 1 offers 12000.
        if (package2CreditURAmount > package1CreditURAmount)
        {
            //Flip
            var temp = package1;
            package1 = package2;
            package2 = temp;

            package1CreditURAmount = package1.GetGrantValue("Credits");
            package2CreditURAmount = package2.GetGrantValue("Credits");
        }

        // The lambdas capture the package variables after the swap, so each button buys the
        // package shown in its slot.
        Slot1Button.OnClick += () =>
        {
            this.SlotButtonClicked(package1);
        };

        Slot2Button.OnClick += () =>
        {
            this.SlotButtonClicked(package2);
        };

        var costText1 = Slot1Button.GetComponentInChildren<tk2dTextMesh>();

        // Prices are divided by 100 for display. An original price of 999 against a price of 499
        // shows a crossed-off "$9.99", the sale sprite, and "$4.99" on the button.
        if (package1.OriginalPrice != package1.Price)
        {
            this.CrossedOffText1.text = "$" + string.Format("{0:0.00}", (package1.OriginalPrice / 100.0f) );
            this.SaleSprite1.gameObject.SetActive(true);
        }
        else
        {
            this.SaleSprite1.gameObject.SetActive(false);
        }

        costText1.text = "$" + string.Format("{0:0.00}", (package1.Price / 100.0f) );

        // N0 formats the grant with group separators and no decimals, so 12000 reads as "12,000"
        // in an English culture.
        Slot1Text.text = string.Format("{0:N0}",package1CreditURAmount);
        Slot1Text.Commit();

        var costText2 = Slot2Button.GetComponentInChildren<tk2dTextMesh>();

        if (package2.OriginalPrice != package2.Price)
        {
            this.CrossedOffText2.text = "$" + string.Format("{0:0.00}", (package2.OriginalPrice / 100.0f));
            this.SaleSprite2.gameObject.SetActive(true);
        }
        else
        {
            this.SaleSprite2.gameObject.SetActive(false);
        }

        costText2.text = "$" + string.Format("{0:0.00}", (package2.Price / 100.0f) );

        Slot2Text.text = string.Format("{0:N0}",package2CreditURAmount);
        Slot2Text.Commit();
    }

    private void XButton_Click()
    {
        this.ExitDialog();
    }
    
    private void SlotButtonClicked(PurchasePackage package)
    {
        // Without a UILogic in the scene the tap does nothing.
        UILogic uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));

        if (uiLogic != null)
        {
            GameObject capturedGO = this.gameObject;

            var dialog = uiLogic.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");

            dialog.OnSuccess += () =>
            {
                // Hides this dialog at once; Unity's null check skips the step if the object was
                // already destroyed.
                if (capturedGO != null)
                {
                    capturedGO.SetActive(false);
                }

                if (OnPurchaseComplete != null)
                {
                     //Will cause this.gameObject to be destroyed
                    OnPurchaseComplete.Invoke();
                }
            };

            // Closing the purchase dialog closes this one too and raises OnClose.
            dialog.OnClose += this.CloseDialog;

            dialog.Init(package, "ooCreditsDialogV2");
            
            // Queued to jump ahead of other waiting dialogs.
            uiLogic.DialogManager.Queue(dialog, true);
        }
    }

    private void SeeMoreButton_Click()
    {
        // Closes first, raising OnClose, then opens the store with the same purchase callback.
        this.CloseDialog();

        UILogic uiLogic = (UILogic) FindObjectOfType(typeof(UILogic));
        UILogic logic = uiLogic;
        Action onPurchaseComplete = OnPurchaseComplete;
        // This shows a new OOC - we specify MainPage because the package doesn't specify a name. 
        logic.ShowPurchaseDialog("ooCreditsDialogV2", string.Empty, onPurchaseComplete, "MainPage");
    }

    protected void CloseDialog()
    {
        this.Close();

        if (OnClose != null)
        {
            OnClose();
        }
    }

    protected void ExitDialog()
    {
        this.Close();

        UILogic uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));

        // Cross Promotions
        if (UserManager.Instance.GetExperiment("XPromoOOCDialog") != 0)
        {
            // A cross-promo dialog joins the back of the queue only when the promotion has an
            // out-of-credits placement. The piggy bank dialog below follows it when that
            // experiment is 1 and a piggy bank exists.
            CrossPromotion promo = CrossPromotionManager.GetCrossPromotion();
            if (promo != null && promo.Placements.ContainsKey(CrossPromotion.Placement.OocDialog))
            {
                var xPromoDialog = uiLogic.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog");
                xPromoDialog.Init(CrossPromotion.Placement.OocDialog);
                uiLogic.DialogManager.Queue(xPromoDialog, jumpQueue: false);
            }
        }

        if (UserManager.Instance.GetExperiment("PiggyBank") == 1 && PiggyBankManager.Instance.GetCurrentPiggyBank() != null)
        {
            var piggyBankDialog = uiLogic.DialogManager.CreateAndQueueDialog<PiggyBankCollectDialog>("PiggyBankCollectDialog", jumpQueue: false);
            piggyBankDialog.Init();
        }

        // OnClose runs only after the follow-up dialogs are queued.
        if (OnClose != null)
        {
            OnClose();
        }
    }
}
