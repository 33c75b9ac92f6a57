/*
 * Runs the bonus rounds of a slot machine as states inside a BonusStateMachine. Each state gets
 * its view, engine machine and user from that owning machine. On entry a state takes the stake
 * from GetAnteOrBet and asks the engine machine for the result. It then hands the result to the
 * view and records TotalWinnings. In most states it also credits the user, drains win points and
 * zeroes the "Bonus" and "EndBonus" counters before calling base.EnterState. Deal-or-no-deal,
 * money-bags and hi-lo chain new state objects through StateMachine.TransitionTo when the view
 * raises events. Each state subscribes to those events in EnterState and removes them in
 * ExitState.
 */
using UnityEngine;
using System.Collections;
using Assets.SlotMachineLogic;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class BonusState : BaseState
{
    /// <summary>
    /// View, Machine and User all cast StateMachine to BonusStateMachine, so a state placed in any
    /// other machine throws InvalidCastException on first access.
    /// </summary>
    public IBonusView View
    {
        get
        {
            return ((BonusStateMachine)StateMachine).View;
        }
    }

    public Engine.BonusMachine Machine
    {
        get
        {
            return ((BonusStateMachine)StateMachine).Machine;
        }
    }

    public Engine.User User
    {
        get
        {
            return ((BonusStateMachine)StateMachine).User;
        }
    }

    /// <summary>
    /// With UseAnteResource the stake is the whole count of the ante resource named after the
    /// config. For example, Name "Wheel" reads "BonusFragmentWheelAnte". Without it the stake is
    /// BetAmount times BetMultiplier, so 50 and 2 give 100, and that path consumes nothing.
    /// </summary>
    protected double GetAnteOrBet(BonusBaseConfig config)
    {
        double bet;
        
        if (config.UseAnteResource)
        {
            string anteResourceName = "BonusFragment" + config.Name + "Ante";

            bet = User.GetResource(anteResourceName).Count;
            // Adding minus the full count empties the ante resource, so a second call within the
            // same bonus would return 0; every EnterState here calls this once.
            User.UpdateResource(new Resource() { Name = anteResourceName, Count = -bet });
            
        }
        else
        {
            bet = User.BetAmount * User.BetMultiplier;
        }
        return bet;
    }
}

public class PickRandomGameState : BonusState
{
    /// <summary>
    /// TotalWinnings counts only "Credits" entries, but every resource in the win queue is granted
    /// through UpdateResources; the miniPayout queue only goes to the view.
    /// </summary>
    public override void EnterState()
    {
        ((BonusStateMachine)StateMachine).TotalWinnings = 0;
        Engine.PickRandomBonusMachine machine = (Engine.PickRandomBonusMachine)(Machine);
        Queue<Resource> miniPayout;
        Queue<Resource> winQueue = machine.BuildWinnings(GetAnteOrBet(machine.Config), out miniPayout);

        ((IPickRandomBonusView)View).InitWinnings(winQueue, miniPayout);

        double jWinnings = 0;
        foreach(Resource r in winQueue)
        {
            if (r.Name == "Credits")
            {
                jWinnings += r.Count;
            }
        }

        ((BonusStateMachine)StateMachine).TotalWinnings = jWinnings;

        // ToList gives UpdateResources and DrainWinPoints separate lists, and the prizes are
        // credited during entry, before the view plays them out.
        User.UpdateResources(winQueue.ToList());
        User.DrainWinPoints(winQueue.ToList());
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;
        base.EnterState();
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}

public class PyramidProgressiveGameState : BonusState
{
    /// <summary>
    /// Name of the jackpot won during this bonus; ExitState resets that jackpot only when this is
    /// non-empty.
    /// </summary>
    private string jackpot = string.Empty;
    private string machineName = string.Empty;

