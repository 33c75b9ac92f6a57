/*
 * Shows a confirm dialog for spending a configured resource (its own text calls it Energy) on an
 * unlock, and carries out the spend on the buy button. Init must run first: it stores the cost,
 * stat key and both callbacks, and picks eligible or ineligible text by comparing the balance with
 * the cost. The buy handler reads the balance again, so the outcome follows the balance at click
 * time. With enough it deducts, records the outflow, runs the unlock callback and refreshes the
 * machine UI; otherwise it logs the shortfall and opens the purchase page. The dialog closes in
 * every branch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class SpendEnergyDialog : DialogView 
{
	public tk2dUIItem BuyButton;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh Title;
    public tk2dTextMesh Body;
    public tk2dTextMesh ButtonText;
    /// <summary>
    /// Cost in resource units set by Init; compared with the balance both in Init and again on
    /// click.
    /// </summary>
    private double m_unlockCost;
    private string m_statKey;
    /// <summary>
    /// Runs only after a successful deduction; may be null.
    /// </summary>
    private Action m_onUnlock;
    /// <summary>
    /// Not run here; handed to the purchase dialog when the balance is short.
    /// </summary>
    private Action m_onPurchaseComplete;

	void Awake()
    {
		if (CloseButton != null)
        {
            CloseButton.OnClick += new Action(CloseButton_OnClick);
        }
        if (BuyButton != null)
        {
            BuyButton.OnClick += new Action(BuyButton_OnClick);
        }
	}

    private void CloseButton_OnClick()
    {
        this.Close();
    }

    private void BuyButton_OnClick()
    {
        // Without a resource config there is nothing to spend, so the dialog just closes.
        var rc = PlatformConstants.GetConfig<ResourceConfig>();
        if (rc == null)
        {
            this.Close();
            return;
        }

        UILogic UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
        var hr = UserManager.Instance.User.GetResource(rc.ResourceName);
        // An equal balance is enough: with 5 held and a cost of 5 the spend goes through and
        // leaves 0.
        if (hr.Count >= m_unlockCost)
        {
            UserManager.Instance.User.SetResource(rc.ResourceName, hr.Count - m_unlockCost);
            UserManager.Instance.User.Stats.TrackGenericOutflow(rc.ResourceName, m_statKey, m_unlockCost);
            if (m_onUnlock != null)
            {
                m_onUnlock();
            }
            if (UI != null)
            {
                var ui = UI.CurrentSlotMachineUI;
                // The refresh depends on which machine-specific UI is active; other UI types get
                // none.
                if (ui is HourlyMachineSpecificUI)
                {
                    var hui = ui as HourlyMachineSpecificUI;
                    hui.UpdateResources();
                }
                else if (ui is MissionMachineSpecificUI)
                {
                    var mui = ui as MissionMachineSpecificUI;
                    // Mission UI receives the balance read back after the deduction.
                    mui.Energy = UserManager.Instance.User.GetResource(rc.ResourceName).Count;
                }
            }
        }
        else
        {
            StatsManager.Instance.LogEvent("outOfEnergy",
                    new Dictionary<string, object> { 
                                        { "current_wallet", hr.Count },
                                        { "attempted_spend_amount", m_unlockCost }
                                    }
                );
            if (UI != null)
            {
                // The page to open comes from the resource config, and the callback fires once a
                // purchase completes.
                UI.ShowPurchaseDialog(m_statKey, "", m_onPurchaseComplete, page: rc.PurchasePageName);
            }
        }
        this.Close();
    }
	
	public void Init(double unlockCost, string statKey, string eligibleTitle, string eligibleBody, string ineligibleBody, Action onUnlock, Action onPurchaseComplete)
    {
        m_unlockCost = unlockCost;
        m_statKey = statKey;
        m_onUnlock = onUnlock;
        m_onPurchaseComplete = onPurchaseComplete;
        var rc = PlatformConstants.GetConfig<ResourceConfig>();
        var hr = UserManager.Instance.User.GetResource(rc.ResourceName);
        // The eligible branch shows the cost on the button; the ineligible one feeds it to
        // ineligibleBody through String.Format, so a {0} placeholder there receives the cost.
        if (hr.Count >= m_unlockCost)
        {
            if (Title != null)
            {
                Title.text = eligibleTitle;
            }
            if (Body != null)
            {
                Body.text = eligibleBody;
            }
            if (ButtonText != null)
            {
                ButtonText.text = m_unlockCost.ToString();
            }
        }
        else
        {
            if (Title != null)
            {
                Title.text = "Not enough Energy!";
            }
            if (Body != null)
            {
                Body.text = String.Format(ineligibleBody, m_unlockCost);
            }
            if (ButtonText != null)
            {
                ButtonText.text = "Buy";
            }
        }
	}
}
