/*
 * Resolves one guess in the higher-or-lower bonus. On entry it asks the machine for the next
 * value, using a filter chosen by how close the next step is to the last, and displays it. When
 * the display finishes, a correct guess moves on to the choice state for the next step. A wrong
 * guess pays out the reward for the steps already reached and ends the game.
 */
using Engine;

// The bonus state that reveals the next value after the player chose higher or lower.
public class ResultHiLoState : BonusState
{
    private int CurValue;
    private HiLoChoice Choice;
    private bool Success;
    private int StepCount;
    private int TotalSteps;
    private double Bet;

    public ResultHiLoState(double bet, int value, HiLoChoice choice, int steps, int totalSteps)
    {
        CurValue = value;
        Choice = choice;
        StepCount = steps;
        TotalSteps = totalSteps;
        Bet = bet;
    }

    public override void EnterState()
    {
        var machine = Machine as HiLoBonusMachine;
        var nextStep = StepCount + 1;

        HiLoNextFilter filter;
        // For example, with TotalSteps 5 and StepCount 3, nextStep is 4, which is the second to
        // last step; with StepCount 4, nextStep is 5, the last step.
        if (nextStep == TotalSteps)
        {
            filter = HiLoNextFilter.LastStep;
        }
        else if (nextStep == TotalSteps - 1)
        {
            filter = HiLoNextFilter.SecondToLastStep;
        }
        else
        {
            filter = HiLoNextFilter.Normal;
        }
        // CurValue is overwritten with the revealed value, and the next choice state starts from
        // that value.
        Success = machine.GetNextValue(CurValue, Choice, filter, out CurValue);

        var view = View as HiLoBonusView;
        view.DisplayValue(CurValue, false, Success);
        view.OnDisplayCompleted += ResultHiLoState_OnDisplayCompleted;
        base.EnterState();
    }

    private void ResultHiLoState_OnDisplayCompleted()
    {
        var view = View as HiLoBonusView;
        if (Success)
        {
            view.UpdateRewards(StepCount + 1);
            StateMachine.TransitionTo(new ChoicesHiLoState(Bet, CurValue, StepCount + 1, TotalSteps));
        }
        else
        {
            // The reward uses StepCount, the number of steps cleared before this failed guess, not
            // StepCount + 1.
            var reward = (Machine as HiLoBonusMachine).GetReward(StepCount, Bet);
            User.UpdateResource(new Resource() { Name = "Credits", Count = reward });
            (StateMachine as BonusStateMachine).TotalWinnings = reward;
            view.GameOver(reward);
        }
    }

    public override void ExitState()
    {
        (View as HiLoBonusView).OnDisplayCompleted -= ResultHiLoState_OnDisplayCompleted;
        base.ExitState();
    }
}