    public override void EnterState()
    {
        BonusStateMachine stateMachine = (BonusStateMachine)StateMachine;

        stateMachine.TotalWinnings = 0;
        Engine.PyramidProgressiveMachine machine = (Engine.PyramidProgressiveMachine)(Machine);

        Queue<Resource> miniPayout;
        Queue<Resource> winQueue = machine.BuildWinnings(User, GetAnteOrBet(machine.Config), out miniPayout);
        ProgressiveJackpotsConfig config = (Machine as PyramidProgressiveMachine).Config;
        machineName = config.Name;  

        ((IProgressiveBonusView)View).InitWinnings(winQueue, miniPayout);

        // Credits add their count. Any name containing "Jackpot" adds the user's current value for
        // that jackpot on this machine and bumps JackpotsWon. With two jackpot entries, only the
        // last name stays in jackpot for ExitState.
        double jWinnings = 0;
        foreach (Resource r in winQueue)
        {
            if (r.Name == "Credits")
            {
                jWinnings += r.Count;
            }
            else if (r.Name.Contains("Jackpot"))
            {
                jackpot = r.Name;
                jWinnings += User.GetJackpot(machineName, r.Name, 30);
                
                User.GetResource("JackpotsWon").Count++;
            }
        }

        stateMachine.TotalWinnings = jWinnings;

        User.UpdateResources(winQueue.ToList());
        User.DrainWinPoints(winQueue.ToList());
        User.GetResource("Bonus").Count = 0;
        User.GetResource("MoveUp").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        // Each of the three jackpot resources with a positive count is zeroed and paid out as
        // Credits at its current value. These credits come after TotalWinnings is set, so they are
        // not part of it.
        HandleJackpot(machineName, "MiniJackpot");
        HandleJackpot(machineName, "MajorJackpot");
        HandleJackpot(machineName, "GrandJackpot");
        ((PyramidProgressiveBonusView)View).OnComplete += new System.Action(ExitState);

        // ExitState is wired to the view's OnComplete, so the view finishing its animation is what
        // ends the bonus and triggers the jackpot bookkeeping.
        base.EnterState();

        stateMachine.UI.UI.CurrentSlotMachineUI.ShowProgressiveUI();
    }

    private void HandleJackpot(string machineName, string jackpot)
    {
        if(User.GetResource(jackpot).Count > 0)
        {
            User.GetResource(jackpot).Count = 0;
            User.UpdateResource(new Engine.Resource() { Name = "Credits", Count = User.GetJackpot(machineName, jackpot, 0) });
        }
    }

    public override void ExitState()
    {
        // The session count goes up on every exit, but the jackpot is reset only when one was won
        // on entry.
        User.IncrementJackpotSessions(machineName);
        if (!string.IsNullOrEmpty(jackpot))
        {
            User.ResetJackpot(machineName, jackpot);
        }

        ((PyramidProgressiveBonusView)View).OnComplete -= new System.Action(ExitState);
        // The removal above matches the handler added on entry because delegates compare equal
        // when their target and method match.
        base.ExitState();
    }
}

public class MegaWheelGameState : BonusState
{
    private string jackpot = string.Empty;
    private string machineName = string.Empty;

    public override void EnterState()
    {
        // GetResult returns one prize resource and, through out parameters, the wheel slot to show
        // and the jackpot name. It is given UserManager.Instance.User rather than the User
        // property.
        Engine.MegaWheelBonusMachine machine = (Engine.MegaWheelBonusMachine)Machine;
        MegaWheelBonusView view = (MegaWheelBonusView)View;
        ProgressiveJackpotsConfig config = (Machine as MegaWheelBonusMachine).Config;
        machineName = config.Name;

        int pick;
        string jack;

        double bet = GetAnteOrBet(machine.Config);
        Resource result = machine.GetResult(bet, out pick, out jack, UserManager.Instance.User);
        jackpot = jack;

        // The payout list is built for the same stake so the view can label the wheel to match the
        // prize already drawn.
        List<double> payouts = machine.GetPayouts(bet);

        view.Init(pick, result, payouts, bet);

        view.OnComplete += new System.Action(ExitState);

        ((BonusStateMachine)StateMachine).TotalWinnings = result.Count;

        List<Resource> resources = new List<Resource>() { result };

        User.UpdateResources(resources);
        User.DrainWinPoints(resources);
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }

