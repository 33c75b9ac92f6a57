/*
 * Lets the player pick either the progressive machine's minimum bet or the first bet in their bet
 * list. ShouldShowBetSelect decides whether the dialog is needed. Init needs a progressive config
 * for the machine, looks it up, wires both buttons on press-down, logs, and labels each button
 * with its amount. Either choice logs, applies the bet through HandleBetPress, which closes the
 * dialog, and then shows a green or red toaster. While open, Update refreshes the grand jackpot
 * text every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleProgressiveBetDialog : DialogView
{
    public tk2dUIItem QualifyingBtn;
    public tk2dUIItem NonQualifyingBtn;
    public tk2dTextMesh GrandJackpotText;

    private double m_qualifyingBetAmount;
    private double m_nonQualifyingBetAmount;
    private string m_machineName;
    private BaseMachineSpecificUI m_machineUI;
    private Engine.ProgressiveJackpotConfig m_machineProgressiveJackpotConfig;
    
    public void Init(Engine.SlotConfig slotConfig, BaseMachineSpecificUI machineUI)
    {
        m_machineName = slotConfig.Name;
        m_machineUI = machineUI;
        m_machineProgressiveJackpotConfig = Engine.GameConfig.Instance.GetProgressiveConfigForMachine(m_machineName);

        QualifyingBtn.OnDown += QualifyingButonClicked;
        NonQualifyingBtn.OnDown += NonQualifyingClicked;

        StatsManager.Instance.LogEvent("ProgressiveBetSelectDialogView", new Dictionary<string, object> {{"Machine", m_machineName}});

        List<Engine.Bet> betData = Util.GetBets(UserManager.Instance.User.Level.LevelNum, slotConfig);
        // The non-qualifying amount is the first entry of the bet list for the user's current
        // level.
        m_nonQualifyingBetAmount = betData[0].BetAmount;
        // This dereferences the progressive config, so Init needs a machine that has one;
        // ShouldShowBetSelect returns false when it does not.
        m_qualifyingBetAmount = m_machineProgressiveJackpotConfig.MinBet;

        QualifyingBtn.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0:n0}", m_qualifyingBetAmount);
        NonQualifyingBtn.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0:n0}", m_nonQualifyingBetAmount);
    }

    private void QualifyingButonClicked()
    {
        StatsManager.Instance.LogEvent("ProgressiveBetSelectDialog", new Dictionary<string, object> { { "QualifyingBet", true }, { "Machine", m_machineName }, { "Amount", m_qualifyingBetAmount } });

        HandleBetPress(m_qualifyingBetAmount);
        
        m_machineUI.ShowGreenProgressiveToaster();
    }

    private void NonQualifyingClicked()
    {
        StatsManager.Instance.LogEvent("ProgressiveBetSelectDialog", new Dictionary<string, object> { { "QualifyingBet", false }, { "Machine", m_machineName }, { "Amount", m_qualifyingBetAmount } });

        HandleBetPress(m_nonQualifyingBetAmount);
        
        m_machineUI.ShowRedProgressiveToaster(m_qualifyingBetAmount);
    }

    /// <summary>
    /// The bet is written to the user, then to the machine UI, then the progressive display is
    /// refreshed, and the dialog closes last.
    /// </summary>
    private void HandleBetPress(double num)
    {
        UserManager.Instance.SetBet(num);        
        m_machineUI.Bet = num;
        m_machineUI.ModifyProgressiveUI(true);

        Close();
    }

    void Update()
    {
        // Update does nothing until Init has set the machine name, or when no jackpot text is
        // attached.
        if (GrandJackpotText == null || m_machineName == null)
        {
            return;
        }

        // The jackpot is shown with two decimals, and only when the config has a positive grand
        // cap; otherwise the text is left unchanged.
        if (m_machineProgressiveJackpotConfig.GrandJackpotCap > 0)
        {
            GrandJackpotText.text = string.Format("{0:n2}", UserManager.Instance.User.GetJackpot(m_machineName, "GrandJackpot"));
        }
    }

    public static bool ShouldShowBetSelect(Engine.SlotConfig slotConfig)
    {
        Engine.ProgressiveJackpotConfig progConf = Engine.GameConfig.Instance.GetProgressiveConfigForMachine(slotConfig.Name);
        if (progConf == null)
        {
            return false;
        }

        double betAmount = UserManager.Instance.GetDefaultBet(slotConfig);
        // The comparison is strict, so a default bet equal to MinBet does not show the dialog.
        return betAmount < progConf.MinBet;
    }
}
