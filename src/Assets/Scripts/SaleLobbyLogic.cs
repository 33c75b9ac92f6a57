/*
 * Sets up the lobby sale button and, when a sale is active, refreshes the sale incentive and may
 * open the sale dialog. It then asks any PurchaseUILogic to show its special deal.
 */
using System;
using UnityEngine;
using System.Collections;

public class SaleLobbyLogic : MonoBehaviour
{
  public tk2dUIItem SaleButton;
  public tk2dSprite SaleImage;
  public tk2dTextMesh SaleTimer;

  private UILogic UI { get; set; }

  private void Start()
  {
    UI = FindObjectOfType<UILogic>();
    if (SaleButton != null)
    {
      SaleButton.OnClick += SaleButton_OnClick;
    }

    Sale currentSale = SaleManager.Instance.ActiveSale;
    if (currentSale != null)
    {
      IncentiveManager.Instance.FlushAndCreateSaleIncentive();

      // The automatic dialog is only considered when StageManager reports no last completed stage.
      if (StageManager.Instance.LastCompletedStage == null)
      {
        var timestamps = UserManager.Instance.User.SaleTimestamps;
        string key = currentSale.Key + "_LobbyDialog";

        // The dialog opens at most once per cooldown for each sale, with the timestamp stored
        // under the sale key plus "_LobbyDialog": with a four-hour cooldown, a dialog shown three
        // hours ago is not shown again.
        if (!timestamps.ContainsKey(key) || (DateTime.UtcNow - timestamps[key] >= currentSale.LobbyDialogCooldown))
        {
          UI.ShowSaleDialog();
          timestamps[key] = DateTime.UtcNow;
        }
      }
    }
    else if (SaleButton != null)
    {
      // Without an active sale, the button is hidden and no incentive or dialog is created.
      SaleButton.gameObject.SetActive(false);
    }

    PurchaseUILogic purchaseUILogic = FindObjectOfType<PurchaseUILogic>();
    // ShowSpecialDeal opens the deal dialog only if PurchaseUILogic flagged a newly started offer
    // version.
    if (purchaseUILogic != null)
      purchaseUILogic.ShowSpecialDeal();
  }

  private void SaleButton_OnClick()
  {
    UI.ShowSaleDialog();
  }

  private IEnumerator SaleCheckCoroutine()
  {
    while (true)
    {
      if (SaleManager.Instance.ActiveSale != null)
      {
        if (SaleButton != null && !SaleButton.gameObject.activeSelf)
        {
          SaleButton.gameObject.SetActive(true);
        }

        if (SaleImage != null)
        {
          SaleImage.SetSprite(SaleManager.Instance.ActiveSale.Duration.TotalSeconds == 0 ? "CarouselSaleNoTimer" : "CarouselSale");
        }

        if (SaleTimer != null)
        {
          string timeRemaining = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
          SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
          if (SaleTimer.gameObject.activeSelf && timeRemaining != SaleTimer.text)
          {
            SaleTimer.text = timeRemaining;
            SaleTimer.Commit();
          }
        }
      }
      else if (SaleButton != null && SaleButton.gameObject.activeSelf)
      {
        SaleButton.gameObject.SetActive(false);
      }

      yield return new WaitForSeconds(1);
    }
  }
}
