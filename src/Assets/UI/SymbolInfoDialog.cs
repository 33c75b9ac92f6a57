/*
 * Shows one symbol's level, upgrade cost, token balance and payout table, and lets the player
 * upgrade it in place. Init fills the view through SetDialogValues, makes the close button go back
 * to the symbol upgrade dialog, wires the upgrade button and logs a view event. An upgrade runs
 * SetDialogValues again so every figure follows the new level, then updates the reels of an hourly
 * bonus machine if one is in the scene. Payouts scale by the multiplier in config.SymbolLevels at
 * the symbol's current level, read from the resource keyed by machine name plus symbol name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SymbolInfoDialog : DialogView 
{
	public tk2dUIItem BuyButton;
    public tk2dUIItem CloseButton;
    public tk2dUIItem InfoButton;
    public tk2dUIItem BackButton;
    public tk2dUIItem UpgradeButton;
    public GameObject PriceSection;
    public tk2dTextMesh SymbolLevel;
    public tk2dTextMesh UpgradeCost;
    public tk2dTextMesh FullyUpgraded;
    public tk2dTextMesh NotEnough;
    public tk2dTextMesh UpgradeResource;
    public tk2dTextMesh Counts;
    public tk2dTextMesh DotDotDot;
    public tk2dTextMesh Pays;
    public List<string> NonCreditSymbols;

    public tk2dSprite SymbolImage;
	
	void Awake()
    {
		if (InfoButton != null)
        {
            InfoButton.OnClick += new Action(InfoButton_OnClick);
        }
	}

    private void InfoButton_OnClick()
    {
    }

    private void BackButton_OnClick()
    {
    }

    private void UpgradeButton_OnClick()
    {
    }

    public void Init(Engine.Symbol symbol, tk2dSpriteCollectionData artset, Engine.SlotConfig config)
    {
        SetDialogValues(symbol, config, artset);

        // Closing does more than close: it reopens the upgrade dialog listing all symbols.
        this.CloseButton.OnClick += new System.Action(() =>
        {
            ShowSymbolUpgradeDialog(config, artset);
        });

        UpgradeButton.OnClick += new Action(() =>
        {
            UpgradeSymbol(symbol, config, artset);
        });
        // Logs the symbol and its raw stored count, which is one less than the level shown.
        StatsManager.Instance.LogEvent(
            "symbolInfoDialogView",
            new Dictionary<string, object>() {
                    { "symbol", symbol.Name },
                    { "symbol_level", UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count}
                },
            false,
            0L,
            true
        );
    }

    protected void ShowSymbolUpgradeDialog(Engine.SlotConfig config, tk2dSpriteCollectionData artset)
    {
        UILogic UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
        var symbolUpgrade = UI.DialogManager.CreateDialog<SymbolUpgradeDialog>("SymbolUpgradeDialog");
        if (symbolUpgrade != null)
        {
            symbolUpgrade.Init(config, artset);
            // Set before queuing so the upgrade dialog appears without animating in.
            symbolUpgrade.animateIn = false;
            UI.DialogManager.Queue(symbolUpgrade);
        }

        // This dialog closes once the upgrade dialog is queued.
        this.Close();
    }

    protected void UpgradeSymbol(Engine.Symbol symbol, Engine.SlotConfig config, tk2dSpriteCollectionData artset)
    {
        if (UserManager.Instance.CanUpgradeSymbol(symbol, config))
        {
            UserManager.Instance.UpgradeSymbol(symbol, config, "SymbolInfoDialog");
            SetDialogValues(symbol, config, artset);
            var machine = UnityEngine.Object.FindObjectOfType<HourlyBonusMachineRoot>();
            if (machine != null)
            {
                foreach (var reel in machine.MainMachineView.Reels)
                {
                    (reel as UpgradeableReelView).UpdateSymbols();
                }
            }
        }
    }

    private void SetDialogValues(Engine.Symbol symbol, Engine.SlotConfig config, tk2dSpriteCollectionData artset)
    {
        if (UpgradeResource != null)
        {
            // The balance comes from the fixed "UpgradeTokens" resource.
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
        }

        // The three text columns restart from empty, so calling this again after an upgrade does
        // not append a second table.
        Counts.text = string.Empty;
        DotDotDot.text = string.Empty;
        Pays.text = string.Empty;
        
        foreach (var payout in config.Payouts) {
			// Only this symbol's payouts with counts up to 16 are listed, one row per payout in
			// config order.
			if(payout.Symbol == symbol && payout.Count < 17)
			{
				Counts.text += payout.Count.ToString();
                DotDotDot.text += "..................";
                if (payout.RewardType == "Credits")
                {
                    // Credit payouts scale by amount, current bet and level multiplier: amount 5,
                    // bet 100 and multiplier 1.5 show 750.
                    Pays.text += Util.CreditFormat(payout.Amount * UserManager.Instance.User.BetAmount * config.SymbolLevels[symbol.Name][(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count]);
                }
                else
                {
                    // Other reward types ignore the bet and round up: amount 5 with multiplier 1.5
                    // gives 7.5, shown as 8.
                    Pays.text += Util.CreditFormat(Mathf.Ceil((float)(payout.Amount * config.SymbolLevels[symbol.Name][(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count])));
                }
                // A count of 16 shows as "16+" and adds no newline to any column.
                if (payout.Count == 16)
                {
                    Counts.text += "+";
                }
                else
                {
                        DotDotDot.text += "\n";
                        Counts.text += "\n";
                        Pays.text += "\n";
				}
			}
		}

        FullyUpgraded.gameObject.SetActive(false);
        // When no upgrade is possible, the message depends on whether the level has reached the
        // end of the cost list.
        if (UserManager.Instance.CanUpgradeSymbol(symbol, config, false))
        {
            UpgradeButton.gameObject.SetActive(true);
        }
        else
        {
            UpgradeButton.gameObject.SetActive(false);
            if (UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count + 1 >= config.SymbolUpgradeCosts.Count)
            {
                // At the top level the price section hides and the fully-upgraded text replaces
                // the not-enough text.
                PriceSection.SetActive(false);
                FullyUpgraded.gameObject.SetActive(true);
                NotEnough.gameObject.SetActive(false);
            }
            else
            {
                NotEnough.gameObject.SetActive(true);
                FullyUpgraded.gameObject.SetActive(false);
            }
        }

        UserManager.Instance.SetUpgradedSymbolAsset(symbol, SymbolImage, artset, config.Name);
        // Shown level is the stored count plus one.
        SymbolLevel.text = "Level " + (UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count + 1).ToString();
        // At the top level the count is the last index of SymbolUpgradeCosts (count 3 of 4 costs),
        // so this lookup stays in range while the price is hidden.
        int cost = config.SymbolUpgradeCosts[(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count];
        UpgradeCost.text = cost.ToString();
    }
}
