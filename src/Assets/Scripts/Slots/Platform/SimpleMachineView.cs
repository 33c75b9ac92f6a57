/*
 * Turns each spin result into an ordered chain of operations on OperationQueue and runs it: reel
 * spin and stop, slides and mystery reveals, jackpot drain, big or standard win displays,
 * paylines, replay rounds, transitions to and from secondary machines, and mission, challenge and
 * offer hooks. Init wires up the machine, creates the VFX and tint lists, lays out the reels from
 * config and start positions, runs any init subscribers and queues the opening flush effect. The
 * reels, the winning-symbol list and the tint tween list are shared by the highlight, fade and
 * mask helpers. DoSpin depends on Init having run, because it reads Machine, Root and those lists.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// This is the main Monobehavior for Simple Slots.  It encapsulates the UI view of the reel
/// set and observes the underlying machine in order to populate the view.
/// </summary>
public class SimpleMachineView : SimpleMachineFeature
{            
    /// <summary>
    /// All Reels that should be animated when a spin is kicked off
    /// </summary>
    public List<SimpleReelView> Reels;

    /// <summary>
    /// Optional. The rendering of the paylines knows how to improve rendering.
    /// </summary>
    public SimplePaylines Paylines;

    /// <summary>
    /// The timing curve to apply to the Reel Stop animations
    /// </summary>
    public AnimationCurve ReelStopCurve;

    /// <summary>
    /// This many seconds will be spent cycling through the different win lines
    /// once, highlighting the winning lines in sequence.
    /// </summary>
    public float LineCycleSeconds = 1;

    /// <summary>
    /// This audio clip will be played every time we cycle a single line
    /// shown.  This could be annoying for long cycles.
    /// </summary>
	public AudioClip LineCycleAudio;	

    /// <summary>
    /// Anticipation prefab for rendering animations on top of reels
    /// </summary>
    public NamedPrefab[] SymbolAnticipations;

    /// <summary>
    /// Anticipation prefab for rendering animation on top of the reel itself.
    /// </summary>
    public GameObject ReelAnticipationPrefab;

    /// <summary>
    /// Machine Hype objects are animations/controllers or whatnot that should be disabled
    /// when not active. Sometimes these controllers have OnAwake() functions and if they are in the
    /// prefab, they run regardless of whether or not they are "active.
    /// </summary>
    public GameObject[] HypeObjects;

    /// <summary>
    /// Default number of visible symbols has this maximum
    /// </summary>
    public int VisibleSymbolOverride;

    /// <summary>
    /// Gui Graphics need to be visible during the transition, and not during any spin.  Since GUI
    /// is where we run the spins, we need to turn off the actual frame.
    /// </summary>
    public GameObject GUIGraphic;


    /// <summary>
    /// Passed into reel spin function to determine cycle speed
    /// </summary>
    public float SpinReelsSpeed;

    /// <summary>
    /// This gets fired when the base game has nothing to do in the background
    /// </summary>
    public bool CycleWildsAndScatterWins;

    /// <summary>
    /// Play generic large win effects on tall symbols.
    /// </summary>
    public bool CycleTallSymbolMultiWinEffect;

    /// <summary>
    /// An optional payline number helper
    /// </summary>
    public tk2dTextMesh PaylineText;

    /// <summary>
    /// Set by DoSpin before BuildQueue runs. BuildQueue reads this property rather than its
    /// parameter in several places, so the assignment must come first.
    /// </summary>
    public FeatureActionResult LastSpinResult { get; protected set; }

    public bool AutoSpinHint { get; set; }

    public int CurrentWinDisplay { get; set; }

    /// <summary>
    /// Rebuilt on every DoSpin by FindWinningSymbolsWithPosition. It stays null until the first
    /// spin, and UpdateWinningHighlight reads its Count, so highlighting assumes a spin has already
    /// been processed.
    /// </summary>
    public List<SymbolWithPosition> WinningSymbolsWithPosition { get; set; }

    public bool IsJackpotZoomed { get; set; }
    /// <summary>
    /// Ensures only one respin counter dialog exists at a time. InitRespinDialog sets it to true
    /// when it creates the dialog, and CheckRespinDialog sets it back to false when it closes the
    /// dialog.
    /// </summary>
    private bool IsShowingRespinCounter { get; set; }

    /// <summary>
    /// Collects callbacks registered through SubscribeToInit before Init has finished. Init invokes
    /// them once and then clears the list.
    /// </summary>
    private event System.Action InitCallback;

    /// <summary>
    /// The record of HOT Tweens in progress.
    /// </summary>
    public List<Tweener> TintTweener { get; set; }

    /// <summary>
    /// How long does it take for a symbol to change tint color
    /// </summary>
    public float TintTweenTime { get; set; }

    /// <summary>
    /// The respin counter dialog created by InitRespinDialog. CheckRespinDialog updates its text
    /// and closes it.
    /// </summary>
    private RespinCounterDialog RespinCounterDialog { get; set; }

    public string BonusSymbolName { get; protected set; }

    public int MinBonusTriggerCount { get; protected set; }

    private bool IsLastReplay { get; set; }

    /// <summary>
    /// Becomes true near the end of Init. From then on, SubscribeToInit runs callbacks immediately
    /// instead of storing them.
    /// </summary>
    private bool Initialized { get; set; }
    
    /// <summary>
    /// Spawn data produced by CalculateFlushVFXOperation on each spin. The same list is handed to
    /// the clear operation and to the reel-start flush operation, so every one of them shares this
    /// single instance.
    /// </summary>
    public List<FlushSpawnDatum> FinalFlushSpawnData { get; set; }
    public List<GameObject> FlushVFXInstances { get; set; }
    public List<GameObject> MissionCollectVFXInstances { get; set; }

    /// <summary>
    /// Unity start hook. It only checks and adjusts inspector values and does not depend on Init.
    /// </summary>
    protected void Start()
    {
        // A missing reel list is only logged. Later code that indexes Reels will still fail if the
        // list is empty.
        if (Reels == null || Reels.Count == 0)
        {
            Debug.LogError("No Reels defined in SimpleMachineView");
        }

        if (Paylines != null)
        {   
            Paylines.HideAllLines();
        }

        // A speed of zero left in the inspector is treated as unset and replaced with 2. Any
        // nonzero value is kept exactly as configured.
        if (SpinReelsSpeed == 0)
        {
            SpinReelsSpeed = 2;
        }
    }

    public override void FlushBackgroundQueue()
    {
        // Drops only the background queue. Foreground operations already queued still run.
        OperationQueue.ClearBackgroundQueue();
    }

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        // Init runs once per view. Once Machine is set, a repeated call returns without rebuilding
        // the lists or reels.
        if (Machine != null)
        {
            return;
        }

        // All of the setup below reads Machine and Root, so base initialization has to come before
        // it.
        base.Init(machine, root);

        // These lists must exist before SetupReels and before ExecutePostInitOperations, which
        // passes FlushVFXInstances and FinalFlushSpawnData to the flush operation.
        FinalFlushSpawnData = new List<FlushSpawnDatum>();
        FlushVFXInstances = new List<GameObject>();
        MissionCollectVFXInstances = new List<GameObject>();
        TintTweener = new List<Tweener>();
        // Default duration in seconds for every tint tween started by UpdateWinningHighlight and
        // FadeAllSymbols.
        TintTweenTime = 0.2f;
        SetupReels();

        CurrentWinDisplay = 0;
        // On machines with the MultiStickyRespin pattern, this clears the user's buffs stored
        // under this machine's name and bet resource. As a result, locked-reel state starts empty
        // each time the view initializes.
        if (Machine.Config.StickyPattern == "MultiStickyRespin")
        {
            UserManager.Instance.User.BuffManager.ClearBuffs(Machine.Config.Name, Machine.Config.BetResource);
        }

        if (GUIGraphic != null)
        {
            GUIGraphic.SetActive(false);
        }

        // Set before the callbacks run. If a callback subscribes again while being invoked,
        // SubscribeToInit runs it immediately instead of adding it to a list that is about to be
        // cleared.
        Initialized = true;
        if (InitCallback != null)
        {
            InitCallback();
            InitCallback = null;
        }

        // Queues the reel-start flush effect and starts the queue. This happens after the lists
        // and reels are ready.
        ExecutePostInitOperations();
    }

    public void SubscribeToInit(System.Action callback)
    {
        // Once Init has completed, the callback runs synchronously. Otherwise it waits and runs
        // exactly once inside Init.
        if (Initialized)
        {
            callback();
            return;
        }

        InitCallback += callback;
    }

    private void ExecutePostInitOperations()
    {
        // Builds the opening flush from the shared VFX and spawn-data lists, then starts executing
        // the queue.
        OperationQueue.Push(new ShowReelStartFlushOperation(this, FlushVFXInstances, FinalFlushSpawnData));
        OperationQueue.Execute();
    }
    
    /// <summary>
    /// Top Level API call for Reel Spinning.  This should only be called on a primary MachineView.
    /// </summary>
    public override void DoSpin(FeatureActionResult spin)
    {
        // The winning-symbol list is refreshed before any operation is queued. Highlight calls
        // made during the queued spin therefore see this spin's wins, not the previous spin's.
        FindWinningSymbolsWithPosition(spin.Spin.Result.Winnings);

        // With StickyWinningReset enabled, the win text returns to zero as soon as a new spin
        // arrives.
        if (Machine.Config.StickyWinningReset)
        {
            Root.UI.CurrentSlotMachineUI.UpdateWinText(0);
        }

        LastSpinResult = spin;

        if (Paylines != null)
        {
            Paylines.HideAllLines();
        }

        // Queue up a bunch of stuff into OperationQueue
        OperationQueue.ClearBackgroundQueue();
        // Background work left over from the previous spin is discarded first. The full new
        // sequence is then built and executed.
        BuildQueue(LastSpinResult);
        OperationQueue.Execute();      
        // Runs synchronously, right after execution starts. It updates the respin counter from the
        // buff state as it stands at that moment.
        CheckRespinDialog();
    }
    
    /// <summary>
    /// Build the default queue for the basic things that should occur when we receive spin
    /// results.
    /// </summary>
    /// <param name="spin"></param>
    protected virtual void BuildSpinAndStopQueue(FeatureActionResult spin)
    {
        // Spins every reel at SpinReelsSpeed. Only the primary machine plays the spin sound.
        OperationQueue.Push(new SpinAllReelsOperation(this, SpinReelsSpeed)
        {
            DisableSound = !spin.IsPrimaryMachine
        });

        // Pauses for the configured time before the first reel stops.
        OperationQueue.Push(new WaitOperation(Machine.Config.SpinTimeBeforeFirstStop, true));

        // Stops the reels one after another, SpinTimeBetweenEachStop apart, using ReelStopCurve.
        // When all reels have stopped, OnReelsStopped fires, which opens the respin counter dialog
        // where it applies.
        OperationQueue.Push(new StopAllReelsOperation(this, Machine.Config.SpinTimeBetweenEachStop)
        {
            StopCurve = ReelStopCurve,
            OnReelsStopped = OnReelsStopped
        });
    }

    /// <summary>
    /// Build the default queue for the basic things that should occur when we receive spin
    /// results.
    /// </summary>
    /// <param name="spin"></param>
    protected virtual void BuildQueue(FeatureActionResult spin)
    {
        // The delayed hide of the previous wins is queued only for a primary machine that is not
        // changing machine on this spin.
        if (spin.IsPrimaryMachine)
        {
            if (spin.ChangedMachine == null)
            {
                OperationQueue.Push(new HideWinsOperation(this)
                {
                    Delayed = true
                });
            }
        }

        //Hide Respin message if locked reels is 0
        if(UserManager.Instance.User.BuffManager.GetLockedReels(this.Machine.Config.Name, null).Length <= 0)
        {                     
            // No locked reels remain for this machine name (passing a null machine type), so the
            // respin message is hidden.
            OperationQueue.Append(new HideRespinOperation(this));
        }

        OperationQueue.Push(new UpdateExpOperation(this));
        OperationQueue.Push(new ShowStickyWildOperation(this));
        // The clear runs before the calculation because both operate on FinalFlushSpawnData. The
        // calculation refills that list from this spin's result.
        OperationQueue.Push(new ClearFlushVFXOperation(this, FlushVFXInstances, FinalFlushSpawnData));
        OperationQueue.Push(new CalculateFlushVFXOperation(this, LastSpinResult.Spin, FinalFlushSpawnData));
        OperationQueue.Push(new ClearVFXInstanceOperation(this, MissionCollectVFXInstances));

        // Spin and stop are queued after the per-spin setup operations and before any result
        // displays.
        BuildSpinAndStopQueue(spin);

        // Any nonzero shift triggers the sliding step. For example, shifts of 0,0,2,0,0 queue a
        // slide, while all zeros skip it.
        bool hasPositionShifts = false;
        foreach(int index in spin.Spin.Result.PositionShifts)
        {
            if(index != 0)
            {
                hasPositionShifts = true;
                break;
            }
        }
        
        if (hasPositionShifts)
        {
            OperationQueue.Push(
                new SlidingSymbolOperation(this, spin.Spin.Result.PositionShifts));
        }

        // A mystery reveal is queued only when the result includes one.
        if (LastSpinResult.Spin.Result.MysteryReveal != null)
        {
            OperationQueue.Push(new ShowMysteryReveal(this, LastSpinResult.Spin));
        }

        OperationQueue.Push(new ShowBreakChainOperation(this));

        OperationQueue.Push(new MissionOnSpinResultOperation(this, Root.Logic, spin.Spin, UserManager.Instance.User));

        // jackpotWin remains null unless a progressive jackpot winning occurs while
        // Root.IsProgressive is true. Each such winning is logged and builds its own jackpot
        // sequence, and jackpotWin ends up holding the last one.
        WinningProgressiveJackpot jackpotWin = null;
        int payoutCount = 0;
        foreach(Winning win in LastSpinResult.Spin.Result.Winnings)
        {
            if (win is WinningProgressiveJackpot && Root.IsProgressive)
            {
                jackpotWin = win as WinningProgressiveJackpot;

                StatsManager.Instance.LogEvent("ProgressiveJackpotWin", 
                    new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {"JackpotTier",  jackpotWin.JackPotTier},
                        {"Machine", Root.GetMachineName()},
                        {"Amount", jackpotWin.Payout.Amount}
                    });

                // if the jackpot has been won, this plays from JackpotTriggered 
                BuildJackpotWinQueue(jackpotWin);
            }

            // Every winning that pays credits is counted, including a jackpot winning.
            if (win.Payout.IsCredits)
            {
                payoutCount++;
            }
        }

        // Lines cycle only when more than one winning pays credits. For example, two paying lines
        // cycle, while a single one is shown without cycling.
        bool shouldCyclePaylines = false;
        if(payoutCount > 1)
        {
            shouldCyclePaylines = true;
        }

        double replayCount = spin.Spin.Result.ReplayCount;     
        
        // Both win operations are built up front so their ShouldShow values can select a display
        // path. Each receives the jackpot winning, which may be null.
        ShowBigWinOperation showBigWinOperation = new ShowBigWinOperation(this, jackpotWin);
        ShowStandardWinOperation standardWinOperation = new ShowStandardWinOperation(this, jackpotWin);

        Mission activeMission = MissionManager.Instance.ActiveMission;
        // This display path runs only when there is no replay. When replays occur, the replay
        // block further down shows the wins after its rounds.
        if ( (showBigWinOperation.ShouldShow || standardWinOperation.ShouldShow) && replayCount < 1)
        {            
            float showWinOperationTime = 0f;
            float postWinOperationPause = 0f;
            // If the active mission is a FreeMaxBetMission with a positive time limit, the big win
            // is suppressed. The standard win branch is then used if its ShouldShow is true.
            if (showBigWinOperation.ShouldShow && !(activeMission is FreeMaxBetMission
                    && activeMission.TimeLimit > System.TimeSpan.Zero))
            {
                OperationQueue.Push(showBigWinOperation);
                // This duration is later used as WaitSeconds on the paylines, so the lines appear
                // once the win animation has played.
                showWinOperationTime = showBigWinOperation.AnimationDuration;

                // The win counter shows only the non-jackpot part of the award, running in the
                // background over the big win animation. For example, an award of 12,000 that
                // includes a 10,000 jackpot shows 2,000. The jackpot sequence shows the remainder.
                if (jackpotWin != null)
                {
                    OperationQueue.Append(
                        new ShowWinsOperation(
                            this,
                            showBigWinOperation.AnimationDuration,
                            LastSpinResult.Spin.GetCreditsAwarded() - jackpotWin.Payout.Amount,
                            runInBackground: true));
                }
                else if (UXData != null && UXData.VariableWinSpeed)
                {
                    // Win-to-bet ratio. For example, 5,000 won on a bet of 100 gives 50. Below
                    // MegaWinThreshold, the rollup lasts as long as the big win animation; at or
                    // above it, the duration comes from the multiplier-based rollup.
                    double multiplier = LastSpinResult.Spin.GetCreditsAwarded() / (double)LastSpinResult.Spin.BetAmount;

                    if (multiplier < Machine.Config.MegaWinThreshold)
                    {
                        OperationQueue.Append(
                            new ShowWinsOperation(
                                this,
                                (float)showBigWinOperation.AnimationDuration,
                                0,
                                false)
                        );
                    }
                    else
                    {
                        float rollupSeconds = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(
                            LastSpinResult.Spin.GetCreditsAwarded() / (double)LastSpinResult.Spin.BetAmount,
                            Machine.Config);

                        // If the config yields no rollup time, the fallback is 60 percent of the
                        // animation length. For example, a 5 second animation gives a 3 second
                        // rollup.
                        if (rollupSeconds == 0f)
                        {
                            rollupSeconds = (float)showBigWinOperation.AnimationDuration * 0.6f;
                        }

                        // When the chosen animation prefab has a CreditAmountTarget, that
                        // component's start delay is added, so the rollup ends correspondingly
                        // later.
                        if (showBigWinOperation.AnimationToUse != null && showBigWinOperation.AnimationToUse.Prefab != null)
                        {
                            CreditAmountTarget item = showBigWinOperation.AnimationToUse.Prefab.GetComponent<CreditAmountTarget>();
                            if (item != null)
                            {
                                rollupSeconds += item.StartRollupDelay;
                            }
                        }

                        OperationQueue.Append(
                            new ShowWinsOperation(
                                this,
                                rollupSeconds,
                                0,
                                false)
                        );
                    }
                }
                else
                {
                    // Without variable win speed, the win display is passed a duration of zero.
                    OperationQueue.Append(
                        new ShowWinsOperation(
                            this,
                            0,
                            0,
                            false)
                    );
                }

                // The optional pause after a big win is used only when it is positive. Otherwise
                // postWinOperationPause stays zero.
                if (UXData != null && UXData.SpinBigWinPause > 0)
                {
                    postWinOperationPause = UXData.SpinBigWinPause;
                }
            }
            else if (standardWinOperation.ShouldShow)
            {
                // The standard win duration plays the same role as the big win duration: it delays
                // the paylines that follow.
                OperationQueue.Push(standardWinOperation);
                showWinOperationTime = standardWinOperation.DurationSeconds;

                OperationQueue.Append(
                       new ShowWinsOperation(
                           this,
                           0,
                           0)
                       );

                if (UXData != null && UXData.SpinStandardWinPause > 0)
                {
                    postWinOperationPause = UXData.SpinStandardWinPause;
                }
            }

            // Credits and wins are finalized only after their displays and the paylines have been
            // queued.
            OperationQueue.Append(new ShowCreditsOperation(this, 0, 0));

            // Again, if we don't have this delay, it looks stupid.
            OperationQueue.Append(new ShowPaylinesOperation(
                this,
                Machine.Config.Paylines)
            {

                CycleLines = shouldCyclePaylines,
                CycleTimeSeconds = LineCycleSeconds,
                WaitSeconds = showWinOperationTime,
                Skippable = true
            });

            OperationQueue.Push(new CompleteCreditsOperation(this));
            OperationQueue.Push(new CompleteWinsOperation(this));
            // The configured pause after the win is queued last. It may be zero.
            OperationQueue.Append(new WaitOperation(postWinOperationPause));
        }
        // If there are no wins trying to pause in solitaire could result in no cards appearing to drop.
        else if (UXData != null && UXData.SpinLossPause > 0)
        {
            // On a losing spin, the loss pause is added only when it is configured above zero.
            OperationQueue.Append(new WaitOperation(UXData.SpinLossPause));
        }

        if (spin.ChangedMachine != null)
        {
            // preserve non-win spin display
            if (!showBigWinOperation.ShouldShow && !standardWinOperation.ShouldShow)
            {
                OperationQueue.Push(new ShowWinsOperation(
                    this,
                    0,
                    0));
            }

            // Let's play the paylines again, with a significant delay, to make sure
            // we make it look like it's all the same spin.
            // This also lets us show any scatter animations.
            if (showBigWinOperation.ShouldShow == false)
            {
                // Entering the bonus machine shows the paylines in the foreground with a 1 second
                // wait. Any other machine change cycles them with a 3 second wait.
                if (spin.ChangedMachine.GetMachineIdentifier() == MachineConfig.MACHINE_TYPE_BONUS)
                {
                    OperationQueue.Push(new ShowPaylinesOperation(
                        this,
                        Machine.Config.Paylines)
                    {
                        RunInBackground = false,
                        WaitSeconds = 1.0f,
                        Skippable = true
                    });
                }
                else
                {
                    OperationQueue.Append(new ShowPaylinesOperation(
                        this,
                        Machine.Config.Paylines)
                    {
                        CycleLines = shouldCyclePaylines,
                        CycleTimeSeconds = LineCycleSeconds,
                        WaitSeconds = 3.0f,
                        Skippable = true
                    });
                }
            }

            // Switches to the music of the view in effect after the change, using the value 3.
            OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.Music, 3));

            // Moving to any machine other than the primary one counts as entering a secondary
            // machine. Otherwise the player is returning to the primary machine.
            if (spin.ChangedMachine != spin.PrimaryMachine)
            {
                TransitionIntoSecondaryMachine(spin);
            }
            else
            {
                TransitionInToPrimaryMachine(spin);
            }
        }
        else
        {
            // if we have any scatter wins, we should show the pretty things
            double retrigger = GetRetriggerCount();

            // The retrigger count sums winnings of the machine's bet resource, and it is zero on
            // credit-bet machines. A positive count plays the transition named Retrigger followed
            // by the machine identifier.
            if (retrigger > 0)
            {
                OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Retrigger" + Machine.GetMachineIdentifier())));
            }

            // Respin
            if (UserManager.Instance.User.BuffManager.GetLockedReels(this.Machine.Config.Name, null).Length > 0)
            {
                // The respin message is shown whenever locked reels remain after this spin.
                OperationQueue.Push(new ShowRespinOperation(this));
            }

            // The reel-stopped handler is attached when the queue reaches it, so the highlight
            // refreshes as each replay reel stops. A matching lambda at the end of the block
            // detaches it.
            if (replayCount >= 1)
            {
                OperationQueue.Push(new ShowReplayWinOperation(this, true, Convert.ToInt32(replayCount)));
                OperationQueue.Push(new ShowBetButtonStateOperation(this, false));                
                OperationQueue.Push(new LambdaOperation(() =>
                {
                    for (int i = 0;i< Reels.Count; i++)
                    {
                        Reels[i].OnReelStopped += this.OnRewindReelStopped;
                    }
                    return;
                }));
                // Adds one full replay round per replay. For example, a ReplayCount of 2.0 queues
                // two rounds. These replay stops use neither ReelStopCurve nor OnReelsStopped.
                for (int i = 0; i < replayCount; i++)
                {
                    OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, false));
                    OperationQueue.Push(new ShowReplayOperation(this, false));
                    OperationQueue.Push(new WaitOperation(1.5f));
                    OperationQueue.Push(new ShowReplayOperation(this, true));
                    OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));
                    OperationQueue.Push(new SpinAllReelsOperation(this, SpinReelsSpeed)
                    {
                        DisableSound = !spin.IsPrimaryMachine
                    });
                    OperationQueue.Push(new WaitOperation(Machine.Config.SpinTimeBeforeFirstStop, true));
                    OperationQueue.Push(new StopAllReelsOperation(this, Machine.Config.SpinTimeBetweenEachStop));
                    OperationQueue.Push(new ShowReplayWinOperation(this, true, Convert.ToInt32(replayCount)));
                    OperationQueue.Push(new WaitOperation(1));
                }

                // The big win that was skipped earlier for replays is shown here, after all rounds
                // have finished.
                if(showBigWinOperation.ShouldShow)
                {
                    OperationQueue.Push(showBigWinOperation);
                }

                OperationQueue.Push(new ShowCreditsOperation(this, 0, 0));

                // Again, if we don't have this delay, it looks stupid.
                OperationQueue.Append(new ShowPaylinesOperation(
                    this,
                    Machine.Config.Paylines)
                {
                    CycleLines = shouldCyclePaylines,
                    CycleTimeSeconds = LineCycleSeconds,
                    Skippable = true
                });

                OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
                OperationQueue.Push(new CompleteCreditsOperation(this));
                OperationQueue.Push(new CompleteWinsOperation(this));
                // Detaching the handler keeps it from accumulating on the reels across spins that
                // have replays.
                OperationQueue.Push(new LambdaOperation(() =>
                {
                    for (int i = 0; i < Reels.Count; i++)
                    {
                        Reels[i].OnReelStopped -= this.OnRewindReelStopped;
                    }
                }));
            }

            // Level-up checks and rocket card drops happen only for the primary machine.
            if (spin.IsPrimaryMachine)
            {
                ShowLevelUpOperation levelUp = new ShowLevelUpOperation(this);
                if (levelUp.ShouldShow)
                {
                    OperationQueue.Push(levelUp);
                }

                OperationQueue.Push(new DropRocketCardOperation(this, spin.Spin, UserManager.Instance.User));
            }

            // This is trying to add challenges whenever they have been awarded.
            // logic will always check if they qualify.
            OperationQueue.Push(new ChallengeOnSpinResultOperation(this, spin.Spin, UserManager.Instance.User));

            // Slot Collect
            OperationQueue.Push(new SpecialOfferOnSpinResultOperation(this, UserManager.Instance.User));

            // Runs after the challenge and special offer hooks. This completes the
            // no-machine-change branch.
            OperationQueue.Push(new RateAppOnSpinResultOperation(this, UserManager.Instance.User));
        }

        // This can't happen before the wins are being shown.
        if (Machine.Config.StickyPattern == "MultiStickyRespin" ||
            Machine.Config.StickyPattern == "ReelRespin")
        {
            // These operations run in order, so the last one decides the final bet button state.
            // With locked reels present the button ends up disabled, unless this spin is the last
            // locked-reels spin, in which case it is re-enabled.
            OperationQueue.Push(new ShowBetButtonStateOperation(this, true));

            LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name, Machine.Config.MachineType);
            if (lockedReels.Length > 0)
            {
                OperationQueue.Push(new ShowBetButtonStateOperation(this, false));

                if (spin.Spin.Result.IsLockedReelsLastSpin)
                {
                    OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
                }
            }
        }

        // Tournament results are posted when this operation runs, after all displays queued so
        // far.
        OperationQueue.Push(new LambdaOperation(() =>
        {
            RTTournamentManager.Instance.TryPostResults(spin.Spin);
        }));

		// Open dialogs are checked when the operation runs. Any blocking dialog stops autospin.
		OperationQueue.Push(new LambdaOperation(() =>
		{
			foreach(DialogView dialogView in Root.UI.DialogManager.GetCurrentDialogs())
			{
				if(dialogView.blockingDialog)
				{
					Root.StopAutospin();
				}
			}
        }));

        // This updates immediately while the queue is being built, not through the queue. It adds
        // the total count of resources named Credits across all of the spin's winnings.
        if (activeMission is FreeMaxBetMission)
        {
            // need to cast this way to access Winnings property
            (activeMission as FreeMaxBetMission).Winnings +=
                (double)spin.Spin.AllWinnings().Where(resource => resource.Name == "Credits").Sum(resource => resource.Count);
        }

        // Mission completion is the last operation queued for every spin.
        OperationQueue.Push(new MissionOnCompletionOperation(this, Root.Logic, UserManager.Instance.User));
    }

    private void TransitionIntoSecondaryMachine(FeatureActionResult spin)
    {
        // The transition name is Enter followed by the machine identifier. If the target machine's
        // view is progressive, it is EnterProgressive instead.
        TrackEnterBonus(spin.ChangedMachine);
        string subname = spin.ChangedMachine.GetMachineIdentifier();
        SimpleMachineFeature machineFeature = Root.GetMachineViewForMachine(spin.ChangedMachine);
        if (machineFeature != null && machineFeature.IsProgressive)
        {
            subname = "Progressive";
        }

        // The bet button is disabled and the win amount is reset before the entry transition
        // plays.
        OperationQueue.Push(new ShowBetButtonStateOperation(this, false));
        OperationQueue.Push(new ResetWinAmountOperation(this));
        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Enter" + subname)));
    }

    private void TransitionInToPrimaryMachine(FeatureActionResult spin)
    {
        // Runs immediately while the queue is being built. It passes the win value currently shown
        // in the slot UI.
        FinalizeExitBonus(Root.UI.CurrentSlotMachineUI.Win, false);

        // The exit transition is named after the machine being left, or is ExitProgressive when
        // that machine's view is progressive.
        string transitionName = spin.PreviousMachine.GetMachineIdentifier();
        SimpleMachineFeature machineFeature = Root.GetMachineViewForMachine(spin.PreviousMachine);
        if (machineFeature != null && machineFeature.IsProgressive)
        {
            transitionName = "Progressive";
        }

        OperationQueue.Push(new ClearStickyWildOperation(this)); 
        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Exit" + transitionName)));
        // Restores the spin button with the text 0 and enables it, then re-enables the bet button.
        OperationQueue.Push(new SetSpinButtonStateOperation(this, null, "0", true));
        OperationQueue.Push(new ShowBetButtonStateOperation(this, true));

		// Unlike the base-game path, this level-up operation is pushed without checking
		// ShouldShow.
		OperationQueue.Push(new ShowLevelUpOperation(this));

        // This needs to return back to the user_management UserMachineState
        // so that the outer logic machine changes back to the base game.

        OperationQueue.Push(new MissionOnCompletionOperation(Root.MainMachineView, Root.Logic, UserManager.Instance.User));
    }

    private void OnRewindReelStopped(SimpleReelView reelView)
    {
        // Called for each reel that stops during replay rounds, so dimming and lighting follow the
        // symbols as they land.
        UpdateWinningHighlight();
    }

    public Symbol GetSymbol(int x, int y)
    {
        // Returns null for a reel index outside the list or a negative row. The upper row bound
        // and any empty slot are handled by the reel's GetSymbolAtIndex, and a null view also
        // yields null.
        if (x < 0 || x >= Reels.Count)
        {
            return null;
        }

        if (y < 0)
        {
            return null;
        }

        SimpleSymbol view = Reels[x].GetSymbolAtIndex(y);

        if (view == null)
        {
            return null;
        }

        return view.Symbol;
    }

    public void MaskSymbols(MachineMask mask, Action<SimpleSymbol> callback)
    {
        // The mask needs one column per reel. On a mismatch, the error is logged and the callback
        // is never called.
        if (mask.Count != Reels.Count)
        {
            Debug.LogError(string.Format(
                "MachineMask reel count does not match the config. Mask has {0} Config has {1}",
                mask.Count,
                Reels.Count));

            return;
        }

        for (int i = 0; i < Reels.Count; i++)
        {
            // Only the configured visible rows are visited. If a mask column is shorter, the error
            // is logged and that reel is abandoned while the remaining reels are still processed.
            for (int j = 0; j < Machine.Config.VisibleSymbolsPerReel; j++)
            {
                if (j >= mask[i].Count)
                {
                    Debug.LogError(string.Format(
                        "Failed to set Symbol Mask on reel index {0} for visible index {1}",
                        i,
                        j));
                    break;
                }

                // The callback runs only for mask entries set to true that have a symbol view.
                if (mask[i][j])
                {
                    SimpleSymbol symbolView = Reels[i].GetSymbolAtIndex(j);
                    if (callback != null && symbolView != null)
                    {
                        callback(symbolView);
                    }
                }
            }
        }
    }

    protected virtual void OnReelsStopped()
    {
        // Wired in as the StopAllReelsOperation callback for normal spins, so the respin counter
        // can appear once the reels land.
        InitRespinDialog();
    }

    private void BuildJackpotWinQueue(WinningProgressiveJackpot jackpotWin)
    {        
        // Drain time comes from JackpotVisualConfig and defaults to 10 when no config is present.
        JackpotVisualConfig visualConfig = PlatformConstants.GetConfig<JackpotVisualConfig>();
        int drainTime = visualConfig != null ? visualConfig.JackpotDrainTime : 10;

        OperationQueue.Push(new ShowProgressiveJackpotWinDialogOperation(this));
        OperationQueue.Push(new DrainJackpotOperation(this, drainTime));
        // The win counter shows the jackpot amount over the drain time.
        OperationQueue.Append(
            new ShowWinsOperation(
                this,
                drainTime,
                jackpotWin.Payout.Amount,
                false,
                true));

        // Passes the user's credits minus the non-jackpot part of the award. For example, with
        // 50,000 credits and an award of 12,000 that includes a 10,000 jackpot, the value is
        // 48,000.
        OperationQueue.Append(
             new ShowCreditsOperation(
                this,
                drainTime,
                UserManager.Instance.User.Credits - (LastSpinResult.Spin.GetCreditsAwarded() - jackpotWin.Payout.Amount)));

        OperationQueue.Append(new ShowProgressiveJackpotWinOperation(this, jackpotWin.JackPotTier, drainTime));

        // we need to add these manually in this case
        OperationQueue.Push(new CompleteCreditsOperation(this));
        OperationQueue.Push(new CompleteWinsOperation(this));

        OperationQueue.Push(new ResetProgressiveJackpotOperation(this, jackpotWin.JackPotTier));
        OperationQueue.Push(new WaitOperation(1.5f));
    }

    private void InitRespinDialog()
    {
        // Applies only to the ReelRespin pattern with the respin counter enabled.
        if (Machine.Config.StickyPattern == "ReelRespin" && this.Machine.Config.ShowRespinCounter)
        {
            int respinCounter = 0;
            LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name, Machine.Config.MachineType);
            if (lockedReels.Length > 0)
            {
                // respinCounter ends up holding TurnsRemaining from the last locked-reel buff in
                // the array.
                foreach (LockedReelBuff lockedReelBuff in lockedReels)
                {
                    respinCounter = lockedReelBuff.TurnsRemaining;
                }
            }

            // A dialog is created only when turns remain and none is showing already, so repeated
            // stops do not stack dialogs.
            if (respinCounter > 0 && lockedReels.Length > 0 && IsShowingRespinCounter == false)
            {
                IsShowingRespinCounter = true;
                this.RespinCounterDialog = Root.UI.DialogManager.CreateDialog<RespinCounterDialog>("RespinCounterDialog");
                this.RespinCounterDialog.Init(respinCounter);
            }
        }
    }

    private void CheckRespinDialog()
    {
        // Does nothing unless a counter dialog is currently marked as showing.
        if (Machine.Config.StickyPattern == "ReelRespin" && this.Machine.Config.ShowRespinCounter && IsShowingRespinCounter == true)
        {
            int respinCounter = 0;
            LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(Machine.Config.Name, Machine.Config.MachineType);
            if (lockedReels.Length > 0)
            {
                foreach (LockedReelBuff lockedReelBuff in lockedReels)
                {
                    respinCounter = lockedReelBuff.TurnsRemaining;
                }
            }

            // When locked reels exist but have no turns left, the text is set to zero. The dialog
            // is closed only if it reports zero itself. If no locked reels remain, the else branch
            // below just sets the text to zero.
            if (respinCounter == 0 && lockedReels.Length > 0)
            {
                if (this.RespinCounterDialog != null)
                {
                    this.RespinCounterDialog.SetCounterText(respinCounter);
                    if (this.RespinCounterDialog.getRespinCounter() == 0)
                    {
                        this.RespinCounterDialog.Close();
                        IsShowingRespinCounter = false;
                    }
                }
            }
            else if (this.RespinCounterDialog != null && IsShowingRespinCounter == true)
            {
                // Otherwise the dialog displays the remaining turns.
                this.RespinCounterDialog.SetCounterText(respinCounter);
            }
        }
    }

    /// <summary>
    /// Set up new reels.
    /// </summary>
    private void SetupReels()
    {
        var config = Machine.Config;

        // If the config reel count and the prefab reel count differ, the error is logged and no
        // reel is initialized.
        if (config.ReelCount != Reels.Count)
        {
            Debug.LogError(
                string.Format("Reel Config has {0} reels defined but machine prefab has {1}",
                    config.ReelCount,
                    Reels.Count));

            return;
        }

        int visibleSymbolCount = config.VisibleSymbolsPerReel;

        // A positive override replaces the configured visible symbol count for every reel. Zero or
        // a negative value keeps the config value.
        if (VisibleSymbolOverride > 0)
        {
            visibleSymbolCount = VisibleSymbolOverride;
        }

        // If this is the first time this user has played this machine, we should
        // give them the best experience possible.
        if (UserManager.Instance.MachinesPlayedThisSession.Contains(config.Name) ||
            string.IsNullOrEmpty(config.ReelStartPositions))
        {
            // Random start positions are used when the machine has already been played this
            // session or no start positions are configured.
            for (int i = 0; i < config.ReelCount; i++)
            {
                Reels[i].Init(config.Layout[i], visibleSymbolCount, i, config);
                Reels[i].SetPosition(UnityEngine.Random.Range(0, Reels[i].ReelSymbols.Count - 1));
            }
        }
        else
        {
            string reelStartPositionString = string.Empty;
            string machineName = "Machine" + config.Name;
            int curvedExperiment = 0;
            // The global experiment value is read first. A machine-specific experiment, keyed as
            // Machine plus the config name, overrides it.
            if (UserManager.Instance.HasExperiment("GlobalRTPBalance"))
            {
                curvedExperiment = UserManager.Instance.GetExperiment("GlobalRTPBalance");
            }

            if (UserManager.Instance.HasExperiment(machineName))
            {
                curvedExperiment = UserManager.Instance.GetExperiment(machineName);
            }

            // Positions are grouped per variant with colons. When there is more than one variant,
            // the number of groups must equal MachineVariants, otherwise an exception is thrown.
            var reelPositionsArray = config.ReelStartPositions.Split(':');
            if (reelPositionsArray.Length != config.MachineVariants &&
                config.MachineVariants > 1)
            {
                throw new Exception("ReelStartPositions need more positions to match the number of ReelLayouts; they should be the same number as MachineVariants, " +
                                                              "using a colen as the deliminator.  For example, the ReelStartPositions in Machine tab of a machine config file " +
                                                              "with 3 variants can be: 13,6,13:1,1,1:2,2,2");
            }

            // The experiment value picks the group and is clamped to the last one. For example,
            // with the groups 13,6,13:1,1,1:2,2,2, value 1 selects 1,1,1 and value 5 selects
            // 2,2,2.
            reelStartPositionString = reelPositionsArray[Math.Min(curvedExperiment, reelPositionsArray.Length - 1)];
            string[] reelPositions;
            // If the chosen group is a single character or empty, the whole configured string is
            // split by commas instead.
            if (reelStartPositionString.Length > 1)
            {
                reelPositions = reelStartPositionString.Split(',');
            }
            else
            {
                reelPositions = config.ReelStartPositions.Split(',');
            }

            // The number of positions must match the reel count. On a mismatch, the error is
            // logged and all reels are left uninitialized.
            if (reelPositions.Length != config.ReelCount)
            {
                Debug.LogError(
                string.Format("Reel Config has {0} reels but starting symbols defines {1}. eg. {2}",
                    config.ReelCount,
                    reelPositions.Length,
                    config.ReelStartPositions));

                return;
            }
            
            for (int i = 0;i < config.ReelCount; i++)
            {
                SimpleReelView reel = Reels[i];
                reel.Init(config.Layout[i], visibleSymbolCount, i, config);
                // Int32.Parse throws if a position is not an integer.
                var reelPosition = Int32.Parse(reelPositions[i]);
                reel.SetPosition(reelPosition);                
            }// reels
        } // start position        
    }

    private double GetRetriggerCount()
    {
        // Returns zero when there is no config or the bet resource is Credits.
        double retfriggerCount = 0;
        if(Machine.Config == null)
        {
            return 0;
        }
        if (Machine.Config.BetResource == "Credits")
        {
            return 0;
        }
        foreach (var resource in LastSpinResult.Spin.AllWinnings())
        {
            // The match is case-insensitive. For example, with a bet resource of FreeSpins,
            // winnings of 5 FreeSpins and 3 freespins total 8.
            if (resource.Name.ToLower() == Machine.Config.BetResource.ToLower())
            {
                retfriggerCount += resource.Count;
            }
        }

        return retfriggerCount;
    }

    protected override void OnQueueEmpty()
    {
        // The idle handler runs before the base class handles the empty queue.
        if (OnIdle != null)
        {
            OnIdle.Invoke();
        }

        base.OnQueueEmpty();
    }

    public void ShowHypeObjects(bool visible)
    {
        // Every hype object is switched on or off together.
        foreach (GameObject go in HypeObjects)
        {
            go.SetActive(visible);
        }
    }

    /// <summary>
    /// Callback for when reel shifts are complete
    /// </summary>
    public virtual void OnShiftComplete(int reelIndex, int offset)
    {
    }

    public void FindWinningSymbolsWithPosition(List<Winning> winnings)
    {
        // A new list is created on each call, so wins from the previous spin never carry over.
        WinningSymbolsWithPosition = new List<SymbolWithPosition>();

        for (int i = 0; i < winnings.Count; i++)
        {
            // Line and scatter winnings add their symbols. Other winning types add nothing, and a
            // symbol that appears in several winnings is added once for each.
            if (winnings[i] is WinningLine)
            {
                // We have a winning line
                var winLine = winnings[i] as WinningLine;
                for (int j = 0; j < winLine.Symbols.Count; j++)
                {
                    WinningSymbolsWithPosition.Add(winLine.Symbols[j]);
                }
            }
            else if (winnings[i] is WinningScatter)
            {
                // We have a scatter win
                var winSymbol = winnings[i] as WinningScatter;
                for (int j = 0; j < winSymbol.Symbols.Count; j++)
                {
                    WinningSymbolsWithPosition.Add(winSymbol.Symbols[j]);
                }
            }
        }
    }

    public void TintOverTime(SimpleSymbol view, Color color, float seconds)
    {
        // A null view is ignored. Each tween is recorded so that KillSymbolTintTweens can stop it
        // later.
        if (view != null)
        {
            Tweener tweener = HOTween.To(view.Sprite, seconds,
                        new TweenParms().Prop("color", color));

            TintTweener.Add(tweener);
        }
    }

    public void UpdateWinningHighlight()
    {
        // Does nothing when dimming is disabled in the config.
        if (!(Machine.Config.DisableDimming))
        {
            var match = false;
            for (int i = 0; i < Reels.Count; i++)
            {
                // The image suffix on every reel is cleared. When there are no winning symbols,
                // this is the only change made.
                Reels[i].SetSymbolImageSuffix(string.Empty);
                if (WinningSymbolsWithPosition.Count > 0)
                {
                    for (int j = 0; j < Machine.Config.VisibleSymbolsPerReel; j++)
                    {
                        SimpleSymbol view = Reels[i].GetSymbolAtIndex(j);
                        if (view != null)
                        {
                            match = false;
                            for (int k = 0; k < WinningSymbolsWithPosition.Count; k++)
                            {
                                // A view is lit white when any winning symbol has the same name on
                                // the same reel, whatever its row. For example, a winning Cherry
                                // on reel 1 lights every visible Cherry on reel 1. Blank symbols
                                // never count as a match.
                                if (WinningSymbolsWithPosition[k].Symbol.Name == view.SymbolName &&
                                    view.SymbolName != "Blank" &&
                                    WinningSymbolsWithPosition[k].x == i)
                                {
                                    match = true;
                                    TintOverTime(view, new Color(1, 1, 1), TintTweenTime);
                                }
                            }

                            // Visible symbols that match no winning symbol are dimmed to 0.3 gray.
                            if (!match)
                            {
                                TintOverTime(view, new Color(0.3f, 0.3f, 0.3f), TintTweenTime);
                            }
                        }
                    }
                }
            }
        }
    }

    public void KillSymbolTintTweens()
    {
        // Every recorded tweener is killed and the list is emptied, so highlights from earlier
        // spins stop animating.
        if (TintTweener != null)
        {
            int tweenersToBeCleaned = TintTweener.Count;
            for (int i = 0; i < tweenersToBeCleaned; i++)
            {
                TintTweener[i].Kill();
            }                            
            TintTweener.Clear();
        }
    }

    public bool IsSecondaryMachine()
    {
        bool retVal = false;

        // Checks whether this view is the same object as the view of any secondary machine
        // registered on Root.
        foreach (SimpleMachineRoot.SecondaryMachine secondaryMachine in Root.SecondaryMachines)
        {
            if (secondaryMachine.View == this)
            {
                retVal = true;
            }
        }

        return retVal;
    }

    public virtual void UpdateFreespinCount(int count)
    {
        // Sets the spin button to its freespin state and displays the count.
        Root.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", count.ToString());
    }

    public void FadeAllSymbols()
    {
        // Does nothing when dimming is disabled in the config.
        if (!(Machine.Config.DisableDimming))
        {
            for (int i = 0; i < Reels.Count; i++)
            {
                var symbolViewList = Reels[i].GetSymbolViews();
                for (int j = 0; j < symbolViewList.Count; j++)
                {
                    SimpleSymbol view = symbolViewList[j];
                    // Fades every symbol view the reel returns, not only the visible rows, to
                    // FadeAmount gray. Blank symbols are skipped.
                    if (view != null && view.Symbol.Name != "Blank")
                    {
                        TintOverTime(view, new Color(FadeAmount, FadeAmount, FadeAmount), TintTweenTime);
                    }
                }
            }
        }
    }

    public void UpdatePaylineText(string text)
    {
        // Without a payline text mesh the text is not updated.
        if (PaylineText != null)
        {
            PaylineText.text = text;
        }
    }
}

/// <summary>
/// Pairs a name with a prefab. It is serializable so that arrays of it, such as
/// SymbolAnticipations, can be edited in the Unity inspector.
/// </summary>
[Serializable]
public class NamedPrefab
{
    public string Name;
    public GameObject Prefab;
    public bool AlwaysShowOnLine;
}
