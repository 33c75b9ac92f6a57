using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class VIPPurchaseDialogWithPages : VIPPurchaseDialog
{
	public tk2dUIItem MainPageButton;
	public tk2dUIItem SecondaryPageButton;
	public GameObject MainPageActiveSprite;
	public GameObject SecondaryPageActiveSprite;

    void Start()
    {
        if(MainPageButton != null) {
            MainPageButton.OnClick += () => {
                Repopulate("MainPage");
                ToggleBorders(true);
            };
        }
        if (SecondaryPageButton != null) {
            var config = PlatformConstants.GetConfig<ResourceConfig>();
            if (config != null) {
                SecondaryPageButton.OnClick += () => {
                    Repopulate(config.PurchasePageName);
                    ToggleBorders(false);
                };
            }
        }
    }

    public override void Initialize(Action onPurchaseComplete, string source, string suffix = "", string page = "MainPage") {
        ToggleBorders(page == "MainPage");
        base.Initialize(onPurchaseComplete, source, suffix, page);
    }

    private void Repopulate(string page) {
        Page = page;
        ToggleBorders(Page == "MainPage");
        StatsManager.Instance.LogEvent("buyPageView", new Dictionary<string, object>()
        {
#if (UNITY_DEBUG || DEVELOPMENT_BUILD)
            { "source", "VIPPurchaseDialogWithPages" },
#else
            { "source", null},
#endif
            { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() },
            { "page", Page },
        });
        var config = PlatformConstants.GetConfig<VIPConfig>();
        var index = VIPUserEx.CalculateVIPTier(UserManager.Instance.User, config.Tiers);
        Populate(index, config);
    }

    private void ToggleBorders(bool isMainPage) {
        if (isMainPage) {
            if (MainPageActiveSprite != null)
            {
                MainPageActiveSprite.SetActive(true);
            }

            if (SecondaryPageActiveSprite != null)
            {
                SecondaryPageActiveSprite.SetActive(false);
            }

            foreach (var packageRow in PackageRows)
            {
                (packageRow as VIPPackageRowWithPages).Border.color = new Color(0x39/(float)0xff, 0xc3/(float)0xff, 0xfc/(float)0xff);
            }
        } else {
            if (MainPageActiveSprite != null)
            {
                MainPageActiveSprite.SetActive(false);
            }

            if (SecondaryPageActiveSprite != null)
            {
                SecondaryPageActiveSprite.SetActive(true);
            }

            foreach (var packageRow in PackageRows)
            {
                (packageRow as VIPPackageRowWithPages).Border.color = new Color(0x97/(float)0xff, 0x3d/(float)0xff, 0xad/(float)0xff); //973dad
            }
        }
    }

    public override void Populate(int tierIndex, VIPConfig config)
    {
        if (config == null || config.Tiers == null)
        {
            return;
        }

        Config = config;

        if (tierIndex < 0)
        {
            tierIndex = 0;
        }
        else if (tierIndex >= config.Tiers.Length)
        {
            tierIndex = config.Tiers.Length - 1;
        }

        var packages = PlatformConstants.PurchaseManager.GetPackagesForPage(Page, 6);
        packages.Sort((p1, p2) => {
            if (p1.Price == p2.Price) {
                // no sorting required if items have identical price
                return 0;
            }

            // we're sorting from most expensive to least expensive.
            return p1.Price > p2.Price ? -1 : 1;
        });

        var tier = config.Tiers[tierIndex];

        var sale = SaleManager.Instance.ActiveSale;
        var saleExists = sale != null && packages.Exists((package) =>
        {
            return package.Modifier == PurchasePackage.PackageModifier.Sale;
        });

        if (SaleContainer != null) {
            SaleContainer.SetActive(saleExists);
        }

        if (PackageRows.Length != packages.Count) {
            throw new InvalidOperationException("VIPConfig tier " + tierIndex + " has " + packages.Count + " packages defined but the UI supports " + PackageRows.Length);
        }

        // Make sure we fill down to the lowest package so that all the packages have a similar pricing
        var lastPackage = packages[packages.Count - 1];

        // use as credits to normalize
        string currency = "Credits";
        if (Page != "MainPage") {
            var resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
            if (resourceConfig != null) {
                currency = resourceConfig.ResourceName;
            }
        }

        float creditsBase = (float)lastPackage.GetGrantValue("Base_" + currency);
        // Prices are in cents, so we will normalize them to the equivelant dollar value
        float creditsPerDollar = creditsBase / (lastPackage.Price / 100.0f);

        // Populate our PackageRows.
        // Since we're using Arrays and not Lists, using an indexer should be faster.
        for (int i = 0; i < PackageRows.Length; i++)
        {
            var package = packages[i];
            var row = PackageRows[i] as VIPPackageRowWithPages;
            row.Populate(package, config, creditsPerDollar, saleExists, Page == "MainPage");

            if (!Populated)
            {
                row.OnBuyClick += OnBuyClick;
            }
        }

        // turn on the correct header
        if (SaleHeader != null && Header != null) {
            Header.SetActive(true);
            SaleHeader.SetActive(false);
        }

        if (saleExists)
        {
            if (SaleHeader != null && Header != null) {
                Header.SetActive(false);
                SaleHeader.SetActive(true);
                SaleHeaderPercentageDiscount.text = string.Format("{0:G7}%", SaleManager.Instance.ActiveSale.PercentageDiscount * 100.0f);
                SaleContainer.SetActive(false);
            } else {
                if (SalePercentageDiscount != null)
                {
                    SalePercentageDiscount.text = string.Format("{0:G7}%", SaleManager.Instance.ActiveSale.PercentageDiscount * 100.0f);
                }

                var timeLeft = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
                if (SaleTimeTitleText != null)
                {
                    SaleTimeLeftText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
                    SaleTimeTitleText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
                    if (SaleTimeLeftText.gameObject.activeSelf)
                    {
                        SaleTimeLeftText.text = timeLeft;
                    }
                }
            }

            //do not show the VIP card when there is an active sale.
            if(CardContainer != null)
            {
                CardContainer.gameObject.SetActive(false);
            }

            //if we have sale and vip stacking is on
            if (UserManager.Instance.GetExperiment("AddsToVIP") > 0)
            {
                InitVIPCardIcon(tier); 
                
                if (SaleContainer != null)
                {
                    SaleContainer.transform.localScale = new Vector3(VIPStackingSaleIconScale, VIPStackingSaleIconScale, 1);
                    SaleContainer.transform.localPosition = new Vector3(VIPStackingSaleIconX, VIPStackingSaleIconY, SaleContainer.transform.localPosition.z);
                }
            }

            if (UserManager.Instance.GetExperiment("AddsToVIP") > 0 && tierIndex > 0){
                if (VIPStacking != null)
                {
                    VIPStacking.SetActive(true);
                    if (VIPStackingIcon != null)
                    {
                        VIPStackingIcon.SetSprite(tier.Name);
                    }
                    if (VIPStackingAmount != null)
                    {
                        VIPStackingAmount.text = (100.0f * tier.CreditBonusPercent) + "% CREDITS";
                    }
                }
            } else if(VIPStacking != null)
            {
                VIPStacking.SetActive(false);
            }
        }
        else
        {
            if (VIPStacking != null) {
                VIPStacking.SetActive(false);
            }
            InitVIPCardIcon(tier);
        }

        if (LevelNameText != null)
        {
            LevelNameText.text = tier.Name.ToUpper() + " VIP";
        }

        var currentPoints = VIPUserEx.GetVIPPoints(UserManager.Instance.User);

        if (PointsText != null)
        {
            PointsText.text = string.Format("{0:n0}", currentPoints);
        }

        var nextLevelPts = 0.0;
        if (tierIndex + 1 < config.Tiers.Length)
        {
            nextLevelPts = config.Tiers[tierIndex + 1].PointRequirement - (int)currentPoints;
        }

        if (PointsRemainingText != null)
        {
            if (nextLevelPts == 0)
            {
                PointsRemainingText.gameObject.SetActive(false);
            }
            else
            {
                var nextTier = config.Tiers[tierIndex + 1];
                PointsRemainingText.text = string.Format("Just {0:n0} more points to {1} VIP", nextLevelPts, nextTier.Name);
            }
        }

        Populated = true;
    }
}
