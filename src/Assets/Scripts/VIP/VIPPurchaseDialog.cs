/*
 * Builds the buy page for a named package page. Initialize stores the purchase callback and
 * source, logs the page view and calls Populate with the user's tier. Populate fills one row per
 * package, chooses the sale or normal header, shows either the VIP card or the stacking badge, and
 * writes the tier points. A row's buy click returns to OnBuyClick, which passes the package to
 * DialogView's Buy with the stored source and callback, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using Assets.Payments;
using Engine;
using UnityEngine;

/// <summary>
/// The buy page: one row per package of the page, the player's VIP tier, the active sale.
/// Buying a row runs a PurchaseExecutor for that package.
/// </summary>
public class VIPPurchaseDialog : DialogView
{
	/// <summary>
	/// The row count caps how many packages are requested, and rows beyond the packages returned
	/// are hidden.
	/// </summary>
	public VIPPackageRow[] PackageRows = new VIPPackageRow[0];
	public tk2dUIItem CloseButton;

	public GameObject Header;
	public GameObject SaleHeader;
	public tk2dTextMesh SaleHeaderPercentageDiscount;
	public GameObject SaleContainer;
	public tk2dTextMesh SalePercentageDiscount;
	public tk2dTextMesh SaleTimeTitleText;
	public tk2dTextMesh SaleTimeLeftText;

	public GameObject CardContainer;
	public tk2dSprite VIPCardIcon;
	public tk2dTextMesh VIPCardTierText;
	public GameObject VIPStacking;
	public tk2dSprite VIPStackingIcon;
	public tk2dTextMesh VIPStackingAmount;
	public float VIPStackingSaleIconScale = 1f;
	public float VIPStackingSaleIconX;
	public float VIPStackingSaleIconY;

	public tk2dTextMesh LevelNameText;
	public tk2dTextMesh PointsText;
	public tk2dTextMesh PointsRemainingText;

	/// <summary>
	/// Stored by Initialize and read only when a row is bought.
	/// </summary>
	private Action m_onPurchaseComplete;
	private string m_source;
	private string m_sourceSuffix;

	public string Page { get; set; }
	public VIPConfig Config { get; set; }
	/// <summary>
	/// Set at the end of the first Populate, so later calls do not attach a second OnBuyClick
	/// handler to the same rows.
	/// </summary>
	protected bool Populated { get; set; }

	private void Awake()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += Close;
		}
	}

	public virtual void Initialize(Action onPurchaseComplete, string source, string suffix = "", string page = "MainPage")
	{
		m_onPurchaseComplete = onPurchaseComplete;
		m_source = source;
		m_sourceSuffix = suffix;
		Page = page;

		StatsManager.Instance.LogEvent("buyPageView", new Dictionary<string, object>()
		{
			{ "source", source + suffix },
			{ "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() },
			{ "page", Page },
		});

		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		if (config == null)
		{
			// Thrown after the view event is logged, so the view is counted even when the config
			// is missing.
			throw new InvalidOperationException("Unable to show the purchase dialog as no VIPConfig exists in PlatformConstants");
		}
		Populate(VIPUserEx.CalculateVIPTier(UserManager.Instance.User, config.Tiers), config);
	}

	/// <summary>
	/// Fills the rows with the page's packages, most expensive first, and shows the tier and sale state.
	/// </summary>
	public virtual void Populate(int tierIndex, VIPConfig config)
	{
		if (config == null || config.Tiers == null)
		{
			return;
		}
		Config = config;
		// An out-of-range tier is clamped, so 7 with 4 tiers shows the top tier (index 3).
		tierIndex = Mathf.Clamp(tierIndex, 0, config.Tiers.Length - 1);
		VIPTier tier = config.Tiers[tierIndex];

		List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage(Page, PackageRows.Length);
		// Sorted by price with the highest first, so the last package is the cheapest.
		packages.Sort((p1, p2) => p2.Price.CompareTo(p1.Price));

		Sale sale = SaleManager.Instance.ActiveSale;
		// The sale layout is used only when a sale is active and the page holds at least one sale
		// package.
		bool saleExists = sale != null && packages.Exists(p => p.Modifier == PurchasePackage.PackageModifier.Sale);

		float creditsPerDollar = 0f;
		if (packages.Count > 0)
		{
			PurchasePackage cheapest = packages[packages.Count - 1];
			// Prices are in cents. A cheapest package of 199 granting 10,000 Base_Credits gives
			// 10,000 / 1.99 ≈ 5,025 credits per dollar, and that value is passed to every row.
			creditsPerDollar = (float)cheapest.GetGrantValue("Base_Credits") / (cheapest.Price / 100f);
		}

		for (int i = 0; i < PackageRows.Length; i++)
		{
			VIPPackageRow row = PackageRows[i];
			row.gameObject.SetActive(i < packages.Count);
			if (i >= packages.Count)
			{
				continue;
			}
			row.Populate(packages[i], config, creditsPerDollar, saleExists);
			if (!Populated)
			{
				row.OnBuyClick += OnBuyClick;
			}
		}

		if (Header != null)
		{
			// During a sale, SaleHeader replaces Header if it exists. Otherwise Header stays and
			// SaleContainer shows the sale.
			Header.SetActive(!saleExists || SaleHeader == null);
		}
		if (SaleHeader != null)
		{
			SaleHeader.SetActive(saleExists);
		}
		if (SaleContainer != null)
		{
			SaleContainer.SetActive(saleExists && SaleHeader == null);
		}

		if (saleExists)
		{
			// The discount is a fraction, so 0.25 shows as "25%".
			string discount = string.Format("{0}%", sale.PercentageDiscount * 100.0f);
			if (SaleHeaderPercentageDiscount != null)
			{
				SaleHeaderPercentageDiscount.text = discount;
			}
			if (SalePercentageDiscount != null)
			{
				SalePercentageDiscount.text = discount;
			}
			string timeLeft = SaleManager.Instance.FormatRemainingTime(sale);
			if (SaleTimeTitleText != null && SaleTimeLeftText != null)
			{
				// Both time texts are hidden when the formatted remaining time is empty.
				SaleTimeTitleText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
				SaleTimeLeftText.gameObject.SetActive(!string.IsNullOrEmpty(timeLeft));
				SaleTimeLeftText.text = timeLeft;
			}
			// The VIP card is hidden during a sale, and InitVIPCardIcon is not called, so the card
			// keeps its earlier contents.
			if (CardContainer != null)
			{
				CardContainer.SetActive(false);
			}
		}
		else
		{
			if (CardContainer != null)
			{
				CardContainer.SetActive(true);
			}
			InitVIPCardIcon(tier);
		}

		if (VIPStacking != null)
		{
			// The stacking badge needs a sale, a tier above index 0 and the AddsToVIP experiment
			// above 0. It shows the tier's credit bonus, so 0.25 reads "25% CREDITS".
			bool stacking = saleExists && tierIndex > 0 && UserManager.Instance.GetExperiment("AddsToVIP") > 0;
			VIPStacking.SetActive(stacking);
			if (stacking)
			{
				if (VIPStackingIcon != null)
				{
					VIPStackingIcon.SetSprite(tier.Name);
				}
				if (VIPStackingAmount != null)
				{
					VIPStackingAmount.text = (100.0f * tier.CreditBonusPercent) + "% CREDITS";
				}
			}
		}

		ShowPoints(tierIndex, config);
		Populated = true;
	}

	private void ShowPoints(int tierIndex, VIPConfig config)
	{
		VIPTier tier = config.Tiers[tierIndex];
		if (LevelNameText != null)
		{
			LevelNameText.text = tier.Name.ToUpper() + " VIP";
		}

		double points = VIPUserEx.GetVIPPoints(UserManager.Instance.User);
		if (PointsText != null)
		{
			PointsText.text = string.Format("{0:n0}", points);
		}

		if (PointsRemainingText != null)
		{
			// At the top tier there is no next tier, so the remaining-points text is hidden.
			bool hasNext = tierIndex + 1 < config.Tiers.Length;
			PointsRemainingText.gameObject.SetActive(hasNext);
			if (hasNext)
			{
				VIPTier next = config.Tiers[tierIndex + 1];
				PointsRemainingText.text = string.Format("Just {0:n0} more points to {1} VIP", Math.Max(0, next.PointRequirement - points), next.Name);
			}
		}
	}

	/// <summary>
	/// Shows the player's VIP card (hidden for players without a tier).
	/// </summary>
	public void InitVIPCardIcon(VIPTier tier)
	{
		// A member is any player whose tier is not VIPLevelNone. For others, the icon is hidden
		// and the tier text is cleared.
		bool member = tier != null && tier.Name != VIPUserEx.VIPLevelNone;
		if (VIPCardIcon != null)
		{
			VIPCardIcon.gameObject.SetActive(member);
			if (member)
			{
				VIPCardIcon.SetSprite(tier.Name);
			}
		}
		if (VIPCardTierText != null)
		{
			VIPCardTierText.text = member ? tier.Name.ToUpper() : string.Empty;
		}
	}

	public void OnBuyClick(PurchasePackage package)
	{
		Buy(package, m_source, m_sourceSuffix, m_onPurchaseComplete);
	}
}
