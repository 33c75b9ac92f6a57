/*
 * Shows a sale badge button that opens the purchase dialog; it is visible only while a sale is
 * active and the main page has a sale-marked package, and it is hidden again once the sale ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class SaleBadge : MonoBehaviour
{
  public tk2dUIItem SaleButton;
  public tk2dTextMesh SaleTimer;

  private UILogic UI { get; set; }

  private void Start()
  {
    if (SaleButton != null && SaleButton.gameObject != null)
    {
      Activate();
    }
  }

  public void Activate()
  {
    UI = FindObjectOfType(typeof(UILogic)) as UILogic;
    SaleButton.OnClick += UI.UIShowPurchaseDialog;
    InitSaleButton();
  }

  public void InitSaleButton()
  {
    SaleButton.gameObject.SetActive(false);
    Sale currentSale = SaleManager.Instance.ActiveSale;
    if (currentSale != null && SaleTimer != null)
    {
      // The p0 format multiplies by 100 and shows no decimals, so a discount of 0.25 shows as 25
      // percent.
      SaleTimer.text = string.Format("{0:p0}", currentSale.PercentageDiscount);
    }

    List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage("MainPage", 6);

    bool active = ((SaleManager.Instance.ActiveSale != null) && (packages.Exists(delegate(PurchasePackage package)
    {
      return package.Modifier == PurchasePackage.PackageModifier.Sale;
    })));

    SaleButton.gameObject.SetActive(active);

    if (gameObject.activeInHierarchy)
    {
      StartCoroutine(SaleButtonCheckCoroutine());
    }
  }

  private IEnumerator SaleButtonCheckCoroutine()
  {
    // Checks once a second; it only ever hides the button and never shows it again.
    while (true)
    {
      if (SaleManager.Instance.ActiveSale == null)
      {
        SaleButton.gameObject.SetActive(false);
      }
      yield return new WaitForSeconds(1);
    }
  }
}
