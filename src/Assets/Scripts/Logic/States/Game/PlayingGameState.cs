/*
 * Runs the slot screen while the player spins. On entry it listens for the slot view's free-spin
 * and bonus-round events and the game's lobby and direct-jump events, and it allows UI
 * adjustments. A bonus or free spin starts a screen transition picked from the machine's config,
 * then waits for the game's TransitionMidway and TransitionComplete events. Only when the
 * transition completes does it move to BonusGameState or FreeSpinGameState. A lobby or direct-jump
 * request clears the machine's buffs and changes state at once.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

// The game state when the player is using the slot machine UI.
public class PlayingGameState : GameState
{
    private double winningsForDouble;
    private string parentForDouble;

    public PlayingGameState()
    {
    }
    
    public override void EnterState()
    {
        base.EnterState();
        // ExitState does not remove these handlers. Each path that leaves this state removes the
        // ones it added, so any new exit path must do the same.
        CurrentSlot.View.OnFreeSpin += CurrentSlot_OnFreeSpin;
        CurrentSlot.View.OnBonusRound += View_OnBonusRound;
        Game.OnGotoLobby += Game_OnGotoLobby;
        Game.OnDirectSlotJump += Game_OnDirectSlotJump;
        Game.UI.UIAdjustmentsAllowed = true;
    }

    void View_OnBonusRound (object sender, EventArgs e)
    {
        Debug.Log("Entering Bonus Round");

        // Both view handlers are dropped first, so a second bonus or free-spin trigger cannot
        // start another transition while this one runs.
        CurrentSlot.View.OnFreeSpin -= CurrentSlot_OnFreeSpin;
        CurrentSlot.View.OnBonusRound -= View_OnBonusRound;
        
        Game.TransitionMidway += Game_TransitionMidway;
        Game.TransitionComplete += Bonus_TransitionComplete;

        // The progressive target is used only for a progressive machine with a qualifying bet. In
        // both branches, a same-screen bonus switches instantly onto the main slot with no dialog.
        // A separate screen fades through black behind a tap-to-begin dialog.
        if (GameLogic.IsMachineProgressive(CurrentSlot.SlotMachine.Config.Name) && Game.IsQualifyingBet)
        {
			if (Game.SameScreenBonusRound)
			{
				Game.Transition(TransitionTarget.Progressive, TransitionType.Instant, null, Game.MainSlot);
			}
			else
			{
				Game.Transition(TransitionTarget.Progressive, TransitionType.FadeBlack, new TouchToBeginTransitionDialog(), null);
			}
        }
        else
        {
			if (Game.SameScreenBonusRound)
			{
				Game.Transition(TransitionTarget.Bonus, TransitionType.Instant, null, Game.MainSlot);
			}
			else
			{
				Game.Transition(TransitionTarget.Bonus, TransitionType.FadeBlack, new TouchToBeginTransitionDialog(), null);
			}
        }
        StatsManager.Instance.FTUEBonus();
    }
    
    private void Game_TransitionMidway(object sender, EventArgs e)
    {
        // Once we are done transitioning to a new scene, deactivate the slot machine UI.
        Game.TransitionMidway -= Game_TransitionMidway;
        Game.DeactivateUI();
    }

    private void Bonus_TransitionComplete(object sender, EventArgs e)
    {
        Debug.Log("TRANSITION COMPLETE TO BONUS");

        // The lobby and jump handlers stay attached during the transition, so those requests are
        // still handled until this point.
        Game.OnGotoLobby -= Game_OnGotoLobby;
        Game.OnDirectSlotJump -= Game_OnDirectSlotJump;
        Game.TransitionComplete -= Bonus_TransitionComplete;
        StateMachine.TransitionTo(new BonusGameState());
    }

    private void Game_OnGotoLobby(object sender, EventArgs e)
    {
        var user = UserManager.Instance.User;
        // Buffs are cleared only when the user, buff manager, slot and machine all exist;
        // otherwise the lobby load still goes ahead.
        if (user != null && user.BuffManager != null && CurrentSlot != null && CurrentSlot.SlotMachine != null)
        {
            user.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);
        }
        /// When we are in the slot game state and the lobby button was hit, load the lobby scene
        /// and go to the init loading game state.
        
        Debug.Log("Going");
        
        if (Game != null)
        {
            Game.OnGotoLobby -= Game_OnGotoLobby;
            Game.OnDirectSlotJump -= Game_OnDirectSlotJump;
            Game.LoadLobby();
        }
        else
        {
            Debug.LogError("OnGotoLobbyError - Game is null, this shouldn't happen.");
        }
        Debug.Log("Gone");
        // The state changes even when Game is null; that case only logs an error.
        StateMachine.TransitionTo(new InitLoadingGameState());
        Debug.Log("Done Transitioning");

        // PopSurvey reads the current slot's config name, so it runs only if the game and slot are
        // still available.
        if (Game == null || CurrentSlot == null || CurrentSlot.SlotMachine == null)
        {
            return;
        }

        PopSurvey();
    }

    private void PopSurvey()
    {
        var missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
        // No survey is shown whenever a MissionAppConfig is present.
        if (missionConfig != null)
        {
            return;
        }
        
        var user = UserManager.Instance.User;
        var spinCount = user.GetResource(CurrentSlot.SlotMachine.Config.Name + "_SpinCount").Count;
        var npsRated = user.GetResource(CurrentSlot.SlotMachine.Config.Name + "_NPSRated").Count;
        var npsDismissedTime = user.GetResource("NPSDismissedTime").Count;
        // This counts seconds since DateTime.MinValue, so timeSince only means elapsed time if
        // NPSDismissedTime uses the same scale.
        var curtime = DateTime.UtcNow.Subtract(DateTime.MinValue).TotalSeconds;
        
        var timeSince = curtime - npsDismissedTime;

        var spinsRequired = 100;
        // 259200 seconds is three days. For example, 101 spins, never rated, and dismissed 345600
        // seconds ago queues the dialog, but exactly 100 spins does not, because the test is
        // strictly greater.
        var durationRequired = 259200;

        if (spinCount > spinsRequired && npsRated == 0 && timeSince > durationRequired)
        {
            var dialog = Game.UI.DialogManager.CreateDialog<NPSDialog>("NPSDialog");
            dialog.Init(CurrentSlot.SlotMachine.Config.Name, spinCount);
            Game.UI.DialogManager.Queue(dialog);
        }
    }

    private void CurrentSlot_OnFreeSpin(object sender, FreeSpinEventArgs e)
    {
        Debug.Log("FREE SPIN TIME");

        CurrentSlot.View.OnFreeSpin -= CurrentSlot_OnFreeSpin;
        CurrentSlot.View.OnBonusRound -= View_OnBonusRound;

        // A trade source overrides the config: it always uses a fast white flash with a
        // TradeDialog, whatever FreespinTransition says.
        if (!string.IsNullOrEmpty(e.TradeSource))
        {
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhiteFast, new TradeDialog() {TradeSource = e.TradeSource});
        }
        else if (CurrentSlot.SlotMachine.Config.FreespinTransition == "SelectMultiplier")
        {
            string picked;
            List<string> unpicked;
            // The buff manager fills picked and unpicked, and the pick dialog shows them.
            UserManager.Instance.User.BuffManager.BuildBuffForMultiplierFreespins(CurrentSlot.SlotMachine.Config.Name, out picked, out unpicked);
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhite, new PickRewardTransitionDialog() {PickedValue = picked, UnpickedValue = unpicked});
        }
        else if (CurrentSlot.SlotMachine.Config.FreespinTransition == "Quick")
        {
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhiteFast, null);
        }
        else
        {
            Game.Transition(TransitionTarget.FreeSpinSlot, TransitionType.FlashWhite, new TouchToBeginTransitionDialog());
        }
        // These handlers are attached after Transition returns, so they only catch events raised
        // after that call.
        Game.TransitionComplete += FreeSpin_TransitionComplete;
        Game.TransitionMidway += Game_TransitionMidway2;
        StatsManager.Instance.FTUEFreeSpin();
    }
    
    private void Game_TransitionMidway2(object sender, EventArgs e)
    {
        // Midway through the transition, switch the spin button to show the free spin count.
        Game.TransitionMidway -= Game_TransitionMidway2;
        Game.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", UserManager.Instance.User.GetResource("FreeSpin").Count.ToString());
    }

    private void FreeSpin_TransitionComplete(object sender, EventArgs e)
    {
        Game.OnGotoLobby -= Game_OnGotoLobby;
        Game.OnDirectSlotJump -= Game_OnDirectSlotJump;
        Game.TransitionComplete -= FreeSpin_TransitionComplete;
        StateMachine.TransitionTo(new FreeSpinGameState());
    }
    
    private void Game_OnDirectSlotJump(object sender, EventArgs e)
    {
        Game.OnGotoLobby -= Game_OnGotoLobby;
        // Unlike the lobby path, this does no null checks and loads no lobby. It goes straight to
        // LobbyGameState, whose TransitionComplete moves to a new PlayingGameState.
        Game.OnDirectSlotJump -= Game_OnDirectSlotJump;

        var user = UserManager.Instance.User;
        user.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);

        StateMachine.TransitionTo(new LobbyGameState());
    }

    public override void ExitState()
    {
        // Every exit turns this off, reversing the setting made in EnterState.
        Game.UI.UIAdjustmentsAllowed = false;
        base.ExitState();
    }
}
