using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiSlotView : MonoBehaviour
{
    public enum ViewState
    {
        Idle,
        Spinning,
        Stopping,
        QuickStopping,
    }

    // VARS SET BY ARTIST/DESIGNER (FROM PREFAB) //
    // One for each slot machine placed on screen.
    public List<SingleMachineView> MachineViews;
    public GameObject WinVFXPrefab;
    public GameObject BigWinVFXPrefab;

    // Sounds for rolling, also sequential sounds for bet adjustment
    public AudioClip[] SpinSounds;
    private int BetSoundIndex;
    private Boolean EnableSound;

    // VARS SET BY THE LOADER
    public UILogic UI { get; set; }
    // One for each slot machine that we represent
    public MultiGameLogic GameLogic { get; set; }

    // VARS SET AT RUNTIME (INTERNAL)
    // UI that has machine information
    private MultiMachineSpecificUI MachineUI { get; set; }
    // DYNAMIC SPLASH ADDITIONS
    private List<GameObject> WinVFX = new List<GameObject>();
    private ViewState State { get; set; }
    private System.Random Random = new System.Random();
    private Single LastSpinClick { get; set; }
    private Boolean SpinDown { get; set; }

    /*
     * 
     * CONFIG AND INITIALIZATION
     * 
     */
    // This should only get called when my SingleMachineViews are completely initialized
    private void Start()
    {
        // Init MachineViews with their machine logic (our GameLogic has initialized all our machines in its constructor)
        var machines = this.GameLogic.Machines;
        // Counts only non-null views, so a null entry is skipped without using up a machine; views
        // past the machine count get no Setup.
        Int32 iMachineLogic = 0;
        foreach (var machineView in this.MachineViews)
        {
            if (machineView == null)
            {
                continue;
            }
            if (iMachineLogic < machines.Count)
            {
                machineView.Setup(machines[iMachineLogic]);
            }
            ++iMachineLogic;
        }
        
        // Find the UI in the scene (so we don't need to add it as a prefab)
        this.UI = GameObject.FindObjectOfType(typeof(UILogic)) as UILogic;
        // If no UILogic is found, InitUI never runs, so no UI or GameLogic listeners are added.
        if (this.UI == null)
        {
            Debug.LogError("Failed to find UILogic in scene");
            return;
        }
        
        // Init our UI
        this.UI.Camera.clearFlags = CameraClearFlags.Depth;
        this.InitUI();

        // Init our state
        this.State = ViewState.Idle;
        // Sound is turned on only after this call, so any OnBetChange it raises during start-up
        // updates the bet button without a bet sound.
        this.GameLogic.AdjustBet(0);
        this.EnableSound = true;
    }

    // Cleans up everything set up in Start() and prepares for another load.
    private void OnDestroy()
    {
        // Remove listeners from GameLogic
        this.GameLogic.OnBetChange -= this.OnBetChanged;

        // Remove listeners from UI
        this.UI.OnUISpin_Down -= this.UISpin_Down;
        this.UI.OnUISpin_Up -= this.UISpin_Up;
        this.UI.OnUIAddBet -= this.UIAddBet;
        this.UI.OnUISubBet -= this.UISubBet;
        this.UI.OnUIMaxBet -= this.UIMaxBet;
        this.UI.OnGotoLobby -= this.UI_OnGotoLobby;
        this.UI.OnUIMenuClicked -= this.UI_OnUIMenuClicked;
        this.UI.OnDisplayingHelp -= InfoButton_OnClick;

        // Remove listeners from the MachineUI
        if (this.MachineUI != null)
        {
            this.MachineUI.InfoButton.OnClick -= this.InfoButton_OnClick;
        }

        // Tells the UI to tear down the machine-specific UI elements we set up in InitUI, (MultiMachineSpecificUI)
        this.UI.DestroyMachineUI();
        
        // Release references
        this.GameLogic = null;
        this.MachineUI = null;
        this.MachineViews = null;
        this.UI = null;
    }

    private void InitUI()
    {
        SingleLineSlotMachine firstMachine = this.GameLogic.Machines[0];
        // Set before InitMachineUI so the UI built from this config is of the "Multi" type.
        firstMachine.Config.MachineUIType = "Multi";
        this.UI.InitMachineUI(firstMachine.Config);

        // Add a listener to the info button
        this.MachineUI = this.UI.CurrentSlotMachineUI as MultiMachineSpecificUI;
        if (this.MachineUI != null)
        {
            this.MachineUI.InfoButton.OnClick += this.InfoButton_OnClick;
        }
                
        this.UI.TournamentWindow.gameObject.SetActive(false);

        // Show the regular 2D game camera, which displays machine images.
        this.UI.Camera.gameObject.SetActive(true);

        // Initialize the UI
        this.UI.CurrentSlotMachineUI.UpdateBetButton(false, false);
        this.UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
        this.UI.UIAdjustmentsAllowed = true;
        this.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true, false);
        this.UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
        this.UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true);
        // The bet list is looked up ten levels above the player's own; with only one bet there is
        // nothing to step between, so the bet buttons are disabled.
        List<Bet> bets = firstMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10);
        if (bets.Count == 1)
        {
            this.UI.CurrentSlotMachineUI.SetBetButtonStates(false);
        }
        else
        {
            this.UI.CurrentSlotMachineUI.SetBetButtonStates(true);
        }
        tk2dUIManager.Instance.UICamera = this.UI.Camera;

        // Set up the UI listeners for changes in the GameLogic
        this.GameLogic.OnBetChange += this.OnBetChanged;

        // Set up the UI listeners
        this.UI.OnUISpin_Down += this.UISpin_Down;
        this.UI.OnUISpin_Up += this.UISpin_Up;
        this.UI.OnUIAddBet += this.UIAddBet;
        this.UI.OnUISubBet += this.UISubBet;
        this.UI.OnUIMaxBet += this.UIMaxBet;
        this.UI.OnGotoLobby += this.UI_OnGotoLobby;
        this.UI.OnUIMenuClicked += this.UI_OnUIMenuClicked;
        this.UI.OnDisplayingHelp += this.InfoButton_OnClick;

        this.UI.ActivateUI();
    }

    private void UI_OnUIMenuClicked()
    {
        UI.OpenMenu("slotmachine");
    }

    // This gets called by both the help button and the machine's info button.
    private void InfoButton_OnClick()
    {
        SingleLineSlotMachine machine = this.GameLogic.Machines[0];

        IndividualMachineInfoDialog dialog = this.UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>("IndividualMachineInfoDialog");
        dialog.Init(machine.Config, IndividualMachineInfoDialog.INFO_BUTTON);
        dialog.OnPlayClicked += this.individualMachineInfoDialog_OnPlayClicked;
        UI.DialogManager.Queue(dialog, false);
    }

    private void individualMachineInfoDialog_OnPlayClicked()
    {
        SingleLineSlotMachine machine = this.GameLogic.Machines[0];

        // Show tutorial for machine when first entering
        StatsManager.Instance.QuickEvent("Machine_HelpClosed");
        UserManager.Instance.User.SetViewedHelpForMachine(machine.Config.Name);
        this.UI.ActivateUI();
        this.UI.Modal = ModalMode.Off;    
    }

    /*
    * 
    * UI EVENT HANDLERS
    * 
    */
    private void UI_OnGotoLobby(object sender, EventArgs e)
    {
        // Leaving for the lobby, like the bet changes below, is ignored unless the machines are
        // idle.
        if (this.State != ViewState.Idle) return;
        
        // Load the lobby!
        Application.LoadLevel("LobbyLoader");
    }

    private void UIMaxBet()
    {
        if (this.State != ViewState.Idle) return;

        // Handle the max bet event
        this.GameLogic.AdjustBet(1, 0, true);
    }

    private void UISubBet()
    {
        if (this.State != ViewState.Idle) return;

        // Handle the sub bet event
        this.GameLogic.AdjustBet(-1);
    }

    private void UIAddBet()
    {
        if (this.State != ViewState.Idle) return;

        // Handle the add bet event
        this.GameLogic.AdjustBet(1);
    }

    /// <summary>
    /// Updates the total bet display and steps through the ascending bet sounds, one step up or
    /// down per change.
    /// </summary>
    private void OnBetChanged(Double previousBet, Double newBet, Boolean canDecrease, Boolean canIncrease)
    {
        // Bet button always has the total bet
        this.UI.CurrentSlotMachineUI.Bet = newBet;
        this.UI.CurrentSlotMachineUI.UpdateBetButton(canIncrease, canDecrease);
        if (!this.EnableSound) return;

        // Check for a bet change amount
        if (previousBet != newBet)
        {
            if (newBet > previousBet)
            {
                ++this.BetSoundIndex;
            }
            else
            {
                --this.BetSoundIndex;
            }
        }

        // Make sure we are in bounds
        if (this.BetSoundIndex < 1)
        {
            this.BetSoundIndex = 1;
        }
        else if (this.BetSoundIndex > 5)
        {
            this.BetSoundIndex = 5;
        }

        // Play the sound
        AudioClip audioClip = Resources.Load<AudioClip>("Audio/Sound_BetAscending0" + this.BetSoundIndex);
        if (audioClip != null)
        {
            SlotsAudioManager.Instance.Play(audioClip, 1f, 0, -1);
        }
    }

    // Starts or stops the spin cycle
    private void UISpin_Down()
    {
        // For autospin mode, a second press of the down button will cancel it:
        if (this.GameLogic.AutoSpinning)
        {
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }
        // Any press clears autospin, so the tests below see AutoSpinning as false.
        this.GameLogic.AutoSpinning = false;

        // If spin is pressed while something's already going, that's a stop!
        if (this.State != ViewState.Idle && !this.GameLogic.AutoSpinning)
        {
            // A press during a spin quick-stops it and returns before the hold timer, so it cannot
            // start autospin.
            this.QuickStop();
            return;
        }
        else if (this.State != ViewState.Idle)
        {
            return;
        }

        // Begin spin process
        if (!this.GameLogic.AutoSpinning)
        {
            UISpin();
        }

        // This Coroutine checks whether the player holds down the spin button a little longer than a regular click, 
        // at which point it enters full autospin mode.
        SpinDown = true;
        LastSpinClick = Time.time;
        StartCoroutine(HoldSpin());
    }


    private void UISpin_Up()
    {
        SpinDown = false;
    }

    private IEnumerator HoldSpin()
    {
        yield return new WaitForSeconds(1f);

        if (SpinDown && Time.time - LastSpinClick >= 0.9)
        {
            this.GameLogic.AutoSpinning = true;
            UI.CurrentSlotMachineUI.SetSpinButtonState("autospin");
            // If a spin is already running, only the flag is set; the next spin comes from the
            // Invoke at the end of OnSpinning.
            if (State == ViewState.Idle)
            {
                UISpin();
            }
        }
        yield return null;
    }

    private void UISpin()
    {
        UI.CurrentSlotMachineUI.ClearForSpin();

        // If we can't spin, the little man should come out
        if (!this.GameLogic.CanSpin())
        {
            // Returns with State still Idle, so no spin coroutine is started.
            this.UI.DisplayOutOfCreditsDialog(null);
            StatsManager.Instance.LogEvent("outOfCredits", new Dictionary<string, object> {
                { "level", UserManager.Instance.User.Level.LevelNum.ToString() },
                { "machine", UserManager.Instance.LastMachineSpunInSession },
                { "isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1 }
            });
            return;
        }

        // Send a bunch of spin telemetry:
        User user = UserManager.Instance.User;
        // Read before GameLogic.Spin so the display can show the cost taken off; e.g. a bet of 50
        // on 3 machines gives a betCost of 150.
        Double oldCredits = user.Credits;
        Double betCost = user.BetAmount * this.GameLogic.Machines.Count;
        String machineName = this.GameLogic.MultiMachineConfig.Name;
        StatsManager.Instance.AppendHeartbeatStatsData("Outflow", machineName, betCost);
        StatsManager.Instance.AppendHeartbeatStatsData("Spins", machineName, 1);
        if (!user.Stats.HasSpunOnceThisSession)
        {
            user.Stats.HasSpunOnceThisSession = true;
            StatsManager.Instance.LogEvent("firstSpinClick", new Dictionary<string, object>
            {
                {
                    "playerLevel", user.Level.LevelNum.ToString()
                },
                {
                    "machine", machineName
                },
                {
                    "betSize", betCost.ToString()
                },
                {
                    "isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1
                }
            });
        }

        // Let the logic object perform the spin
        List<Spin> spinResults = this.GameLogic.Spin();
        
        UI.CurrentSlotMachineUI.HideProgressiveToasters(true);
        UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false);

        // Update UI
        UI.CurrentSlotMachineUI.UpdateCredits(oldCredits - betCost, true);
        UI.CurrentSlotMachineUI.SetSpinButtonState(this.GameLogic.AutoSpinning ? "autospin" : "default");

        // Play spin sound
        PlaySpinSound();

        // Start all of the reels up
        foreach (var machineView in this.MachineViews.Where(view => view != null).Take(spinResults.Count))
        {
            machineView.ResetEverything();
            machineView.StartSpinning();
        }

        // Clear out any previous win vfx
        if (this.WinVFX.Count > 0)
        {
            foreach (GameObject vfx in this.WinVFX)
            {
                GameObject.Destroy(vfx);
            }
            this.WinVFX.Clear();
        }

        // Flash win
        UI.CurrentSlotMachineUI.FlashWin();

        // Move to next state (spinning)
        this.State = ViewState.Spinning;

        // Do reel stopping logic and everything else that happens after a spin
        StartCoroutine(this.OnSpinning(spinResults));
    }

    /// <summary>
    /// Drives one spin from reel stops to payout, telemetry, level-up and challenge checks, then
    /// schedules the next autospin.
    /// </summary>
    private IEnumerator OnSpinning(List<Spin> spinResults)
    {
        // Check config to see if we have enough time
        SlotConfig firstMachineConfig = this.GameLogic.Machines[0].Config;
        Single spinTime = firstMachineConfig.SpinTimeBeforeFirstStop;
        Single reelStopTime = firstMachineConfig.SpinTimeBetweenEachStop;
        Single endTime = Time.time + spinTime;
        // Exits early if QuickStop changes the state during the wait.
        while (this.State == ViewState.Spinning && Time.time < endTime)
        {
            yield return null;
        }

        // Transition to stopping
        if (this.State == ViewState.Spinning)
        {
            this.State = ViewState.Stopping;
        }

        // Stop reels and play any anticipation
        Double creditWinnings = 0;
        Int32 machineIndexWithBiggestWin = 0;
        Double biggestWinForMachine = 0;
        List<SingleMachineView> machineViews = this.MachineViews.Where(view => view != null).ToList();
        for (Int32 machineIndex = 0; machineIndex < Math.Min(machineViews.Count, spinResults.Count); ++machineIndex)
        {
            SingleMachineView machineView = machineViews[machineIndex];
            
            // Stop remaining reels at their predetermined positions
            SpinResult spinResult = spinResults[machineIndex].Result;
            List<Int32> stopPositions = spinResult.FinalPositions;
            List<Int32> anticipationSymbols = spinResult.AnticipationResults.Reels;
            // stopPositions is indexed by reel, so it needs at least as many entries as the view
            // has reels.
            for (Int32 reelIndex = 0; reelIndex < machineView.Reels.Count; ++reelIndex)
            {
                ReelView reel = machineView.Reels[reelIndex];
                reel.CompleteSpinAt(stopPositions[reelIndex], false, anticipationSymbols);

                // Pause between reel stops
                if (this.State == ViewState.Stopping)
                {
                    // Pause per reel is a third of the configured gap; e.g. 0.3s gives 0.1s
                    // between reel stops.
                    yield return new WaitForSeconds(reelStopTime / 3f);
                }
            }

            // Get winnings for this machine
            List<Resource> winnings = spinResults[machineIndex].AllWinnings();
            if (winnings.Count > 0)
            {
                Double winAmount = 0;
                foreach (Resource win in winnings)
                {
                    if (win.Name == "Credits")
                    {
                        winAmount += win.Count;
                    }
                }
                creditWinnings += winAmount;

                // Track which machine has the biggest win for the audio
                if (winAmount > biggestWinForMachine)
                {
                    biggestWinForMachine = winAmount;
                    machineIndexWithBiggestWin = machineIndex;
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
        
        // SHOW RESULTS
        Int32 largestWinMultiplier = 0;
        for (Int32 machineIndex = 0; machineIndex < Math.Min(machineViews.Count, spinResults.Count); ++machineIndex)
        {
            SingleMachineView machineView = machineViews[machineIndex];

            // Check win
            List<Resource> winnings = spinResults[machineIndex].AllWinnings();
            if (winnings.Count == 0)
            {
                machineView.DimEverything();
            }
            else
            {
                // Winner, winner!

                // Display winning symbols, highlight winners
                // Calculate winning multiplier for this machine
                Double winAmount = 0;
                foreach (Resource win in winnings)
                {
                    if (win.Name == "Credits")
                    {
                        winAmount += win.Count;
                    }
                }
                // Whole-number multiplier, truncated; e.g. 250 credits on a bet of 100 gives 2.
                Int32 winMultiplier = (Int32)(winAmount / spinResults[machineIndex].BetAmount);
                this.SpawnWinVFX(winMultiplier >= machineView.Machine.Config.BigWinThreshold, machineView);

                // Track which machine has the biggest win for telemetry
                if (winMultiplier > largestWinMultiplier)
                {
                    largestWinMultiplier = winMultiplier;
                }

                // Display symbols and emphasize the centerline symbols
                machineView.FocusCenterlineSymbols();
            }
            
            // Inform challenge manager of the machines spin
            ChallengeManager.Instance.OnSpinResult(spinResults[machineIndex], machineView.Machine.Config);
        }

        // Handle wins
        String machineName = this.GameLogic.MultiMachineConfig.Name;
        User user = UserManager.Instance.User;

        // Send a bunch of telemetry
        if (creditWinnings > 0)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", machineName, creditWinnings);

            // Add to stats machine-by-machine
            Double betAmount = user.BetAmount * this.GameLogic.Machines.Count;
            Double winRatio = (betAmount > 0) ? creditWinnings / betAmount : 0;
            UserManager.Instance.User.Stats.TrackWinMultiplier(machineName, winRatio);
        }

        // Send our spin telemetry first.  (We don't need to send separate telemetry for the 2nd and 3rd machines)
        DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        var timestamp = Math.Round((DateTime.UtcNow - epochStart).TotalSeconds);
        StatsManager.Instance.AppendSpinStatsData(user.Stats.SpinCount, user.GetResource(machineName + "_SpinCount").Count, largestWinMultiplier, "", machineName, "", timestamp, user.BetAmount);
        
        // Prompt for an app store review if enough credits were won
        if (UI.TryRateAppFlow(largestWinMultiplier))
        {
            // Don't force the player to autospin while he's out for his cigarette break
            this.GameLogic.AutoSpinning = false;
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }

        // If we won credits, count up to our new credit count
        if (creditWinnings > 0)
        {
            UI.CurrentSlotMachineUI.UpdateWin(creditWinnings);
        }

        // If something was won, play the win music/sfx
        if (biggestWinForMachine > 0)
        {
            // Only the single machine with the biggest credit win picks the win sound.
            String winSoundName = this.GameLogic.Machines[machineIndexWithBiggestWin].Config.GetWinSound(biggestWinForMachine, UserManager.Instance.User.BetAmount);
            if (!String.IsNullOrEmpty(winSoundName))
            {
                SlotsAudioManager.Instance.PlaySound(winSoundName, this.GameLogic.MultiMachineConfig.Name);
            }
        }

        // Update credits (force flush)
        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, true);

        // Back to idle state
        this.State = ViewState.Idle;

        // Check for level ups and other post spin logic
        Boolean didLevelUp = user.CheckLevelUp();
        if (didLevelUp)
        {
            // Report level-up related telemetry:
            StatsManager.Instance.LogEvent("levelUp", new Dictionary<string, object> {
                { "level", user.Level.LevelNum.ToString() }
            }, true);
            StatsManager.Instance.Milestone("level_" + user.Level.LevelNum);
            if (user.Level.CreditGrant > 0)
            {
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", user.Level.CreditGrant);
            }

            // Stop auto-spin on level-up
            this.GameLogic.AutoSpinning = false;
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");

            // Show the level-up dialog
            UI.ShowLevelUpDialog(user.Level, false, 0);

            // If there's an active sale, let's show the "new levelup" sale dialog
            Sale sale = SaleManager.Instance.ActiveSale;
            if (sale != null)
            {
                // Activate the sale badge on the machine UI
                SaleBadge saleBadge = this.UI.CurrentSlotMachineUI.GetComponent<SaleBadge>();
                if (saleBadge != null)
                {
                    saleBadge.Activate();
                }

                // Show the sale dialog once
                if (!UserManager.Instance.HasSeenLevelupSale)
                {
                    this.UI.ShowSaleDialog(null);
                    UserManager.Instance.HasSeenLevelupSale = true;
                }
            }

        }

        // Check if a challenge has been completed
        Challenge challenge = ChallengeManager.Instance.ActiveChallenge;
        if (challenge != null && ChallengeManager.Instance.IsCompleted(challenge))
        {
            ChallengeManager.Instance.InitChallengeDialog(this.UI, challenge, "completion");
        }

        // Check for auto spinning and make the next spin after a delay
        if (this.GameLogic.AutoSpinning)
        {
            // TrySpin is called by name after 1s and checks for Idle again, since the player may
            // have started a spin in the meantime.
            Invoke("TrySpin", 1f);
        }
    }

    private void TrySpin()
    {
        if (this.State == ViewState.Idle)
        {
            this.UISpin();
        }
    }

    /// <summary>
    /// When big is true but no big prefab is set, the regular win effect is used instead; spawned
    /// effects are attached to the machine and kept in WinVFX so the next spin can destroy them.
    /// </summary>
    private void SpawnWinVFX(Boolean big, SingleMachineView machineView)
    {
        GameObject go = null;
        if (big && this.BigWinVFXPrefab != null)
        {
            go = GameObject.Instantiate(this.BigWinVFXPrefab) as GameObject;
        }
        else if (this.WinVFXPrefab != null)
        {
            go = UnityEngine.Object.Instantiate(this.WinVFXPrefab) as GameObject;
        }

        if (go != null)
        {
            go.transform.parent = machineView.transform;
            go.transform.localPosition = Vector3.zero;
            this.WinVFX.Add(go);
        }
    }

    private void PlaySpinSound()
    {
        // With no clips assigned, the spin plays silently.
        if (this.SpinSounds == null || this.SpinSounds.Length == 0) return;

        Int32 index = this.Random.Next(this.SpinSounds.Length);
        SlotsAudioManager.Instance.Play(this.SpinSounds[index], 1f, 0, -1);
    }

    /// <summary>
    /// Stops all audio currently playing; the state change is read by OnSpinning to skip the
    /// remaining waits.
    /// </summary>
    private void QuickStop()
    {
        SlotsAudioManager.Instance.Stop();
        this.State = ViewState.QuickStopping;
    }
}
