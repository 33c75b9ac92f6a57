using System.Collections;
using Engine;

public class ShowReplayWinOperation : MachineViewOperation
{
    public ShowReplayWinOperation(SimpleMachineView view, bool isReplay = false, int replayCount = 0)
        : base(view)
    {
        Skippable = true;
        IsReplay = isReplay;
        TotalReplays = replayCount;
    }

    public bool Instant { get; set; }
    public bool IsReplay { get; set; }
    public int TotalReplays { get; set; }

    protected override IEnumerator Process()
    {
        var UI = View.Root.UI;

        // Play a win sound based upon our current win totals 
        double creditSum = View.LastSpinResult.Spin.GetCreditsAwarded();
        double betAmount = View.LastSpinResult.Spin.BetAmount;
        double winRatio = 0;
        if (betAmount > 0)
        {
            winRatio = creditSum/betAmount;
        }

        PlayWinSound(winRatio);

        // Update the big win amounts appropriately
        if (View.Machine.Config.StickyWinningReset)
        {
            // Reset winnings
            UI.CurrentSlotMachineUI.UpdateWin(0, false, true);

            // Animate our new value
            UI.CurrentSlotMachineUI.UpdateWin(creditSum, false, Instant);
        }
        else if (IsReplay)
        {
            double amount = creditSum / (TotalReplays + 1);
            
            if (amount <= creditSum)
            {
                ((ClassicMachineSpecificUI)UI.CurrentSlotMachineUI).UpdateWinManual(amount, true, false, 2);
            }
        }
        else
        {
            UI.CurrentSlotMachineUI.UpdateWin(creditSum, IsWinDelta(), Instant);
        }

        View.CurrentWinDisplay++;


        yield break;
    }

    protected override void OnSkippedOrCompleted()
    {
        // We if were skipped make sure our win displayed fully - this ensures cases where we haven't gone fully through
        // our win process don't cause inconsistency in the win rollover display
        if (WasSkipped)
        {
            View.Root.UI.CurrentSlotMachineUI.UpdateWin(View.LastSpinResult.Spin.GetCreditsAwarded(), IsWinDelta(), true);

            View.CurrentWinDisplay++;
        }
    }

    private void PlayWinSound(double winRatio)
    {
        // Ignore losing spins
        if (winRatio == 0) { return; }

        // Ignore configs without a win sound
        if (View.Machine.Config == null || View.Machine.Config.WinSounds == null) { return; }

        // Check each win sound range, comparing it to our current win ratio
        foreach (WinSound winSound in View.Machine.Config.WinSounds)
        {
            if (winRatio >= winSound.MinWin && winRatio < winSound.MaxWin)
            {
                View.Root.Sound.Play(winSound.SoundName, true, false);
                break;
            }
        }
    }

    private bool IsWinDelta()
    {
        bool winIsDelta = false;

        bool hasLastLockedReel = false;
        LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(View.Machine.Config.Name, null);
        if (lockedReels.Length > 0)
        {
            foreach (LockedReelBuff lockedReel in lockedReels)
            {
                if (lockedReel != null && lockedReel.TurnsRemaining < lockedReel.TotalTurns - 1)
                {
                    hasLastLockedReel = true;
                }
            }
        }

        if (hasLastLockedReel || !View.LastSpinResult.IsPrimaryMachine)
        {
            winIsDelta = true;
        }

        return winIsDelta;
    }
}