    public override void ExitState()
    {
        // Session and jackpot bookkeeping runs only when GameLogic reports this machine name as
        // progressive.
        bool isProgressive = GameLogic.IsMachineProgressive(machineName);

        if (isProgressive)
        {
            User.IncrementJackpotSessions(machineName);
            if (!string.IsNullOrEmpty(jackpot))
            {
                User.ResetJackpot(machineName, jackpot);
            }
        }

        ((MegaWheelBonusView)View).OnComplete -= new System.Action(ExitState);

        base.ExitState();
    }
}

public class TripleWheelGameState : BonusState
{
    private string jackpot = string.Empty;
    private string machineName = string.Empty;

    public override void EnterState()
    {
        BonusStateMachine stateMachine = (BonusStateMachine)StateMachine;
        // The dialog layer stays hidden until ExitState shows it again, so it only reappears once
        // the view's OnComplete has fired.
        stateMachine.UI.UI.HideDialogLayer();
        Engine.TripleWheelBonusMachine machine = (Engine.TripleWheelBonusMachine)Machine;
        TripleWheelBonusView view = (TripleWheelBonusView)View;
        ProgressiveJackpotsConfig config = (Machine as TripleWheelBonusMachine).Config;
        machineName = config.Name;

        double bet = GetAnteOrBet(machine.Config);
        TripleWheelResult result = machine.GetResult(bet, UserManager.Instance.User);
        // CalculateWins turns the spin result into the single prize that is credited; JackpotType
        // is kept for the reset in ExitState.
        Resource prize = machine.CalculateWins(result);

        jackpot = result.JackpotType;

        view.Init(result, prize, bet);

        view.OnComplete += new System.Action(ExitState);

        ((BonusStateMachine)StateMachine).TotalWinnings = prize.Count;

        List<Resource> resources = new List<Resource>() { prize };

        User.UpdateResources(resources);
        User.DrainWinPoints(resources);
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }
    public override void ExitState()
    {
        bool isProgressive = GameLogic.IsMachineProgressive(machineName);

        BonusStateMachine stateMachine = (BonusStateMachine)StateMachine;
        stateMachine.UI.UI.ShowDialogLayer();

        if (isProgressive)
        {
            User.IncrementJackpotSessions(machineName);
            if (!string.IsNullOrEmpty(jackpot))
            {
                User.ResetJackpot(machineName, jackpot);
            }
        }

        ((TripleWheelBonusView)View).OnComplete -= new System.Action(ExitState);

        base.ExitState();
    }
}

public class WheelGameState : BonusState
{
    /// <summary>
    /// Each wheel step pays its Winning times the user's plain BetAmount, not the stake from
    /// GetAnteOrBet. For example, steps of 5 and 10 with BetAmount 20 credit two entries of 100 and
    /// 200, for a total of 300.
    /// </summary>
    public override void EnterState()
    {
        ((BonusStateMachine)StateMachine).TotalWinnings = 0;
        Engine.WheelBonusMachine machine = (Engine.WheelBonusMachine)Machine;

        Queue<WheelResult> result = machine.GetResults(GetAnteOrBet(machine.Config));

        List<WheelPosition> positions = machine.GetPositions();

        ((WheelBonusView)View).InitSteps(result, positions);

        double total = 0;

        List<Resource> winnings = new List<Resource>();

        foreach (WheelResult r in result)
        {
            total += (r.Winning * UserManager.Instance.User.BetAmount);
            winnings.Add(new Resource() { Name = "Credits", Count = (r.Winning * UserManager.Instance.User.BetAmount) });
        }

        ((BonusStateMachine)StateMachine).TotalWinnings = total;
        User.UpdateResources(winnings);
        User.DrainWinPoints(winnings);
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }
}

public class FindPairGameState : BonusState
{
    public override void EnterState()
    {
        ((BonusStateMachine)StateMachine).TotalWinnings = 0;
        // Only the last entry of the fill queue is credited. Counts 10, 20 and 50 credit just 50,
        // and an empty queue makes Last throw. The two loops only log counts.
        Engine.FindPairBonusMachine machine = (Engine.FindPairBonusMachine)Machine;

        Queue<GraphicAndResource> miniPayout;

        Queue<GraphicAndResource> fill = machine.BuildWinnings(GetAnteOrBet(machine.Config), out miniPayout);

        foreach(GraphicAndResource r in fill.ToList())
        {
            Debug.Log("Fill: " + r.Count);
        }

        foreach (GraphicAndResource r in miniPayout.ToList())
        {
            Debug.Log("NonWin: " + r.Count);
        }

        ((FindPairBonusView)View).InitWinnings(fill, miniPayout);

        Resource lastWin = fill.ToList().Last();
        ((BonusStateMachine)StateMachine).TotalWinnings = lastWin.Count;
        User.UpdateResource(lastWin);
        User.DrainWinPoints(new List<Resource>() { lastWin });
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }
}

public class StartDealNoDealState : BonusState
{
    /// <summary>
    /// Kept so the choices state created on OnBegin gets the same stake.
    /// </summary>
    public double Bet;

