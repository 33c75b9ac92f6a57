/*
 * Shows the first package of the "VIPPage" purchase page with its price and the VIP points and
 * credits it grants, and logs a view event named after StatsSource. The buy button hands that
 * package to DialogView's Buy and raises OnPurchaseComplete when Buy reports completion.
 * Subclasses override StatsSource to log under another name.
 */
using System;
using System.Collections.Generic;
using Assets.Payments;
using Engine;

/// <summary>
/// Offers the VIP page's package to a player without a VIP tier.
/// </summary>
public class VIPBecomeMemberDialog : DialogView
{
	public tk2dUIItem BuyButton;
	public tk2dUIItem CloseButton;
	public tk2dTextMesh PriceText;
	public tk2dTextMesh PointsText;
	public tk2dTextMesh CreditsText;

	public event Action OnPurchaseComplete;

	protected PurchasePackage Package { get; private set; }

	/// <summary>
	/// Used as the prefix of the view event and as the source passed to Buy. VIPEducationDialog
	/// overrides it.
	/// </summary>
	protected virtual string StatsSource
	{
		get { return "VIPBecomeMember"; }
	}

	private void Start()
	{
		if (BuyButton != null)
		{
			BuyButton.OnClick += BuyButton_OnClick;
		}
		if (CloseButton != null)
		{
			CloseButton.OnClick += Close;
		}
	}

	public virtual void Init()
	{
		List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage", 1);
		Package = packages != null && packages.Count > 0 ? packages[0] : null;
		// With no package, the texts keep their scene values and nothing is logged. A buy click
		// then passes a null Package to Buy.
		if (Package == null)
		{
			return;
		}

		SetText(PriceText, PurchaseUtils.SimplePriceFormat(Package.Price, true));
		SetText(PointsText, string.Format("+{0:n0} VIP", Package.GetGrantValue("VIPPoints")));
		SetText(CreditsText, string.Format("{0:n0}", Package.GetGrantValue("Credits")));

		StatsManager.Instance.LogEvent(StatsSource + "View", new Dictionary<string, object>
		{
			{ "package", Package.Name },
		});
	}

	private void BuyButton_OnClick()
	{
		Buy(Package, StatsSource, string.Empty, () =>
		{
			if (OnPurchaseComplete != null)
			{
				OnPurchaseComplete();
			}
		});
	}
}
