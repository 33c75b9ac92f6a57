/*
 * Drives the lobby's piggy bank button: when the user is in the PiggyBank experiment, it builds a
 * stack of coin sprites, picks the full or normal icon, and shows as many coins as the current
 * credit value has passed. Start must call CreateCoinStack before UpdateCurrentPiggyBank, which
 * divides the range by the number of positions. UpdateCurrentPiggyBank must come before
 * UpdateCoinStack, which reads the breakpoints it builds. Clicking the button queues the collect
 * dialog, and Start also logs the bank's starting credit value and price.
 */
using UnityEngine;
using RTTournaments;
using System.Collections.Generic;

public class PiggyBankLobbyLogic : MonoBehaviour
{
  public tk2dUIItem PiggyBankButton;
  public tk2dSprite PiggyIcon;

  public GameObject PiggyBankCoins;
  public GameObject PiggyBankCoinPrefab;
  public Transform PiggyBankTooltipPosition;
  public PiggyBankTooltip PiggyBankTooltipPrefab;
  public PiggyBankTooltip PiggyBankTooltipInstance { get; private set; }
  /// <summary>
  /// Coins in the order of their positions; UpdateCoinStack pairs index i here with breakpoint i.
  /// </summary>
  private List<GameObject> m_piggyBankCoinStack;
  private List<Vector3> m_piggyBankCoinStackPositions;
  /// <summary>
  /// Ascending credit thresholds; the coin at the same index is shown once the credit value exceeds
  /// its threshold.
  /// </summary>
  private List<double> m_piggyBankCoinStackBreakpoints;

  private UILogic m_ui;

  private void Start()
  {
    m_ui = FindObjectOfType<UILogic>();
    if (PiggyBankButton != null)
    {
      // Only experiment value 1 enables the bank; any other value hides the button.
      if (UserManager.Instance.GetExperiment("PiggyBank") == 1)
      {
        PiggyBankButton.OnClick += PiggyBankButton_OnClick;
        CreateCoinStack();
        UpdateCurrentPiggyBank();
        UpdateCoinStack();
      }
      else
      {
        PiggyBankButton.gameObject.SetActive(false);
      }

      // The tooltip is created, hidden, whenever a prefab is assigned, whether or not the
      // experiment enabled the button.
      if (PiggyBankTooltipPrefab != null)
      {
        PiggyBankTooltipInstance = Instantiate(PiggyBankTooltipPrefab) as PiggyBankTooltip;
        PiggyBankTooltipInstance.gameObject.SetActive(false);
        PiggyBankTooltipInstance.transform.parent = PiggyBankButton.transform.parent;
        PiggyBankTooltipInstance.transform.localPosition = PiggyBankTooltipPosition.localPosition;
        PiggyBankTooltipInstance.transform.localScale = new Vector3(1f, 1f, 1f);
      }
    }
    LobbyBaseBehaviour lobbyBase = FindObjectOfType(typeof(LobbyBaseBehaviour)) as LobbyBaseBehaviour;
    // Without a LobbyBaseBehaviour in the scene, the initialize event is not logged.
    if(!lobbyBase)
    {
      return;
    }
    PurchasePackage purchasePackage = PiggyBankManager.Instance.GetCurrentPiggyBankPackage();
    if (purchasePackage != null)
    {
      Dictionary<string, object> eventDataParams = new Dictionary<string, object>
      {
        {"currentCreditValue", purchasePackage.GetGrantValue("Credits")},
        {"currentPrice", purchasePackage.Price}
      };
      StatsManager.Instance.LogEvent("piggyBankInitialize", eventDataParams);
    }
  }