    /// <summary>
    /// The view gets the offer range and pick count after base.EnterState, and the round only moves
    /// on when the view raises OnBegin.
    /// </summary>
    public override void EnterState()
    {
        ((BonusStateMachine)StateMachine).TotalWinnings = 0;
        DealNoDealBonusMachine machine = (DealNoDealBonusMachine)Machine;
        Bet = GetAnteOrBet(machine.Config);
        base.EnterState();

        ((DealNoDealBonusView)View).SetOfferInfo(machine.MinOffer(Bet), machine.MaxOffer(Bet), machine.Config.NumPicks);

        ((DealNoDealBonusView)View).OnBegin += StartDealNoDealState_OnBegin;
    }

    private void StartDealNoDealState_OnBegin()
    {
        // The configured NumPicks becomes the number of tries left in the first choices state.
        StateMachine.TransitionTo(new ChoicesDealNoDealState(Bet, ((DealNoDealBonusMachine)Machine).Config.NumPicks));
    }

    public override void ExitState()
    {
        ((DealNoDealBonusView)View).OnBegin -= StartDealNoDealState_OnBegin;

        base.ExitState();
    }
}

public class ChoicesDealNoDealState : BonusState
{
    public int RemainingTries;
    public double Amount;
    public double Bet;

    public ChoicesDealNoDealState(double bet, int remaining)
    {
        RemainingTries = remaining;
        Bet = bet;
    }

    private void ChoicesDealNoDealState_OnPassDeal()
    {
        // Passing builds a new state with one try fewer; the new state draws its own offer on
        // entry.
        StateMachine.TransitionTo(new ChoicesDealNoDealState(Bet, RemainingTries - 1));
    }

    private void ChoicesDealNoDealState_OnTakeDeal()
    {
        StateMachine.TransitionTo(new TakeDealNoDealState(Amount));
    }

    public override void EnterState()
    {
        // A fresh offer is drawn each time a choices state is entered, and taking the deal carries
        // this Amount into TakeDealNoDealState.
        Amount = ((DealNoDealBonusMachine)Machine).GetNextOffer(Bet);
        ((DealNoDealBonusView)View).OnTakeDeal += ChoicesDealNoDealState_OnTakeDeal;
        ((DealNoDealBonusView)View).OnPassDeal += ChoicesDealNoDealState_OnPassDeal;
        ((DealNoDealBonusView)View).SetCurrentOffer(Amount, RemainingTries);

        base.EnterState();
    }

    public override void ExitState()
    {
        // Handlers are removed after base.ExitState, so the view can still raise these events
        // while the base exit runs.
        base.ExitState();

        ((DealNoDealBonusView)View).OnTakeDeal -= ChoicesDealNoDealState_OnTakeDeal;
        ((DealNoDealBonusView)View).OnPassDeal -= ChoicesDealNoDealState_OnPassDeal;
    }
}

public class TakeDealNoDealState : BonusState
{
    private readonly double Amount;

    public TakeDealNoDealState(double amount)
    {
        Amount = amount;
    }

