/*
 * Lists every symbol of a slot machine with its upgrade controls and the player's token balance.
 * Init puts one SymbolContainer prefab under each slot that has a matching symbol, hooks each
 * container's upgrade button to refresh the whole dialog, shows the UpgradeTokens count and logs
 * each symbol's level. Reset finds each container as the first child of its slot, so it relies on
 * Init having created them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SymbolUpgradeDialog : DialogView 
{
	public tk2dUIItem BuyButton;
    public tk2dUIItem CloseButton;
    public tk2dUIItem InfoButton;
    public tk2dTextMesh UpgradeResource;
    public Transform[] Containers;
    public GameObject SymbolContainerPrefab;
	
	void Awake()
    {
		if (CloseButton != null)
        {
            CloseButton.OnClick += new Action(CloseButton_OnClick);
        }
        if (InfoButton != null)
        {
            InfoButton.OnClick += new Action(this.InfoButton_OnClick);
        }
	}

    private void CloseButton_OnClick()
    {
        this.Close();
    }

    private void InfoButton_OnClick()
    {
    }

    public void Init(Engine.SlotConfig config, tk2dSpriteCollectionData artset)
    {
        List<Engine.Symbol> symbols = config.Symbols;

        // Slots beyond the symbol count stay empty; symbols beyond the slot count get no
        // container.
        for (int containerIndex = 0; containerIndex < Containers.Length; containerIndex++)
        {
            if (containerIndex < symbols.Count)
            {
                GameObject symbolContainerInstance = Util.InstantiateOnParent(SymbolContainerPrefab, Containers[containerIndex]);
                var symbolContainer = symbolContainerInstance.GetComponent<SymbolContainer>();
                if (symbolContainer != null)
                {
                    symbolContainer.Init(symbols[containerIndex], artset, config, this);
                    // Subscribed after the handler added in the container's Init, so the upgrade
                    // runs first and then every container and the token count redraw.
                    symbolContainer.UpgradeButton.OnClick += new System.Action(() => 
                    {
                        Reset(config, artset);
                    });
                }
            }
        }

        if (UpgradeResource != null)
        {
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
        }

        var properties = new Dictionary<string, object>();
        foreach (var symbol in symbols)
        {
            // Example: machine "M" and symbol "A" log level_A with the count of resource "MA".
            properties["level_" + symbol.Name] = UserManager.Instance.User.GetResource(config.Name + symbol.Name).Count;
        }

        StatsManager.Instance.LogEvent(
            "upgradeDialogView",
            properties,
            false,
            0L,
            true
        );
    }

    protected void Reset(Engine.SlotConfig config, tk2dSpriteCollectionData artset)
    {
        List<Engine.Symbol> symbols = config.Symbols;
        
        for (int containerIndex = 0; containerIndex < Containers.Length; containerIndex++)
        {
            if (containerIndex < symbols.Count)
            {
                // GetChild(0) takes the container that Init created as the slot's first child.
                var symbolContainer = Containers[containerIndex].GetChild(0).GetComponent<SymbolContainer>();
                if (symbolContainer != null)
                {
                    symbolContainer.Reset(symbols[containerIndex], artset, config);
                }
            }
        }

        if (UpgradeResource != null)
        {
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
        }
    }
}
