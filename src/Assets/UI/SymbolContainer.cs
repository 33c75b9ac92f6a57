/*
 * Shows one slot symbol's upgrade level, next upgrade cost and art inside the upgrade dialog, and
 * handles its upgrade and info buttons. The level comes from a user resource keyed by machine name
 * plus symbol name; the shown level is that count plus one, and the same count indexes
 * config.SymbolUpgradeCosts. Init wires the buttons and calls Reset, which the owning dialog also
 * calls to redraw after an upgrade. An upgrade goes through UserManager, then every reel of an
 * hourly bonus machine in the scene updates its symbols.
 */
using UnityEngine;

public class SymbolContainer : MonoBehaviour 
{
	public tk2dSprite SymbolPic;
    public tk2dTextMesh SymbolLevel;
    public tk2dTextMesh UpgradeCost;
    public tk2dSprite UpgradeIcon;
    public tk2dUIItem UpgradeButton;
    public tk2dUIItem InfoButton;
    public tk2dUIItem InfoButton2;

	public void Init(Engine.Symbol symbol, tk2dSpriteCollectionData artset, Engine.SlotConfig config, DialogView dialog)
    {
        string machine = config.Name;
        // Buttons are wired only when the config has a name, since the resource key and art lookup
        // depend on it.
        if (machine != null)
		{
			UpgradeButton.OnClick += new System.Action(() => 
			{
                UpgradeSymbol(symbol, config, artset);
			});
            InfoButton.OnClick += new System.Action(() =>
            {
                ShowSymbolInfoDialog(symbol, artset, config, dialog);
            });
            InfoButton2.OnClick += new System.Action(() =>
            {
                ShowSymbolInfoDialog(symbol, artset, config, dialog);
            });
		}

        Reset(symbol, artset, config);
    }

    protected void UpgradeSymbol(Engine.Symbol symbol, Engine.SlotConfig config, tk2dSpriteCollectionData artset)
    {
        if (UserManager.Instance.CanUpgradeSymbol(symbol, config))
        {
            UserManager.Instance.UpgradeSymbol(symbol, config, "SymbolUpgradeDialog");
            // The stored count starts at 0 for level 1, so a count of 2 shows level 3.
            SymbolLevel.text = (UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count + 1).ToString();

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

    protected void ShowSymbolInfoDialog(Engine.Symbol symbol, tk2dSpriteCollectionData artset, Engine.SlotConfig config, DialogView dialog)
    {
        UILogic UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
        var symbolInfo = UI.DialogManager.CreateDialog<SymbolInfoDialog>("SymbolInfoDialog");
        if (symbolInfo != null)
        {
            symbolInfo.Init(symbol, artset, config);
            UI.DialogManager.Queue(symbolInfo);
        }
        // The dialog holding this container closes as the info dialog is queued.
        dialog.Close();
    }

    public void Reset(Engine.Symbol symbol, tk2dSpriteCollectionData artset, Engine.SlotConfig config)
    {
        string machine = config.Name;
        if (UpgradeCost != null)
        {
            // The current count indexes the cost list, so a count of 0 shows the cost of the first
            // upgrade.
            UpgradeCost.text = config.SymbolUpgradeCosts[(int)UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count].ToString();
        }
        if (SymbolPic != null && artset != null && machine != null)
        {
            UserManager.Instance.SetUpgradedSymbolAsset(symbol, SymbolPic, artset, machine);
        }
        if (SymbolLevel != null)
        {
            SymbolLevel.text = (UserManager.Instance.User.GetResource(machine + symbol.Name).Count + 1).ToString();
        }
        if (machine != null)
        {
            // The upgrade button and the second info button swap, so exactly one of them shows.
            if (UserManager.Instance.CanUpgradeSymbol(symbol, config, false))
            {
                UpgradeButton.gameObject.SetActive(true);
                InfoButton2.gameObject.SetActive(false);
            }
            else
            {
                UpgradeButton.gameObject.SetActive(false);
                InfoButton2.gameObject.SetActive(true);
            }
        }
        // At the last level the cost and icon hide: with 4 costs, a count of 3 gives level 4, and
        // 4 >= 4.
        if (UserManager.Instance.User.GetResource(machine + symbol.Name).Count + 1 >= config.SymbolUpgradeCosts.Count)
        {
            UpgradeCost.gameObject.SetActive(false);
            UpgradeIcon.gameObject.SetActive(false);
        }
    }
}