    /// <summary>
    /// Credits the accepted offer as Credits and zeroes only "Bonus", leaving "EndBonus" as it is.
    /// If the state machine, view or engine machine is null, it calls ExitState and returns without
    /// base.EnterState.
    /// </summary>
    public override void EnterState()
    {
        BonusStateMachine bonusStateMachine = (BonusStateMachine)StateMachine;
        if (bonusStateMachine == null)
        {
            ExitState();
            return;
        }

        bonusStateMachine.TotalWinnings = Amount;
        List<Resource> resources = new List<Resource>() { ((Resource)new Resource() { Count = Amount, Name = "Credits" }) };

        User.UpdateResources(resources);
        User.DrainWinPoints(resources);
        User.GetResource("Bonus").Count = 0;

        DealNoDealBonusView view = (DealNoDealBonusView)View;
        if (view == null)
        {
            ExitState();
            return;
        }

        view.CompleteBonus(Amount);

        DealNoDealBonusMachine machine = (DealNoDealBonusMachine)Machine;
        if (machine == null)
        {
            ExitState();
            return;
        }

        base.EnterState();
    }
}

public class StartMoneyBagsState : BonusState
{
    public double Bet;

    public override void EnterState()
    {
        ((BonusStateMachine)StateMachine).TotalWinnings = 0;
        MoneyBagsBonusMachine machine = (MoneyBagsBonusMachine)Machine;
        // The view receives the stake cut to an int, so a fractional ante is shown without its
        // fraction.
        Bet = GetAnteOrBet(machine.Config);
        ((MoneyBagsBonusView)View).Bet = (int)Bet;
        base.EnterState();

        ((MoneyBagsBonusView)View).SetOfferInfo(machine.Config.NumPicks);

        ((MoneyBagsBonusView)View).OnBegin += StartMoneyBagsState_OnBegin;
    }

    private void StartMoneyBagsState_OnBegin()
    {
        StateMachine.TransitionTo(new ChoicesMoneyBagsState(Bet, ((MoneyBagsBonusMachine)Machine).Config.NumPicks));
    }

    public override void ExitState()
    {
        ((MoneyBagsBonusView)View).OnBegin -= StartMoneyBagsState_OnBegin;

        base.ExitState();
    }
}

public class ChoicesMoneyBagsState : BonusState
{
    public int RemainingTries;
    public int Prize;
    public double Amount;
    public double Bet;

    public ChoicesMoneyBagsState(double bet, int remaining)
    {
        RemainingTries = remaining;
        Bet = bet;
    }

    private void ChoicesMoneyBagsState_OnPassDeal()
    {
        StateMachine.TransitionTo(new ChoicesMoneyBagsState(Bet, RemainingTries - 1));
    }

    private void ChoicesMoneyBagsState_OnTakeDeal()
    {
        StateMachine.TransitionTo(new TakeMoneyBagsState(Amount));
    }

    public override void EnterState()
    {
        // The offer is a multiplier scaled by the stake, so a prize of 3 on a stake of 25 offers
        // 75.
        Prize = ((MoneyBagsBonusMachine)Machine).GetNextOffer();
        Amount = Prize * Bet;
        ((MoneyBagsBonusView)View).OnTakeDeal += ChoicesMoneyBagsState_OnTakeDeal;
        ((MoneyBagsBonusView)View).OnPassDeal += ChoicesMoneyBagsState_OnPassDeal;
        ((MoneyBagsBonusView)View).SetCurrentOffer(Amount, Prize, RemainingTries);

        base.EnterState();
    }

    public override void ExitState()
    {
        base.ExitState();

        ((MoneyBagsBonusView)View).OnTakeDeal -= ChoicesMoneyBagsState_OnTakeDeal;
        ((MoneyBagsBonusView)View).OnPassDeal -= ChoicesMoneyBagsState_OnPassDeal;
    }
}

public class TakeMoneyBagsState : BonusState
{
    private readonly double Amount;

    public TakeMoneyBagsState(double amount)
    {
        Amount = amount;
    }

