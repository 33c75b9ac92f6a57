/*
 * Runs a short timed bonus session on a reel machine. Pressing spin while the daily bonus can be
 * collected starts a coroutine that plays optional VFX and then opens a 30-second session. Update
 * shows the spin button or the locked cover each frame and counts the session timer down; when it
 * expires, a stats dialog is marked as pending. Once the last machine stops animating, Update logs
 * the session totals and shows that dialog. Between those steps, LogSpinStat adds each win, scaled
 * by the symbol's level multiplier, into Results; the next session start clears Results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class HourlyBonusMachineRoot : SimpleMachineRoot
{
    /// <summary>
    /// True from StartBonusSession until the session timer finishes.
    /// </summary>
    protected bool BonusSessionActive;
    /// <summary>
    /// Set when the session timer expires and cleared once the stats dialog is shown. While set,
    /// spin presses still reach OnSpin so a running animation can be skipped, but no new spin
    /// starts.
    /// </summary>
    protected bool PendingStatsDialog;

    private HourlyMachineSpecificUI MachineUI;
    public AudioSource ActiveSessionAudio;
    public GameObject StartSessionVFX;
    /// <summary>
    /// True while StartPreBonusAnimation runs; it blocks a second start and the symbol upgrade
    /// dialog.
    /// </summary>
    protected bool StartSessionVFXActive;
    public GameObject LockedCover;
    public CountdownTimer SessionTimer; // a timer to figure out when to show this machine
    
    public tk2dUIItem SymbolUpgradeButton;

    /// <summary>
    /// Session winnings keyed by symbol name, plus "win_total" once the session ends.
    /// </summary>
    protected Dictionary<string, double> Results;

    public override void Start()
    {
        base.Start();

        if (UI.CurrentSlotMachineUI != null)
        {
            MachineUI = (UI.CurrentSlotMachineUI as HourlyMachineSpecificUI);

            if (SymbolUpgradeButton != null)
            {
                SymbolUpgradeButton.OnClick += delegate
                {
                    if (!BonusSessionActive && !StartSessionVFXActive) 
                    {
                        ShowSymbolUpgradeDialog();                        
                    }
                };
            }

            if (MachineUI.UnlockBonusSessionButton != null)
            {
                MachineUI.UnlockBonusSessionButton.OnClick += ShowPurchaseSessionDialog;
            }

            // Puts the session timer's end at the current time, so it starts already expired.
            MachineUI.SessionTimer.SetEnd(System.DateTime.UtcNow);
        }
        
        BonusSessionActive = false;
        StartSessionVFXActive = false;

        Results = new Dictionary<string, double>();

        // Spins are free and the bet is fixed at 100; LogSpinStat multiplies credit payouts by
        // this bet.
        Logic.FreeSpin = true;
        User.BetAmount = 100;
    }

    void Update()
    {
        // The spin button is shown during a session, while the stats dialog is pending, or when
        // the daily bonus can be collected; otherwise the locked cover is shown.
        ShowSpinButton(BonusSessionActive || PendingStatsDialog || UI.CanCollectDailyBonus());

        if (BonusSessionActive)
        {
            bool timerFinished = MachineUI.SessionTimer.UpdateTimer();
            if (timerFinished)
            {
                BonusSessionActive = false;
                PendingStatsDialog = true;
                MachineUI.SessionTimer.Text.color = Color.white;
            }
            else
            {
                // Reads the seconds part of the remaining TimeSpan, so in a 30-second session the
                // text turns red for the last 9 seconds.
                if (MachineUI.SessionTimer.GetTimeRemaining().Seconds < 10)
                {
                    MachineUI.SessionTimer.Text.color = Color.red;
                }
            }
        }
                
        // Waits for the last machine to stop animating so the final spin's win is in the totals.
        if (PendingStatsDialog && !LastMachineIsAnimating())
        {
            PendingStatsDialog = false;
            var dict = new Dictionary<string, object>();
            // The total is parsed from the on-screen win text, not summed from Results.
            dict["win_total"] = double.Parse(FindObjectOfType<HourlyMachineSpecificUI>().WinDisplay.text);
            foreach (var symbol in Logic.Config.Symbols)
            {
                // Logs each symbol's current upgrade level alongside its session winnings.
                dict["level_" + symbol.Name] = UserManager.Instance.User.GetResource(Logic.Config.Name + symbol.Name).Count;
            }
            foreach (var key in Results.Keys)
            {
                dict["win_" + key] = Results[key];
            }
            // Added to Results after the logging dictionary is built, so the stats dialog also
            // sees the total.
            Results["win_total"] = double.Parse(FindObjectOfType<HourlyMachineSpecificUI>().WinDisplay.text);

            ShowSpinStatsDialog();
            StatsManager.Instance.LogEvent("hourlyBonusComplete", dict, false, 0, true, 0); 
            IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
        }
    }

    protected override void OnBetChanged(double previousBet, double newBet, bool canDecrease, bool canIncrease)
    { }

    /// <summary>
    /// When the button is hidden, this runs every frame: it clears the session text and points
    /// SessionTimer at LastCollection (converted to UTC) plus DailyBonusMinuteDuration minutes. For
    /// example, with a 60-minute duration the countdown ends an hour after the last collection.
    /// </summary>
    void ShowSpinButton(bool show)
    {
        if (LockedCover != null)
        {
            LockedCover.SetActive(!show);
        }

        if (MachineUI.SpinButton != null)
        {
            MachineUI.SpinButton.gameObject.SetActive(show);
        }

        if (MachineUI.UnlockBonusSessionButton != null)
        {
            MachineUI.UnlockBonusSessionButton.gameObject.SetActive(!show);
        }

        if (!show)
        {
            MachineUI.SessionTimer.Text.text = string.Empty;

            var user = UserManager.Instance.User;
            var euro = Util.ConvertToUTC(user.LastCollection);
            var duration = TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
            var endTime = euro + duration;
            SessionTimer.SetEnd(endTime);
            SessionTimer.UpdateTimer();

            MainMachineView.FlushBackgroundQueue();
        }
    }

    protected override void OnSpin()
    {
        var mv = GetMachineViewForMachine(Logic.CurrentMachine);

        // Checked in this order: a running animation is skipped first, then a view that can't
        // spin, and only then does a pending stats dialog block a new spin.
        if (LastMachineIsAnimating())
        {
            GetMachineViewForMachine(LastSpinResult.PreviousMachine).TrySkip();
            return;
        }
        else if (!mv.CanSpin())
        {
            mv.TrySkip();
            return;
        }
        else if (PendingStatsDialog)
        {
            return;
        }

        UI.CurrentSlotMachineUI.SpinBetDoober(5);

        LastSpinResult = Logic.Spin();
        LogSpinStat();

        LastSpinResult.CurrentView = mv;
        mv.DoSpin(LastSpinResult);
    }

    /// <summary>
    /// The multiplier comes from SymbolLevels at the user's level count for that symbol, capped at
    /// the last entry. With levels [1, 1.5, 2], a count of 5 gives 2. A credit win of 3 at level 1
    /// adds 3 × 100 × 1.5 = 450. Other reward types add Amount × mult and are also reported as
    /// resource inflow.
    /// </summary>
    private void LogSpinStat()
    {
        foreach (var w in LastSpinResult.Spin.Result.Winnings)
        {
            var symbolName = w.Payout.Symbol.Name;
            var count = (int)UserManager.Instance.User.GetResource(this.MachineName + symbolName).Count;

            var mults = Logic.Config.SymbolLevels;
            var mult = 1d;
            if (mults.ContainsKey(symbolName))
            {
                var multList = mults[symbolName];
                if (count < multList.Count)
                {
                    mult = multList[count];
                }
                else
                {
                    mult = multList[multList.Count - 1];
                }
            }

            if (Results.ContainsKey(symbolName))
            {
                if (w.Payout.RewardType == "Credits")
                {
                    Results[symbolName] += w.Payout.Amount * User.BetAmount * mult;
                }
                else
                {
                    Results[symbolName] += w.Payout.Amount * mult;
                    StatsManager.Instance.AppendHeartbeatStatsData("Inflow_Resources" + w.Payout.RewardType, MachineName, w.Payout.Amount * mult);
                }
            }
            else
            {
                if (w.Payout.RewardType == "Credits")
                {
                    Results[symbolName] = w.Payout.Amount * User.BetAmount * mult;
                }
                else
                {
                    Results[symbolName] = w.Payout.Amount * mult;
                    StatsManager.Instance.AppendHeartbeatStatsData("Inflow_Resources" + w.Payout.RewardType, MachineName, w.Payout.Amount * mult);
                }
            }
        }
    }

    /// <summary>
    /// Outside a session, a press starts the pre-bonus coroutine only if the bonus can be collected
    /// and the coroutine is not already running.
    /// </summary>
    protected override void UISpin_Down()
    {
        if (BonusSessionActive || PendingStatsDialog)
        {
            OnSpin();
        }
        else if (UI.CanCollectDailyBonus() && !StartSessionVFXActive)
        {
            StartCoroutine("StartPreBonusAnimation");
        }
    }

    protected void ShowPurchaseSessionDialog()
    {
        if (PendingStatsDialog)
        {
            return;
        }
        
        // Declared before the lambda is assigned so the lambda can pass itself to Init as the last
        // argument.
        Action showEnergySpendDialog = null;
        showEnergySpendDialog = () =>
        {
            var dialog = UI.DialogManager.CreateDialog<SpendEnergyDialog>("SpendEnergyDialog");
            if (dialog != null)
            {
                // The energy cost is double MissionUtil.CurrentEnergyCost; confirming grants one
                // HourlyBonusSession and raises the cost for next time.
                dialog.Init(MissionUtil.CurrentEnergyCost * 2, "purchaseBonusSessionDialog", "Spin Again?",
                    "Get another 30 second session\n on the hourly bonus machine?", "Purchase {0} Energy to unlock\nan additional 30 second session?",
                    () =>
                    {
                        UserManager.Instance.User.SetResource("HourlyBonusSession", 1);
                        MissionUtil.IncrementCurrentEnergyCost();
                    }, showEnergySpendDialog);
                UI.DialogManager.Queue(dialog, false);
            }
        };

        showEnergySpendDialog();      
    }

    /// <summary>
    /// Clears last session's results and win display. With VFX, the session starts after 3 seconds
    /// and the effect is destroyed half a second later. Without VFX, the session starts after one
    /// frame.
    /// </summary>
    IEnumerator StartPreBonusAnimation()
    {
        StartSessionVFXActive = true;
        Results.Clear();

        MachineUI.Win = 0;
        MachineUI.SessionTimer.Text.text = "30:00"; 

        if (StartSessionVFX != null)
        {
            var vfx = (GameObject)Instantiate(StartSessionVFX);
            if (ActiveSessionAudio != null)
            {
                ActiveSessionAudio.Play();                    
            }

            yield return new WaitForSeconds(3.0f);
            StartBonusSession();
            yield return new WaitForSeconds(.5f);
            Destroy(vfx);
        }
        else
        {
            yield return null;
            StartBonusSession();
        }

        StartSessionVFXActive = false;
    }

    /// <summary>
    /// Ends the session 30 seconds from now on the UTC timer, and moves LastCollection to local
    /// time plus 30 seconds, which ShowSpinButton then uses as the base of the next countdown.
    /// </summary>
    protected void StartBonusSession()
    {
        UserManager.Instance.User.SetResource("HourlyBonusSession", 0);
        MachineUI.SessionTimer.SetEnd(System.DateTime.UtcNow.AddSeconds(30));
        UserManager.Instance.User.LastCollection = System.DateTime.Now.AddSeconds(30.0);
        BonusSessionActive = true;
        var dict = new Dictionary<string, object>();
        foreach (var symbol in Logic.Config.Symbols)
        {
            dict["level_" + symbol.Name] = UserManager.Instance.User.GetResource(Logic.Config.Name + symbol.Name).Count;
        }        
        StatsManager.Instance.LogEvent("hourlyBonusStart", dict, false, 0, true, 0);   
    }

    protected void ShowSymbolUpgradeDialog()
    {
        var dialog = UI.DialogManager.CreateDialog<SymbolUpgradeDialog>("SymbolUpgradeDialog");
        if (dialog != null)
        {
            // Takes the sprite collection from the first symbol view of reel 0, so that reel must
            // hold at least one symbol view.
            var reel = MainMachineView.Reels[0];
            var symbols = reel.GetSymbolViews();
            dialog.Init(Logic.Config, symbols[0].Sprite.Collection);
            UI.DialogManager.Queue(dialog, false);
        }
    }

    protected void ShowSpinStatsDialog()
    {
        var dialog = UI.DialogManager.CreateDialog<SpinStatsDialog>("SpinStatsDialog");
        if (dialog != null)
        {
            var reel = MainMachineView.Reels[0];
            var symbols = reel.GetSymbolViews();
            dialog.Init(Logic.Config, Results, symbols[0].Sprite.Collection);
            UI.DialogManager.Queue(dialog, false);
        }
    }

}
