/*
 * Runs one spin of a reel machine view and then dims everything but the centre rows.
 * BuildSpinAndStopQueue pushes the operations for the spin in this sequence: tint, spin, wait,
 * wild burst, subscribe to reel stops, then either a hype sequence or a timed stop of all reels.
 * As each reel stops, its handler unhooks itself, clears the blur suffix and fades symbols outside
 * the centre band. OnShiftComplete later restores white tint inside that band. Init builds the
 * band mask once. The idle and spin objects swap in DoSpin and OnReelsStopped, and idle lights go
 * off on each spin and back on when the queue empties.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using Engine;
using System.Linq;

public class DeluxeMachine : SimpleMachineView
{
    public GameObject IdleInstance;
    public GameObject SpinInstance;
    public GameObject SymbolSlidingInstance;
    public GameObject View;
    /// <summary>
    /// Middle visible row, VisibleSymbolsPerReel / 2; for example 5 rows give row 2.
    /// </summary>
    private int CenterLineIndex { get; set; }
    /// <summary>
    /// Per reel and per visible row, true where a symbol should be faded, meaning outside the band
    /// of three rows around CenterLineIndex.
    /// </summary>
    private MachineMask CenterlineMask { get; set; }
    /// <summary>
    /// Post-incremented on every spin, so each SpinAllReelsOperation gets a different sound index.
    /// </summary>
    public int SpinSoundIndex { get; set; }

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        base.Init(machine, root);

        // Shows the idle object and hides the spin object before the first spin.
        ShowSpinInstance(false);

        MaskCenterLine(machine);
    }

    protected override void BuildSpinAndStopQueue(FeatureActionResult spin)
    {
        OperationQueue.Push(new TintReelsOperation(this, Color.white));
        OperationQueue.Push(new SpinAllReelsOperation(this, SpinReelsSpeed, 
            SpinAcceleration) 
        { 
            DisableSound = !spin.IsPrimaryMachine,
            SpinSoundIndex = SpinSoundIndex++,
            OnReelSpun = OnReelSpin 
        });

        OperationQueue.Push(new WaitOperation(Machine.Config.SpinTimeBeforeFirstStop, true));

        OperationQueue.Push(new ShowWildBurstOperation(this,
                spin.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is WildBurstDisplayMechanic) as WildBurstDisplayMechanic));

        // Handlers are attached only after the pre-stop wait. OnReelStopped removes itself, so
        // each reel fires it once per spin and subscriptions don't pile up across spins.
        OperationQueue.Push(new LambdaOperation(() =>
        {
            for (int i = 0; i < Reels.Count; i++)
            {
                Reels[i].OnReelStopped += OnReelStopped;
            }
        }));

        // Built up front only to read Show; when it is true, the hype operation takes the place of
        // StopAllReelsOperation, after the blur suffix is cleared and the tint is reset.
        var hypeOperation = new ShowHypeOperation(this);
        if (hypeOperation.Show)
        {
            OperationQueue.Push(new LambdaOperation(() =>
            {
                foreach (var r in Reels)
                {
                    r.SetSymbolImageSuffix(string.Empty);
                }
            }));

            OperationQueue.Push(new TintReelsOperation(this, Color.white));
            OperationQueue.Push(hypeOperation);
        }
        else
        {
            OperationQueue.Push(new StopAllReelsOperation(this, Machine.Config.SpinTimeBetweenEachStop)
            {
                StopCurve = ReelStopCurve,
                OnReelsStopped = OnReelsStopped
            });
        }
    }

    private void OnReelStopped(SimpleReelView reelView)
    {
        reelView.OnReelStopped -= OnReelStopped;

        // On spins with replays, the win highlight is refreshed as each reel lands, not only after
        // all reels stop.
        if (LastSpinResult.Spin.Result.ReplayCount > 0)
        {
            UpdateWinningHighlight();
        }

        FadeSymbolsNotInView(reelView);
    }

    private void FadeSymbolsNotInView(SimpleReelView reelView)
    {
        // Relies on reelView being one of Reels; the index selects its column in CenterlineMask
        // and PositionShifts.
        var reelIndex = Reels.IndexOf(reelView);

        Reels[reelIndex].SetSymbolImageSuffix(string.Empty);

        if (!Machine.Config.DisableDimming)
        {
            for (var i = 0; i < Machine.Config.VisibleSymbolsPerReel; i++)
            {
                // Fades rows outside the centre band; if this reel's position shift is non-zero,
                // every visible row is faded.
                if (CenterlineMask[reelIndex][i] || LastSpinResult.Spin.Result.PositionShifts[reelIndex] != 0)
                {
                    var symbol = reelView.GetSymbolAtIndex(i);

                    if (symbol != null)
                    {
                        // A multi-piece symbol is faded only if no winning symbol has its name and
                        // it has pieces on both sides; then every adjoining piece with the same
                        // name, up and down, is tinted together so the whole symbol dims as one.
                        if (reelView.IsSymbolMultiPieces(symbol.SymbolName))
                        {
                            var prevSymbol = symbol.Previous;
                            var nextSymbol = symbol.Next;
                            var isInWin = false;
                            foreach (var sp in WinningSymbolsWithPosition)
                            {
                                if (sp.Symbol.Name == symbol.SymbolName)
                                {
                                    isInWin = true;
                                    break;
                                }
                            }
                            if (!isInWin && prevSymbol != null && nextSymbol != null)
                            {
                                var symList = new List<SimpleSymbol>();
                                symList.Add(symbol);
                                var curSymbol = symbol.Next;
                                while (curSymbol != null && curSymbol.SymbolName == symbol.SymbolName)
                                {
                                    symList.Add(curSymbol);
                                    curSymbol = curSymbol.Next;
                                }

                                // The backward walk starts at Previous, so the starting piece is
                                // not added twice.
                                curSymbol = symbol.Previous;
                                while (curSymbol != null && curSymbol.SymbolName == symbol.SymbolName)
                                {
                                    symList.Add(curSymbol);
                                    curSymbol = curSymbol.Previous;
                                }

                                foreach (var s in symList)
                                {
                                    TintOverTime(s, new Color(FadeAmount, FadeAmount, FadeAmount), TintTweenTime);
                                }
                            }
                        }
                        else
                        {
                            TintOverTime(symbol, new Color(FadeAmount, FadeAmount, FadeAmount), TintTweenTime);
                        }
                    }
                }
            }

            // Index -1 and VisibleSymbolsPerReel are the rows just above and below the window;
            // they are faded whatever the mask says.
            var prevSym = reelView.GetSymbolAtIndex(-1);
            if (prevSym != null)
            {
                TintOverTime(prevSym, new Color(FadeAmount, FadeAmount, FadeAmount), TintTweenTime);
            }

            var lastSym = reelView.GetSymbolAtIndex(Machine.Config.VisibleSymbolsPerReel);
            if (lastSym != null)
            {
                TintOverTime(lastSym, new Color(FadeAmount, FadeAmount, FadeAmount), TintTweenTime);
            }
        }
    }

    /// <summary>
    /// Marks the three rows CenterLineIndex-1 to CenterLineIndex+1 on every reel, then stores the
    /// inverse. With 5 visible rows, rows 1 to 3 are marked and rows 0 and 4 end up faded. With 3
    /// visible rows, no row is faded unless the reel shifts.
    /// </summary>
    private void MaskCenterLine(ISlotMachine machine)
    {
        CenterlineMask = new MachineMask();
        var config = machine.Config;
        CenterLineIndex = config.VisibleSymbolsPerReel / 2;
        for (int i = 0; i < config.ReelCount; i++)
        {
            CenterlineMask.Add(new ReelMask());
            for (int symbolIndex = 0; symbolIndex < config.VisibleSymbolsPerReel; symbolIndex++)
            {
                CenterlineMask[i].Add(symbolIndex >= CenterLineIndex - 1 && symbolIndex <= CenterLineIndex + 1);
            }
        }

        CenterlineMask = CenterlineMask.GetInverse();
    }

    /// <summary>
    /// Adds the "_spin" image suffix for blur unless it is disabled; FadeSymbolsNotInView clears it
    /// when the reel stops. Running tint tweens are killed so fades from the last spin don't carry
    /// on during this one.
    /// </summary>
    public virtual void OnReelSpin(SimpleReelView reelView)
    {
        if (!Machine.Config.DisableSpinBlur)
        {
            reelView.SetSymbolImageSuffix("_spin");
        }

        KillSymbolTintTweens();
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        // Secondary machines refresh their free-spin counter before spinning.
        if (IsSecondaryMachine())
        {
            UpdateFreeSpinAndBonusGUI();
        }

        base.DoSpin(spin);
        ShowSpinInstance(true);

        Root.UI.CurrentSlotMachineUI.ShowIdleLights(false);
    }

    public virtual void UpdateFreeSpinAndBonusGUI()
    {
        OperationQueue.Append(new UpdateFreeSpinCounterOperation(this));
        // Appends the counter update and starts the queue at once with Execute(false).
        OperationQueue.Execute(false);
    }

    protected override void OnReelsStopped()
    {
        base.OnReelsStopped();
        ShowSpinInstance(false);
        
        // Highlights wins once every reel has stopped.
        UpdateWinningHighlight();
    }

    private void ShowSpinInstance(bool value)
    {
        if (IdleInstance != null)
        {
            IdleInstance.SetActive(!value);
        }

        if (SpinInstance != null)
        {
            SpinInstance.SetActive(value);
        }
    }

    protected override void OnQueueEmpty()
    {
        if (Root.UI.CurrentSlotMachineUI != null)
        {
            Root.UI.CurrentSlotMachineUI.ShowIdleLights(true);
        }
        base.OnQueueEmpty();
    }

    /// <summary>
    /// Restores white tint on the centre-band rows after a shift, reading symbols at i + offset;
    /// for example, offset 1 turns row 0 of the band into index 1.
    /// </summary>
    public override void OnShiftComplete(int reelIndex, int offset)
    {
        for (int i = 0; i < Machine.Config.VisibleSymbolsPerReel; i++)
        {
            if (!CenterlineMask[reelIndex][i])
            {
                var sym = Reels[reelIndex].GetSymbolAtIndex(i + offset);
                if (sym != null)
                {
                    sym.SetTint(Color.white); 
                }
            }
        }
    }
}
