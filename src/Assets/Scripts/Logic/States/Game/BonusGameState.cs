/*
 * Drives the slot game while a bonus runs. On entry it clears any leftover bonus state and starts
 * the first state that matches the bonus machine's type. When the bonus view reports completion,
 * it saves the total and fades back to the main slot. Once that transition ends, it adds the total
 * as a BonusWinning to the last spin and returns to playing.
 */
using Engine;
using UnityEngine;

// The game state whenever the slot machine is in Bonus transition.
public class BonusGameState : GameState
{
	double TotalWinnings = 0;
    public BonusGameState()
    {
    }
    
    public override void EnterState()
    {
        base.EnterState();
        
        // A leftover state is exited and cleared first, so its ExitState cleanup runs and
        // TransitionTo starts with no current state.
        if (CurrentBonus.CurrentState != null)
        {
            CurrentBonus.CurrentState.ExitState();
            CurrentBonus.CurrentState = null;
        }
        
        CurrentBonus.View.OnComplete += View_OnComplete;
        // The machine type picks the starting state. A machine that matches none of these types
        // gets no initial state from this method.
        if (CurrentBonus.Machine is PickRandomBonusMachine)
        {
            CurrentBonus.TransitionTo(new PickRandomGameState());
        }
        else if (CurrentBonus.Machine is DealNoDealBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartDealNoDealState());
        }
        else if (CurrentBonus.Machine is MoneyBagsBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartMoneyBagsState());
        }
        else if (CurrentBonus.Machine is FindPairBonusMachine)
        {
            CurrentBonus.TransitionTo(new FindPairGameState());
        }
        else if (CurrentBonus.Machine is HiLoBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartHiLoState());
        }
        else if (CurrentBonus.Machine is WheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new WheelGameState());
        }
        else if (CurrentBonus.Machine is PachinkoBonusMachine)
        {
            CurrentBonus.TransitionTo(new PachinkoBonusState());
        }
        else if (CurrentBonus.Machine is PyramidProgressiveMachine)
        {
			CurrentBonus.TransitionTo(new PyramidProgressiveGameState());
        }
        else if (CurrentBonus.Machine is MegaWheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new MegaWheelGameState());
        }
        else if (CurrentBonus.Machine is TripleWheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new TripleWheelGameState());
        }
    }
	

    private void View_OnComplete()
    {
        CurrentBonus.View.OnComplete -= View_OnComplete;
        // The total is copied before the fade so that Game_TransitionComplete adds the amount as
        // it stood at completion.
        TotalWinnings = CurrentBonus.TotalWinnings;
        
        // TransitionComplete is subscribed before Transition is called, and TransitionMidway after
        // it. Each handler removes itself when it runs.
        Game.TransitionComplete += Game_TransitionComplete;
        Game.Transition(TransitionTarget.MainSlot, TransitionType.FadeBlack, null);
        Game.TransitionMidway += Game_TransitionMidway;
    	AdManager.Instance.TriggerAdHook("during_bonus_end_transition", true);
    	AdManager.Instance.WaitingForPostBonusAd = true;
        StatsManager.Instance.AppendHeartbeatStatsData("Bonus", Game.CurrentSlotMachine.Config.Name, 1);
    }

    private void Game_TransitionMidway(object sender, System.EventArgs e)
    {
        // Once we are done transitioning to a new scene, reactivate the slot machine UI.
        Game.TransitionMidway -= Game_TransitionMidway;
        Game.ActivateUI();
    }

    private void Game_TransitionComplete(object sender, System.EventArgs e)
    {
        Game.TransitionComplete -= Game_TransitionComplete;
	    // The bonus total is added to the last spin's winnings before the switch to
	    // PlayingGameState, and then the slot view raises its wait-complete signal.
	    CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));
        StateMachine.TransitionTo(new PlayingGameState());
        CurrentSlot.View.RaiseWaitComplete();
    }
    
    public override void ExitState()
    {
        Game.ActivateUI();
        base.ExitState();
    }
}
