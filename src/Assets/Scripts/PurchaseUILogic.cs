/*
 * Wires the lobby's buy buttons and a time-limited special deal. Start chooses between the long
 * buy button and the normal one. With the normal one and both deal buttons assigned, it looks up
 * the active special deal and uses the user's stored offer version and end date to decide whether
 * the deal pair replaces the plain buy button. Update then runs the deal timer and reverts to the
 * plain button when the timer ends. ShowSpecialDeal opens the deal dialog only for a version first
 * seen in this Start.
 */
using System;
using Engine;
using RTTournaments;
using UnityEngine;

public class PurchaseUILogic : MonoBehaviour
{
  public tk2dUIItem PurchaseButton;
  public tk2dUIItem PurchaseButtonLong;
  public tk2dUIItem PurchaseButtonWithDeal;
  public tk2dUIItem DealButton;
  public tk2dUIItem SecondaryPurchaseButton;
  public GameObject OptionalScaledParent;

  public System.Action OnPurchaseComplete { get; set; }

  private SpecialOffer SpecialDeal;
  private UILogic UI { get; set; }
  private bool EligibleToShow;

  public CountdownTimer DealTimer;

  private void Start()
  {
    UI = FindObjectOfType<UILogic>();
    if (SecondaryPurchaseButton != null)
    {
      SecondaryPurchaseButton.OnClick += SecondaryPurchaseButton_OnClick;
    }

    // A long button takes over from the normal one, and in that case no deal buttons are wired.
    if (PurchaseButtonLong != null)
    {
      PurchaseButtonLong.OnClick += PurchaseButton_OnClick;
      PurchaseButtonLong.gameObject.SetActive(true);
      PurchaseButton.gameObject.SetActive(false);
    }
    else
    {
      PurchaseButton.OnClick += PurchaseButton_OnClick;
      PurchaseButton.gameObject.SetActive(true);
      if (PurchaseButtonWithDeal != null && DealButton != null)
      {
        PurchaseButtonWithDeal.OnClick += PurchaseButton_OnClick;
        DealButton.OnClick += DealButton_OnClick;

        SpecialDeal = SpecialOfferManager.Instance.GetActiveOffer<SpecialDealTrigger, TriggerParams>(new TriggerParams());
        if (SpecialDeal != null)
        {
          // The resource counter under the deal's key holds the latest offer version already
          // started: a count of 2 against OfferVersion 3 starts the new deal, records 3, and sets
          // its end Duration minutes from now.
          if (UserManager.Instance.User.GetResource(SpecialDeal.Key).Count < SpecialDeal.OfferVersion)
          {
            UserManager.Instance.User.GetResource(SpecialDeal.Key).Count = SpecialDeal.OfferVersion;
            UserManager.Instance.User.SetDate("SpecialDealEnd", DateTime.UtcNow.AddMinutes(SpecialDeal.Duration));
            ToggleBuyButtons(true);
            if (DealTimer != null)
            {
              DealTimer.SetEnd(UserManager.Instance.User.GetDate("SpecialDealEnd").Value);
            }

            EligibleToShow = true;
          }
          else
          {
            // This version was already started, so the stored end date alone decides whether the
            // deal buttons still show.
            TimeSpan? timeLeft = UserManager.Instance.User.GetDate("SpecialDealEnd") - DateTime.UtcNow;
            if (timeLeft.Value.TotalSeconds > 0)
            {
              ToggleBuyButtons(true);
              if (DealTimer != null)
              {
                DealTimer.SetEnd(UserManager.Instance.User.GetDate("SpecialDealEnd").Value);
              }
            }
            else
            {
              ToggleBuyButtons(false);
            }
          }
        }
        else
        {
          ToggleBuyButtons(false);
        }
      }
    }

    // When the long layout is in use, both buttons get the yellow buy-credits sprite on their
    // first child sprite.
    if (PurchaseButtonLong != null)
    {
      tk2dSprite[] sprites = PurchaseButton.GetComponentsInChildren<tk2dSprite>();
      if (sprites != null && sprites.Length > 0)
      {
        tk2dSprite sprite = sprites[0];
        sprite.SetSprite("ui_top_button_buycredits_yellow");
      }

      if (PurchaseButtonLong != null)
      {
        tk2dSprite[] longSprites = PurchaseButtonLong.GetComponentsInChildren<tk2dSprite>();
        if (longSprites != null && longSprites.Length > 0)
        {
          tk2dSprite longSprite = longSprites[0];
          longSprite.SetSprite("ui_top_button_buycredits_yellow_long");
        }
      }
    }
  }

  private void Update()
  {
    if (DealButton != null && DealButton.gameObject != null && DealButton.gameObject.activeSelf && DealTimer != null)
    {
      // The timer only runs while the deal button is shown; once it reports done, the plain buy
      // button returns.
      bool timerDone = DealTimer.UpdateTimer();
      if (timerDone)
      {
        ToggleBuyButtons(false);
      }
    }
  }

  private void PurchaseButton_OnClick()
  {
    string source = StatsManager.Instance.GameLocation;
    UI.ShowPurchaseDialog(source, string.Empty, OnPurchaseComplete, "MainPage");
  }

  private void SecondaryPurchaseButton_OnClick()
  {
    ResourceConfig config = PlatformConstants.GetConfig<ResourceConfig>();
    if (config != null)
    {
      string source = StatsManager.Instance.GameLocation;
      UI.ShowPurchaseDialog(source, string.Empty, OnPurchaseComplete, config.PurchasePageName);
    }
  }

  private void DealButton_OnClick()
  {
    UnityRunner.Instance.StartCoroutine(SpecialDealDialog.LoadSpecialDealDialog(SpecialDeal, delegate
    {
      // The callback sets both the stored end date and the timer end to now, so the deal counts as
      // over.
      UserManager.Instance.User.SetDate("SpecialDealEnd", DateTime.UtcNow);
      DealTimer.SetEnd(DateTime.UtcNow);
    }, true));
  }

  /// <summary>
  /// Shows the special deal
  /// </summary>
  public void ShowSpecialDeal()
  {
    if (EligibleToShow)
    {
      DealButton_OnClick();
    }
  }

  /// <summary>
  /// The plain buy button and the deal pair are mutually exclusive: true shows the deal button and
  /// the buy-with-deal button, and false shows only the plain one.
  /// </summary>
  public void ToggleBuyButtons(bool DealActive)
  {
    if (PurchaseButton != null && PurchaseButton.gameObject != null)
    {
      PurchaseButton.gameObject.SetActive(!DealActive);
    }

    if (PurchaseButtonWithDeal != null && PurchaseButtonWithDeal.gameObject != null)
    {
      PurchaseButtonWithDeal.gameObject.SetActive(DealActive);
    }

    if (DealButton != null && DealButton.gameObject != null)
    {
      DealButton.gameObject.SetActive(DealActive);
    }
  }
}
