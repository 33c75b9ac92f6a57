/*
 * Shows the active sale with its packages. Start runs Setup, which fills the discount, the package
 * slots (sorted by price), the VIP stacking banner and a pop-in scale tween, then starts a
 * once-a-second timer coroutine. That coroutine closes the dialog when no sale is active. A
 * purchase click opens a PurchaseExecutor dialog; its success hides this dialog and calls the
 * callback set through Initialize, and its close closes this dialog. Close raises OnClosed before
 * the base close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Payments;
using Holoville.HOTween;
using UnityEngine;
using Engine;

    public class SaleDialog : DialogView
    {
        public event Action OnClosed;

        public Transform scaleRoot;
        public tk2dTextMesh PercentageDiscount;
        public tk2dTextMesh BonusDiscountText;
        public tk2dTextMesh EndsInText;
        public tk2dTextMesh SaleTimer;
        public tk2dUIItem CloseButton;
        public tk2dSprite SaleText;

        /// <summary>
        /// This many packages are requested. The slot loop runs over PurchaseButtons.Length, so the
        /// page must return at least that many packages.
        /// </summary>
        public const int NumberOfSlots = 3;
        public tk2dUIItem[] PurchaseButtons;
        public tk2dTextMesh[] CreditAmount;
        public tk2dTextMesh[] WasCost;
        public tk2dTextMesh[] NowCost;
        public tk2dTextMesh[] VIPPointText;
        public GameObject LeftBacking;
        public tk2dSprite LeftCoins;
        public GameObject RightBacking;
        public tk2dSprite RightCoins;
        public GameObject VIPStacking;
        public tk2dSprite VIPStackingIcon;
        public tk2dTextMesh VIPStackingAmount;
               
        void Start()
        {
            Setup();
        }

        private System.Action OnPurchaseComplete;

        private void Setup()
        {
            var activeSale = SaleManager.Instance.ActiveSale;
            // The discount is a fraction scaled by 100, so 0.25 shows as 25%. G7 limits the number
            // to seven significant digits.
            PercentageDiscount.text = string.Format("{0:G7}%", activeSale.PercentageDiscount * 100);
            PercentageDiscount.Commit();
            CloseButton.OnClick += CloseButton_OnClick;

            var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
            if (vipConfig == null)
                throw new System.InvalidOperationException("Unable to show VIP Purchase dialog as no VIPConfig exists in PlatformConstants");

            int userTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User, vipConfig.Tiers);

            var packages = PlatformConstants.PurchaseManager.GetPackagesForPage("SalePage", NumberOfSlots);

            // Packages are sorted by ascending price, so slot 0 holds the cheapest package.
            packages.Sort((p1, p2) => p1.Price.CompareTo(p2.Price));

            for (int i = 0; i < PurchaseButtons.Length; i++)
            {
                // A per-iteration copy is needed because a for loop's variable is shared, and
                // every lambda would otherwise see the final value of i.
                int capturedIndex = i;
                PurchaseButtons[i].OnClick += () => OnPurchaseClick(packages[capturedIndex]);
                var package = packages[i];

                CreditAmount[i].text = String.Format("{0:N0}", package.GetGrantValue("Credits"));
                CreditAmount[i].Commit();

                // Prices are divided by 100 before display, so an OriginalPrice of 1999 shows as
                // WAS $19.99.
                WasCost[i].text = string.Format("WAS ${0:0.00}", package.OriginalPrice/100f);
                WasCost[i].Commit();

                var now = PurchaseButtons[i].gameObject.GetComponent<GenericButton>();
                now.SetText(string.Format("${0:0.00}", package.Price/100f));

                // VIPPointText may be shorter than the button array; slots past its end skip VIP
                // handling.
                if (i < VIPPointText.Length)
                {
                    if (package.GetGrantValue("VIPPoints") > 0)
                    {
                        VIPPointText[i].gameObject.SetActive(true);
                        VIPPointText[i].text = string.Format("+{0:n0} VIP", package.GetGrantValue("VIPPoints"));
                    }
                    else
                    {
                        VIPPointText[i].gameObject.SetActive(false);
                        // With no VIP points, the credit amount moves down one unit and is
                        // stretched 1.5 times vertically to fill the freed space.
                        CreditAmount[i].transform.localPosition = new Vector3(CreditAmount[i].transform.localPosition.x, CreditAmount[i].transform.localPosition.y - 1, CreditAmount[i].transform.localPosition.z);
                        CreditAmount[i].transform.localScale = new Vector3(1f, 1.5f, 1f);
                    }
                }
            }
            StartCoroutine(SaleCheckCoroutine());
            if (SaleText != null)
                SaleText.SetSprite(activeSale.TitleGraphicOverride);

           
            // The banner needs a positive AddsToVIP experiment value and a tier above 0. The tier
            // indexes vipConfig.Tiers directly.
            if (UserManager.Instance.GetExperiment("AddsToVIP") > 0 && userTier > 0)
            {
                if (VIPStacking != null)
                {
                    VIPStacking.SetActive(true);
                    var tier = vipConfig.Tiers[userTier];
                    if (VIPStackingIcon != null)
                        VIPStackingIcon.SetSprite(tier.Name);
                    if (VIPStackingAmount != null)
                        VIPStackingAmount.text = (tier.CreditBonusPercent*100) + "% CREDITS";
                }
            }
            else
            {
                if (VIPStacking != null)
                    VIPStacking.SetActive(false);
            }

            // The authored scale is saved, then the dialog is collapsed to zero and tweened back
            // over 0.5 s.
            var scaleTarget = scaleRoot.localScale;
            scaleRoot.localScale = Vector3.zero;
            HOTween.To(scaleRoot, .5f, new TweenParms().Prop("localScale", scaleTarget));

            StatsManager.Instance.LogEvent("saleDialogView", new Dictionary<string, object> { { "sale", activeSale.Key } });
		}

    /// <summary>
    /// Runs for as long as the coroutine lives, once per second. It refreshes the countdown or
    /// closes the dialog once no sale is active.
    /// </summary>
    private System.Collections.IEnumerator SaleCheckCoroutine()
    {
        while (true)
        {
            if (SaleManager.Instance.ActiveSale != null)
            {
                var timeRemaining = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
                // An empty remaining-time string hides both the timer and the EndsIn label.
                SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));

                if (EndsInText != null)
                    EndsInText.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));

                // The text is committed only when it has changed, so the mesh is not rebuilt every
                // second.
                if (SaleTimer.gameObject.activeSelf && timeRemaining != SaleTimer.text)
                {
                    SaleTimer.text = timeRemaining;
                    SaleTimer.Commit();
                }
            }
            else
            {
                Close();
            }

            yield return new WaitForSeconds(1);
        }
        
    }
    
    public void Initialize(System.Action onPurchaseComplete)
    {
        OnPurchaseComplete = onPurchaseComplete;
    }

    public void OnPurchaseClick(PurchasePackage package)
    {
        // The sale key is passed on to the executor, or an empty string when no sale is active.
        var activeSale = SaleManager.Instance.ActiveSale != null ? SaleManager.Instance.ActiveSale.Key : string.Empty;

        UILogic ui = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
        if (ui != null)
        {
            var executor = ui.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");
            var capturedGO = this.gameObject;
            executor.OnSuccess += () =>
                                    {
                                        // A destroyed GameObject compares equal to null in Unity,
                                        // so the hide is skipped if this dialog is already gone.
                                        if (capturedGO != null) capturedGO.SetActive(false);
                                        if (OnPurchaseComplete != null) OnPurchaseComplete();
                                    };
            // Any close of the executor, after success or not, also closes this dialog.
            executor.OnClose += this.Close;

            executor.Init(package, "saleDialog", activeSale, true);

            ui.DialogManager.Queue(executor, true);
        }
    }

    public override void Close()
        {
            if (OnClosed != null)
                OnClosed();
            base.Close();
            
        }
        
        private void CloseButton_OnClick()
        {
            // Closing comes first, and the sale is looked up afterwards; a missing sale is logged
            // as n/a.
            Close();
            var activeSale = SaleManager.Instance.ActiveSale;

            StatsManager.Instance.LogEvent("saleDialogCancel", new Dictionary<string, object> { { "sale", activeSale != null ? activeSale.Key : "n/a" } });
        }
}