    /// <summary>
    /// Same payout as the deal-or-no-deal take state: it credits Amount, zeroes "Bonus" and stops
    /// early if the machine, view or engine is null.
    /// </summary>
    public override void EnterState()
    {
        BonusStateMachine bonusStateMachine = (BonusStateMachine)StateMachine;
        if (bonusStateMachine == null)
        {
            ExitState();
            return;
        }

        bonusStateMachine.TotalWinnings = Amount;
        List<Resource> resources = new List<Resource>() { ((Resource)new Resource() { Count = Amount, Name = "Credits" }) };

        User.UpdateResources(resources);
        User.DrainWinPoints(resources);
        User.GetResource("Bonus").Count = 0;

        MoneyBagsBonusView view = (MoneyBagsBonusView)View;
        if (view == null)
        {
            ExitState();
            return;
        }

        view.CompleteBonus(Amount);

        MoneyBagsBonusMachine machine = (MoneyBagsBonusMachine)Machine;
        if (machine == null)
        {
            ExitState();
            return;
        }

        base.EnterState();
    }
}


public class StartHiLoState : BonusState
{
    private int CurValue;
    private double Bet;

    /// <summary>
    /// Draws the opening value with no previous value, choice or filter, and disables every button.
    /// Nothing is credited here; the round moves to the choices state at step 0 once the view
    /// finishes displaying the value.
    /// </summary>
    public override void EnterState()
    {

        HiLoBonusMachine machine = (HiLoBonusMachine)Machine;

        Bet = GetAnteOrBet(machine.Config);
        ((HiLoBonusView)View).Init(machine.GetRewards(Bet));

        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        ((HiLoBonusMachine)Machine).GetNextValue(0, HiLoChoice.None, HiLoNextFilter.None, out CurValue);

        ((HiLoBonusView)View).DisplayValue(CurValue, true, true);

        ((HiLoBonusView)View).OnDisplayCompleted += StartHiLoState_DisplayCompleted;
        ((HiLoBonusView)View).SetButtonState(false, false, false, false);


        base.EnterState();
    }

    private void StartHiLoState_DisplayCompleted()
    {
        StateMachine.TransitionTo(new ChoicesHiLoState(Bet, CurValue, 0, ((HiLoBonusMachine)Machine).GetTotalPicks()));
    }

    public override void ExitState()
    {
        ((HiLoBonusView)View).OnDisplayCompleted -= StartHiLoState_DisplayCompleted;
        base.ExitState();
    }
}

public class ChoicesHiLoState : BonusState
{
    private int CurValue;
    private int StepCount;
    private int TotalSteps;
    private double Bet;

    /// <summary>
    /// Carries the stake, the current value, the steps taken so far and the machine's total pick
    /// count forward to the result state.
    /// </summary>
    public ChoicesHiLoState(double bet, int value, int steps, int totalSteps)
    {
        CurValue = value;
        StepCount = steps;
        TotalSteps = totalSteps;
        Bet = bet;
    }

    /// <summary>
    /// High is disabled when the value is 14 and Low when it is 2, so no guess is offered past
    /// those ends.
    /// </summary>
    public override void EnterState()
    {
        ((HiLoBonusView)View).OnHiLoChoice += ChoicesHiLoState_OnHiLoChoice;
        ((HiLoBonusView)View).SetButtonState(CurValue != 14, CurValue != 2, false, false);

        base.EnterState();
    }

    /// <summary>
    /// Both pick buttons are disabled, the chosen side is flagged for the view, and the round moves
    /// to the result state with the current value and step counts.
    /// </summary>
    private void ChoicesHiLoState_OnHiLoChoice(HiLoChoice choice)
    {
        ((HiLoBonusView)View).SetButtonState(false, false, choice == HiLoChoice.High, choice == HiLoChoice.Low);

        StateMachine.TransitionTo(new ResultHiLoState(Bet, CurValue, choice, StepCount, TotalSteps));
    }

    public override void ExitState()
    {
        ((HiLoBonusView)View).OnHiLoChoice -= ChoicesHiLoState_OnHiLoChoice;

        base.ExitState();
    }
}
