/*
 * Runs a round of free spins. On entry it clears the win display and the auto-spin total, sets the
 * reel speed and hands control to the spinning state. The round ends when the view reports it
 * cannot afford another spin. The total is then saved, sticky symbols and the machine's buffs are
 * cleared, and a white flash returns to the main slot, after which the total is added to the last
 * spin as a BonusWinning.
 */
using Engine;
using UnityEngine;

// The game state whenever the slot machine is in free spin transition.
public class FreeSpinGameState : GameState
{
	double TotalWinnings = 0;
	
    public FreeSpinGameState()
    {
    }
    
    public override void EnterState()
    {
        base.EnterState();
        Game.UI.CurrentSlotMachineUI.UpdateWin(0, false, false);
        (CurrentSlot as AutoSpinSlotsStateMachine) .TotalWinnings = 0;
        (CurrentSlot as AutoSpinSlotsStateMachine).View.OnCannotAffordSpin += FreeSpinGameState_OnCannotAffordSpin;
        (CurrentSlot as AutoSpinSlotsStateMachine).View.SetReelSpinSpeed(CurrentSlot.View.Config.SpinningSpeed);
        (CurrentSlot as AutoSpinSlotsStateMachine).TransitionTo(new SpinningGameState());
    }

    /// <summary>
    /// This handler ends the free-spin round and removes itself, so it runs once per entry.
    /// </summary>
    private void FreeSpinGameState_OnCannotAffordSpin(object sender, System.EventArgs e)
    {
		TotalWinnings = (CurrentSlot as AutoSpinSlotsStateMachine).TotalWinnings;
		
        (CurrentSlot as AutoSpinSlotsStateMachine).View.WipeStickySymbols();

        var user = UserManager.Instance.User;
		user.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);
		
        (CurrentSlot as AutoSpinSlotsStateMachine).View.OnCannotAffordSpin -= FreeSpinGameState_OnCannotAffordSpin;
        
        Game.TransitionMidway += Game_TransitionMidway;
        
        // Only the config value "Quick" selects the fast flash; any other value, including null,
        // uses the normal flash.
        if (CurrentSlot.SlotMachine.Config.FreespinTransition == "Quick")
        {
            Game.Transition(TransitionTarget.MainSlot, TransitionType.FlashWhiteFast, null);
        }
        else
        {
            Game.Transition(TransitionTarget.MainSlot, TransitionType.FlashWhite, null);
        }

        Game.TransitionComplete += Game_TransitionComplete;
    	AdManager.Instance.TriggerAdHook("during_bonus_end_transition", true);
    	AdManager.Instance.WaitingForPostBonusAd = true;
    }
    
    private void Game_TransitionMidway(object sender, System.EventArgs e)
    {
        Game.UI.CurrentSlotMachineUI.HideFreeSpinCount(false);
        Game.TransitionMidway -= Game_TransitionMidway;
    }

    private void Game_TransitionComplete(object sender, System.EventArgs e)
    {
        Game.TransitionComplete -= Game_TransitionComplete;
	    CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));
        StateMachine.TransitionTo(new PlayingGameState());
        CurrentSlot.View.RaiseWaitComplete();
        // While autospinning, HideFreeSpinCount is called again with true, after the midway
        // handler called it with false.
        if (Game.Autospinning)
        {
            Game.UI.CurrentSlotMachineUI.HideFreeSpinCount(true);
        }
    }
    
    public override void ExitState()
    {
        
        base.ExitState();
    }
}
