/*
 * Wires up the lobby's VIP entry points and sends each click to the matching VIP screen. Start
 * uses the "VIPLobby" experiment and the assigned buttons to pick one of three: a lounge button
 * that moves to the VIP lobby, the view's card button, or a standalone card button with a tier
 * icon. VIPCardButtonClick picks a dialog by the user's VIP tier. Purchase completions from
 * PurchaseUILogic or from the queued dialogs call OnPurchaseComplete, which redraws the card or
 * the icon.
 */
using System.Collections.Generic;
using RTTournaments;
using Engine;
using UnityEngine;

public class VIPLobbyLogic : MonoBehaviour
{
  public VIPLobbyView VIPCardView;

  public tk2dUIItem VIPCardButton;
  public tk2dUIItem VIPLoungeButton;
  public tk2dSprite VIPButtonSprite;
  public tk2dTextMesh VIPButtonText;

  private PurchaseUILogic PurchaseLogic { get; set; }

  private void Start()
  {
    // Start subscribes to purchase completion and OnDestroy unhooks it.
    PurchaseLogic = GetComponent<PurchaseUILogic>();
    if (PurchaseLogic != null)
    {
      PurchaseLogic.OnPurchaseComplete += OnPurchaseComplete;
    }

    if (VIPLoungeButton == null)
    {
      if (VIPCardView != null)
        VIPCardView.Initialize(false);
    }
    else
    {
      // The view is told whether this lobby has a lounge button, which is false in the branch
      // above.
      if (VIPCardView != null)
        VIPCardView.Initialize(true);
      // Only an experiment value of exactly 1 turns the lounge on; every other value counts as
      // off.
      bool experiment = UserManager.Instance.GetExperiment("VIPLobby") == 1;
      VIPLoungeButton.gameObject.SetActive(experiment);
      if (!experiment && VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
      {
        VIPCardView.VIPCardButton.gameObject.SetActive(!experiment);
        VIPCardView.VIPCardButton.OnClick += VIPCardButtonClick;
      }
      else if (experiment)
      {
        if (VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
          VIPCardView.VIPCardButton.gameObject.SetActive(false);
        VIPLoungeButton.OnClick += (() =>
        {
          StatsManager.Instance.LogEvent("vipLobbyEnterClick", new Dictionary<string, object>()
          {
            {
              "source", "TopUIButton"
            }
          });
          // -1 marks the VIP lobby, and VIPCardButtonClick reads it to log "VIPLobby" as the
          // source.
          UserManager.Instance.User.CurrentLobby = -1;
          Application.LoadLevel("LobbyLoader");
          // Records the page container's horizontal position as the last lobby position.
          Transform transform = GameObject.Find("PageContainer").transform;
          UserManager.Instance.User.LastLobbyPosition = transform.position.x;
        });
      }
      else if (VIPCardButton != null)
      {
        // This fallback runs only when the experiment is off and the view's card button is
        // missing, so the standalone VIPCardButton takes its place.
        if (VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
        {
          VIPCardView.VIPCardButton.gameObject.SetActive(false);
        }

        if (VIPLoungeButton != null && VIPLoungeButton.gameObject != null)
        {
          VIPLoungeButton.gameObject.SetActive(false);
        }

        VIPCardButton.gameObject.SetActive(true);
        VIPCardButton.OnClick += (() =>
        {
          // Clicks are ignored when the scene has no UILogic.
          var uiLogic = FindObjectOfType<UILogic>();
          if (uiLogic == null)
            return;
          VIPCardButtonClick();
        });
        // The tier number indexes the configured tier list directly; for example, tier 2 reads
        // Tiers[2].
        VIPTier vipTier = PlatformConstants.GetConfig<VIPConfig>().Tiers[VIPUserEx.CalculateVIPTier(UserManager.Instance.User)];
        UpdateVIPButton(vipTier);
      }
    }
  }

  public void VIPCardButtonClick()
  {
    // The tiered flow runs if either experiment is 1 or the DD economy status is anything other
    // than Off; otherwise the older flow logs an overview view and goes straight to the card.
    if (UserManager.Instance.GetExperiment("NewStartingMachine3") == 1 || UserManager.Instance.GetExperiment("VivaVIPPurchaseFlow") == 1 || UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off)
    {
      int tier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User);
      // Tier 0 is offered membership, tiers 1 and 2 get the education dialog, and tier 3 or higher
      // sees the member card.
      if (tier == 0)
      {
        ShowBecomeMemberDialog();
      }
      else if (tier < 3)
      {
        ShowEducationDialog();
      }
      else if (VIPCardView != null)
      {
        VIPCardView.ShowVIPMemberCard();
      }
      else
      {
        var uiLogic = FindObjectOfType<UILogic>();
        uiLogic.ShowVIPMemberDialog(false, new Vector3(-340f, 220f, 0.0f), "lobby");
      }
    }
    else
    {
      string source = "lobby";
      if (UserManager.Instance.User.CurrentLobby == -1)
        source = "VIPLobby";
      StatsManager.Instance.LogEvent("VIPOverviewView", new Dictionary<string, object>()
      {
        {
          "source",
          source
        }
      }, false, 0L, false, 1.0);
      if (VIPCardView != null)
      {
        VIPCardView.ShowVIPMemberCard();
      }
      else
      {
        var uiLogic = FindObjectOfType<UILogic>();
        uiLogic.ShowVIPMemberDialog(false, new Vector3(-340f, 220f, 0.0f), "lobby");
      }
    }
  }

  private void OnPurchaseComplete()
  {
    if (VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
    {
      // When the view owns the card button, the view redraws the card for the new tier; otherwise
      // only the lobby's icon button is updated.
      VIPCardView.UpdateVIPCard(VIPUserEx.CalculateVIPTier(UserManager.Instance.User));
    }
    else
    {
      if (!(VIPButtonSprite != null))
        return;
      VIPTier vipTier = PlatformConstants.GetConfig<VIPConfig>().Tiers[VIPUserEx.CalculateVIPTier(UserManager.Instance.User)];
      UpdateVIPButton(vipTier);
    }
  }

  private void UpdateVIPButton(VIPTier tier)
  {
    if (!(VIPButtonSprite != null) || !(VIPButtonText != null))
      return;
    // With no tier, the icon is hidden and the text sits at x=1; a named tier shows the sprite
    // with that name and moves the text to x=8 to make room.
    if (tier.Name == VIPUserEx.VIPLevelNone)
    {
      VIPButtonSprite.gameObject.SetActive(false);
      VIPButtonText.transform.localPosition = new Vector3(1f, 0.0f, -0.01f);
    }
    else
    {
      VIPButtonSprite.gameObject.SetActive(true);
      VIPButtonSprite.SetSprite(tier.Name);
      VIPButtonText.transform.localPosition = new Vector3(8f, 0.0f, -0.01f);
    }
  }

  private void OnDestroy()
  {
    // There is nothing to unhook when Start found no PurchaseUILogic on this object.
    if (PurchaseLogic == null)
      return;
    PurchaseLogic.OnPurchaseComplete -= OnPurchaseComplete;
  }

  public void ShowBecomeMemberDialog()
  {
    var uiLogic = FindObjectOfType<UILogic>();
    var packages = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage", 1);
    // The dialog is offered only when the VIPPage has purchase packages; with none, the member
    // card is shown instead.
    if (packages != null && packages.Count > 0)
    {
      var dialog = uiLogic.DialogManager.CreateDialog<VIPBecomeMemberDialog>("VIPBecomeMember");
      dialog.Init();
      // A purchase made in the dialog refreshes the card or icon through the same handler
      // PurchaseUILogic uses.
      dialog.OnPurchaseComplete += OnPurchaseComplete;
      uiLogic.DialogManager.Queue(dialog);
    }
    else
    {
      VIPCardView.ShowVIPMemberCard();
    }
  }

  public void ShowEducationDialog()
  {
    var uiLogic = FindObjectOfType<UILogic>();
    var packages = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage", 1);
    // Uses the same package check and fallback as ShowBecomeMemberDialog, with the education
    // dialog instead.
    if (packages != null && packages.Count > 0)
    {
      var dialog = uiLogic.DialogManager.CreateDialog<VIPEducationDialog>("VIPEducationDialog");
      dialog.Init();
      dialog.OnPurchaseComplete += OnPurchaseComplete;
      uiLogic.DialogManager.Queue(dialog);
    }
    else
    {
      VIPCardView.ShowVIPMemberCard();
    }
  }
}
