/*
 * Runs the ball-drop bonus. On entry it clears the Bonus and EndBonus resources and the bonus
 * total, subscribes to the view's rewards, and starts the view with the bet and ball count. Every
 * reward is given to the user, but only Credits rewards add to the total.
 */
using Engine;

// The bonus state for the ball drop bonus game.
public class PachinkoBonusState : BonusState
{
    public PachinkoBonusState()
    {
    }

    public override void EnterState()
    {
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        var machine = Machine as PachinkoBonusMachine;
        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        var view = View as PachinkoBonusView;
        // ExitState removes this handler, so each entry adds one subscription and takes it away
        // again.
        view.OnReward += PachinkoBonusState_OnReward;
        view.Init(GetAnteOrBet(machine.Config), machine.GetBallCount());
        base.EnterState();
    }

    private void PachinkoBonusState_OnReward(PachinkoReward reward)
    {
        User.UpdateResource(reward.Reward);
        if (reward.Reward.Name == "Credits")
        {
            (StateMachine as BonusStateMachine).TotalWinnings += reward.Reward.Count;
        }
    }

    public override void ExitState()
    {
        (View as PachinkoBonusView).OnReward -= PachinkoBonusState_OnReward;
        base.ExitState();
    }
}
