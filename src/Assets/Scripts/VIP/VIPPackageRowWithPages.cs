using System;
using Engine;
using Holoville.HOTween;

/// <summary>
/// A package row of the paged buy page: on the secondary page it shows the page's resource instead of credits.
/// </summary>
public class VIPPackageRowWithPages : VIPPackageRow
{
	public tk2dBaseSprite Border;
	public tk2dSprite CurrencyIcon;
	public string CreditsIconName = "Credits";

	public void Populate(PurchasePackage package, VIPConfig config, float smallestCreditsPerDollar, bool saleActive, bool isMainPage)
	{
		Populate(package, config, smallestCreditsPerDollar, saleActive);

		string currency = "Credits";
		ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
		if (!isMainPage && resourceConfig != null)
		{
			currency = resourceConfig.ResourceName;
			HOTween.Kill(this);
			if (CreditText != null)
			{
				CreditText.text = String.Format("{0:n0}", package.GetGrantValue(currency));
			}
		}

		if (CurrencyIcon != null)
		{
			CurrencyIcon.SetSprite(isMainPage ? CreditsIconName : currency);
		}
	}
}
