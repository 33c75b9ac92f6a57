/*
 * Extends the deluxe reel view with a hype stop and a linked bonus feature. Init keeps the first
 * secondary machine whose config is a wheel or a pick feature, and finds the smallest count among
 * the bonus payouts. BuildSpinAndStopQueue replaces the base sequence. It hides wins on primary
 * spins that don't change machine and uses the hype stop when the "HypeTest" experiment is on. On
 * a free-spin machine it queues an entry transition into a bonus machine whose bet resource the
 * user holds. Its reel-stop handler only unhooks itself and clears the blur suffix, so the base
 * class's dimming on reel stop is not hooked up here.
 */
using UnityEngine;
using Engine;
using System.Linq;

public class HypeMachine : DeluxeMachine
{
    public tk2dTextMesh FreeSpinCounterText;
    public tk2dTextMesh BonusMultiplierText;

    public NamedPrefab[] HypeSymbols;

    private UILogic UI { get; set; }
    private SimpleMachineFeature BonusMachine { get; set; }

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        base.Init(machine, root);
        
        foreach (var machineInfo in root.SecondaryMachines)
        {
            if (machineInfo.Config is PreFSWheelConfig)
            {
                BonusMachine = machineInfo.View as PreFSWheelMachine;
                break;
            }
            else if (machineInfo.Config is PickNConfig)
            {
                BonusMachine = machineInfo.View as SimplePickNMachineView;
                break;
            }
        }

        UI = FindObjectOfType<UILogic>();

        // Starts at int.MaxValue and keeps it if no payout is a bonus. With bonus payouts for 3, 4
        // and 5 symbols it ends at 3. BonusSymbolName takes the symbol of the last bonus payout
        // seen.
        MinBonusTriggerCount = int.MaxValue;
        foreach (var p in machine.Config.Payouts)
        {
            if (p.IsBonus)
            {
                BonusSymbolName = p.Symbol.Name;
                if (p.Count < MinBonusTriggerCount)
                {
                    MinBonusTriggerCount = p.Count;
                }
            }
        }
    }

    protected override void BuildSpinAndStopQueue(FeatureActionResult spin)
    {
        if (spin.IsPrimaryMachine && spin.ChangedMachine == null)
        {
            // Only primary spins that don't change machine hide the previous wins, with the hide
            // delayed.
            OperationQueue.Push(new HideWinsOperation(this) { Delayed = true });
        }

        OperationQueue.Push(new TintReelsOperation(this, Color.white));
        OperationQueue.Push(new SpinAllReelsOperation(this, SpinReelsSpeed, 
            SpinAcceleration) 
        { 
            DisableSound = !spin.IsPrimaryMachine,
            SpinSoundIndex = SpinSoundIndex++,
            OnReelSpun = OnReelSpin 
        });

        OperationQueue.Push(new WaitOperation(Machine.Config.SpinTimeBeforeFirstStop, true));

        OperationQueue.Push(new LambdaOperation(() =>
        {
            for (int i = 0; i < Reels.Count; i++)
            {
                Reels[i].OnReelStopped += OnReelStopped;
            }
        }));

        // Any experiment value above zero selects the hype stop operation.
        if (UserManager.Instance.GetExperiment("HypeTest") > 0)
        {
            OperationQueue.Push(new StopAllReelsHypeOperation(this, Machine.Config.SpinTimeBetweenEachStop)
            {
                StopCurve = ReelStopCurve,
                OnReelsStopped = OnReelsStopped
            });
        }
        else
        {
            OperationQueue.Push(new StopAllReelsOperation(this, Machine.Config.SpinTimeBetweenEachStop)
            {
                StopCurve = ReelStopCurve,
                OnReelsStopped = OnReelsStopped
            });
        }

        // Pushed after the stop operation, so a transition is queued at most once per spin.
        CheckForRetriggerBonusTransition();
    }

    private void OnReelStopped(SimpleReelView reelView)
    {
        reelView.OnReelStopped -= OnReelStopped;
        reelView.SetSymbolImageSuffix(string.Empty);
    }

    public override void OnReelSpin(SimpleReelView reelView)
    {
        base.OnReelSpin(reelView);
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        // A secondary machine whose View object is inactive ignores the spin.
        if (View != null && IsSecondaryMachine() && !View.activeSelf)
        {
            return;
        }

        if (IsSecondaryMachine())
        {
            UpdateFreeSpinAndBonusGUI();
        }

        base.DoSpin(spin);
    }

    public override void UpdateFreeSpinAndBonusGUI()
    {
        OperationQueue.Append(new UpdateFreeSpinCounterOperation(this));

        // The bonus credit shown is ScatterValue × bet; for example, 5 × 100 gives 500. It is
        // queued only when that state exists.
        var dynamicScatterCFState = Root.CFStateContainer.GetState<DynamicScatterCFState>();
        if (dynamicScatterCFState != null)
        {
            double credits = 0;
            credits = dynamicScatterCFState.ScatterValue * UserManager.Instance.User.BetAmount;
            OperationQueue.Append(new UpdateBonusCreditOperation(this, credits, BonusMultiplierText));
        }

        // go!
        OperationQueue.Execute(false);
    }

    private void CheckForRetriggerBonusTransition()
    {
        foreach (var m in Root.SecondaryMachines)
        {
            // All three conditions must hold: the other machine is a bonus machine, the user holds
            // its bet resource, and this machine is a free-spin machine.
            if (m.Config.MachineCategory == MachineConfig.MACHINE_TYPE_BONUS &&
                UserManager.Instance.User.GetResource(m.Config.BetResource).Count > 0 &&
                ((MachineConfig)Machine.Config).MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN)
            {
                OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Enter" + m.Config.BetResource, true)));

                // only animate to one
                break;
            }
        }
    }

    public override void UpdateFreespinCount(int count)
    {
        // The free-spin count is shown only when a counter text is assigned.
        if (FreeSpinCounterText != null)
        {
            FreeSpinCounterText.text = count.ToString();
        }
    }

    protected override void OnReelsStopped()
    {
        base.OnReelsStopped();
    }

    protected override void OnQueueEmpty()
    {
        base.OnQueueEmpty();
    }
}