  public void CreateCoinStack()
  {
    // 39 local positions under PiggyBankCoins, ordered roughly bottom to top by y, so the lowest
    // breakpoints fill the bottom of the stack first.
    m_piggyBankCoinStackPositions = new List<Vector3>()
    {
      //bottom
      new Vector3(4.7f, -1.4f, 1f),

      //bottom 2
      new Vector3(5.4f, -1.3f, 1f),
      new Vector3(4.0f, -1.3f, 1f),
      new Vector3(4.7f, -1.2f, 1f),


      //bottom 3
      new Vector3(4.15f, -1.2f, 1f),
      new Vector3(5.2f, -1.2f, 1f),
      new Vector3(4.4f, -1.1f, 1f),
      new Vector3(4.7f, -1.1f, 1f),
      new Vector3(5.1f, -1.1f, 1f),

      //3 front
      new Vector3(4.5f, -1.0f, 1f),
      new Vector3(4.9f, -1.0f, 1f),
      new Vector3(4.6f, -0.9f, 1f),
      new Vector3(4.9f, -0.9f, 1f),
      new Vector3(4.7f, -0.8f, 1f),

      //front 2
      new Vector3(4.5f, -0.7f, 1f),
      new Vector3(4.7f, -0.6f, 1f),
      new Vector3(4.8f, -0.5f, 1f),

      new Vector3(4.7f, -0.4f, 1f),

      //back 2
      new Vector3(4.5f, -0.7f, 1f),
      new Vector3(4.7f, -0.6f, 1f),
      new Vector3(4.9f, -0.5f, 1f),

      new Vector3(4.7f, -0.4f, 1f),

      //4 side
      new Vector3(4.4f, -0.7f, 1f),
      new Vector3(4.7f, -0.6f, 1f),
      new Vector3(4.8f, -0.5f, 1f),

      new Vector3(4.7f, -0.4f, 1f),

      new Vector3(4.7f, -0.3f, 1f),

      //top 2
      new Vector3(4.5f, -0.2f, 1f),
      new Vector3(4.7f, -0.1f, 1f),

      new Vector3(4.8f, 0.0f, 1f),

      new Vector3(4.7f, 0.1f, 1f),

      //top 1
      new Vector3(4.5f, 0.2f, 1f),

      new Vector3(4.7f, 0.3f, 1f),

      new Vector3(4.9f, 0.4f, 1f),

      new Vector3(4.7f, 0.5f, 1f),

      new Vector3(4.4f, 0.6f, 1f),

      //single top
      new Vector3(4.7f, 0.7f, 1f),

      new Vector3(4.8f, 0.8f, 1f),

      new Vector3(4.7f, 0.9f, 1f)
    };

    m_piggyBankCoinStack = new List<GameObject>();
    foreach (Vector3 stackPosition in m_piggyBankCoinStackPositions)
    {
      // A coin that fails to instantiate is skipped, which leaves the stack shorter than the
      // position list.
      GameObject coin = Instantiate(PiggyBankCoinPrefab, Vector3.zero, Quaternion.identity) as GameObject;
      if (coin == null)
      {
        continue;
      }

      coin.transform.parent = PiggyBankCoins.transform;
      coin.transform.localPosition = stackPosition;
      coin.transform.localScale = new Vector3(1, 1, 1);
      m_piggyBankCoinStack.Add(coin);
    }
  }

  public void UpdateCurrentPiggyBank()
  {
    PiggyBank currentPiggyBank = PiggyBankManager.Instance.GetCurrentPiggyBank();
    // With no current bank, the button is hidden and the breakpoints are left unset.
    if (currentPiggyBank == null)
    {
      PiggyBankButton.gameObject.SetActive(false);
      return;
    }

    UpdateCurrentPiggyBankImage();

    // The top of the range is the cutoff of the second-to-last contribution, split evenly over all
    // positions: with a cutoff of 3900 and 39 positions, chunkSize is 100 and the breakpoints run
    // 100, 200, ... 3900.
    double maxRange = currentPiggyBank.PiggyBankContributions[currentPiggyBank.PiggyBankContributions.Count - 2].Cutoff;
    m_piggyBankCoinStackBreakpoints = new List<double>();
    double chunkSize = maxRange / m_piggyBankCoinStackPositions.Count;

    for (int i = 0; i < m_piggyBankCoinStackPositions.Count; i++)
    {
      m_piggyBankCoinStackBreakpoints.Add(chunkSize * (i + 1));
    }
  }

  public void UpdateCurrentPiggyBankImage()
  {
    PiggyBank currentPiggyBank = PiggyBankManager.Instance.GetCurrentPiggyBank();
    if (currentPiggyBank == null)
    {
      return;
    }

    // A full bank uses the image name with "_full" appended.
    if (IsPiggyBankFull())
    {
      PiggyIcon.SetSprite(currentPiggyBank.ImgName + "_full");
    }
    else
    {
      PiggyIcon.SetSprite(currentPiggyBank.ImgName);
    }
  }

  public void UpdateCoinStack()
  {
    PurchasePackage currentPurchasePackage = PiggyBankManager.Instance.GetCurrentPiggyBankPackage();
    if (currentPurchasePackage == null)
    {
      return;
    }

    double currentValue = currentPurchasePackage.GetGrantValue("Credits");
    // The comparison is strict: with breakpoints 100, 200, 300, a value of 250 shows the first two
    // coins and a value of exactly 100 shows none.
    for (int i = 0; i < m_piggyBankCoinStackBreakpoints.Count; i++)
    {
      m_piggyBankCoinStack[i].gameObject.SetActive(currentValue > m_piggyBankCoinStackBreakpoints[i]);
    }
  }

  private void PiggyBankButton_OnClick()
  {
    // The dialog is queued through the UILogic found in Start, then initialised.
    PiggyBankCollectDialog dialog = m_ui.DialogManager.CreateAndQueueDialog<PiggyBankCollectDialog>("PiggyBankCollectDialog");
    dialog.Init();
  }

  public bool IsPiggyBankFull()
  {
    return PiggyBankManager.Instance.IsPiggyBankFull();
  }
}
