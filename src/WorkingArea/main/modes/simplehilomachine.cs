/*
 * Runs a higher-or-lower card bonus against a HiLoBonusMachine. Init wires the two buttons, deals
 * the first card and labels the reward ladder. Each guess asks the machine for the next card
 * value, using a filter chosen by how far up the ladder the player is. On success a new face-down
 * card is spawned, and OnSuccess slides the revealed card into the current slot and swaps the card
 * references. On failure the reward for the steps reached is credited and saved, and queued
 * operations record stats, leave the bonus and roll up the UI. AllowSelection blocks input while
 * cards animate.
 */
using System;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;
using UnityEngine;

public class SimpleHiLoMachine : SimpleMachineFeature
{
    // Ugly, but done using Unity inspector in Game folder 
    public List<tk2dTextMesh> RewardsList;
    /// <summary>
    /// Indexed by StepCount to light the rung reached, so it needs at least TotalSteps entries for
    /// the highest step OnSuccess can reach.
    /// </summary>
    public List<tk2dSprite> RewardBackings;
    public tk2dUIItem HiButton;
    public tk2dUIItem LoButton;
    public SimplePlayingCard CurrentCard;
    public SimplePlayingCard RevealCard;
    public SimplePlayingCard CardPrefab;
    public GameObject SuccessVFX;
    public GameObject FailVFX;

    private HiLoBonusMachine HiLoMachine { get; set; }
    /// <summary>
    /// Value of the face-up card; GetNextValue overwrites it through its out parameter.
    /// </summary>
    private int CurrentValue;
    private int StepCount;
    private int TotalSteps;
    private double TotalWinnings;
    private bool AllowSelection;

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        if (!(machine is HiLoBonusMachine))
        {
            throw new InvalidOperationException("SimpleHiLoMachine (View) must have a HiLoBonusMachine instance. Is the config correct?");
        }

        HiLoMachine = machine as HiLoBonusMachine;

        HiButton.OnClick += () => OnHiLoClick(HiLoChoice.Hi);
        LoButton.OnClick += () => OnHiLoClick(HiLoChoice.Lo);

        base.Init(machine, root);
        InitCards();
        InitRewards();
    }

    private void OnHiLoClick(HiLoChoice choice)
    {
        // Drops clicks while a flip or slide is running; the flag is set again only at the end of
        // OnSuccess.
        if (!AllowSelection)
        {
            return;
        }
        AllowSelection = false;

        bool success;
        // With TotalSteps 5, StepCount 0 to 2 use Regular, StepCount 3 uses DoubleNumber and
        // StepCount 4 uses Final.
        if (StepCount + 1 == TotalSteps)
        {
            success = HiLoMachine.GetNextValue(CurrentValue, choice, HiLoNextFilter.Final, out CurrentValue);
        }
        else if (StepCount + 1 == TotalSteps - 1)
        {
            success = HiLoMachine.GetNextValue(CurrentValue, choice, HiLoNextFilter.DoubleNumber, out CurrentValue);
        }
        else
        {
            success = HiLoMachine.GetNextValue(CurrentValue, choice, HiLoNextFilter.Regular, out CurrentValue);
        }

        // The reveal card gets the new value whether the guess won or lost.
        RevealCard.SetCard(CurrentValue, GenerateRandomSuit());
        GameObject newCardObj = null;
        if (success)
        {
            // The spawned card sits 0.01 behind the reveal card's position, face down, and becomes
            // the next reveal card.
            newCardObj = Util.InstantiateOnParent(CardPrefab.gameObject, CurrentCard.transform.parent);
            newCardObj.transform.localPosition = RevealCard.transform.localPosition + new Vector3(0, 0, 0.01f);
            SimplePlayingCard newCard = newCardObj.GetComponent<SimplePlayingCard>();
            newCard.FlipTo(false, () => { }, true, 0.7f);

        }
        // The outcome effect and follow-up run only once the reveal flip finishes.
        RevealCard.FlipTo(true, () =>
        {
            if (success)
            {
                Util.InstantiateOnParent(SuccessVFX, RevealCard.transform);
                OnSuccess(newCardObj);
            }
            else
            {
                Util.InstantiateOnParent(FailVFX, RevealCard.transform);
                OnFail();
            }
        }, false, 0.7f);
    }

    private void OnSuccess(GameObject newCardObj)
    {
        // StepCount rises before the backing is lit, so a first win lights index 1.
        StepCount++;
        RewardBackings[StepCount].gameObject.SetActive(true);
        SimplePlayingCard newCard = newCardObj.GetComponent<SimplePlayingCard>();
        Sequence s = new Sequence();
        s.AppendInterval(0.5f);
        // The target positions are read now, while CurrentCard still exists. The reveal card first
        // moves 5 units nearer than the current card, the old card is destroyed, and the spawned
        // card is pulled forward 0.01 into the reveal slot. The reveal card then settles at the
        // current card's depth.
        s.Append(HOTween.To(RevealCard.transform, 0.25f, new TweenParms().Prop("position", new Vector3(CurrentCard.transform.position.x, CurrentCard.transform.position.y, CurrentCard.transform.position.z - 5)).Ease(EaseType.EaseInOutCubic)));
        s.AppendCallback(() =>
        {
            // Destroy last card
            Destroy(CurrentCard.gameObject);
            newCardObj.transform.localPosition -= new Vector3(0, 0, 0.01f);
        });
        s.Append(HOTween.To(RevealCard.transform, 0.1f, new TweenParms().Prop("position", new Vector3(CurrentCard.transform.position.x, CurrentCard.transform.position.y, CurrentCard.transform.position.z)).Ease(EaseType.Linear)));
        s.AppendCallback(() =>
        {
            CurrentCard = RevealCard;
            RevealCard = newCard;
            AllowSelection = true;
        });
        s.Play();
    }

    private void OnFail()
    {
        // The reward depends only on the steps reached and the bet; credits are updated and saved
        // before any queued UI step runs.
        TotalWinnings = HiLoMachine.GetReward(StepCount, UserManager.Instance.User.BetAmount);
        UserManager.Instance.User.UpdateResource(new Resource()
           {
               Name = "Credits",
               Count = TotalWinnings
           });
        UserManager.Instance.Save(true);

        OperationQueue.Push(new LambdaOperation(UpdateWinAmount));
        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus", true)));
        OperationQueue.Push(new LambdaOperation(() => FinalizeExitBonus(TotalWinnings, true)));
        OperationQueue.Push(new LambdaOperation(UpdateWinUI));
        OperationQueue.Execute(false);
    }

    private void UpdateWinAmount()
    {
        User user = UserManager.Instance.User;
        // Stats manager update
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Root.GetMachineName(), TotalWinnings);
        // For example, a 500 win on a 50 bet gives 10. The thresholds are checked from highest
        // down, so at most one big-win counter is bumped.
        double multiplier = TotalWinnings / user.BetAmount;
        //Update stat win multipliers
        UserManager.Instance.User.Stats.TrackWinMultiplier(Root.GetMachineName(), multiplier);
        //Update stats big win count
        if (multiplier >= Root.GetSlotConfig().UltraWinThreshold)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
        }
        else if (multiplier >= Root.GetSlotConfig().MegaWinThreshold)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
        }
        else if (multiplier >= Root.GetSlotConfig().BigWinThreshold)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);
        }

        //Tournament Logic
        if (user.HasTournamentForMachine(TournamentManger.GenerateTournamentName()) && user.HasTournamantStarted(TournamentManger.GenerateTournamentName()) && !user.HasTournamantExpired(TournamentManger.GenerateTournamentName()))
        {
            // Recorded only for a tournament that exists, has started and has not expired; the
            // big-win flag is set when the win reaches BigWinThreshold times the bet.
            user.RecordSpin(TournamentManger.GenerateTournamentName(), user.BetAmount, TotalWinnings, TotalWinnings >= (Root.GetSlotConfig().BigWinThreshold * user.BetAmount));
        }
        //Update UI win amount/
        Root.UI.CurrentSlotMachineUI.WinAmount = TotalWinnings;
    }

    private void UpdateWinUI()
    {
        if (Root.UI == null || Root.UI.CurrentSlotMachineUI == null)
        {
            return;
        }

        Root.Sound.Play(Sound.CreditsRollup);
        Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 2, false);
        Root.UI.CurrentSlotMachineUI.UpdateWinManual(TotalWinnings, false, false);
    }

    protected CardSuit GenerateRandomSuit()
    {
        // The integer Range gives 0 to 3, and each value maps to one suit.
        int i = UnityEngine.Random.Range(0, 4);
        CardSuit suit = CardSuit.Club;
        switch (i)
        {
            case 0:
                suit = CardSuit.Club;
                break;
            case 1:
                suit = CardSuit.Diamond;
                break;
            case 2:
                suit = CardSuit.Heart;
                break;
            default:
                suit = CardSuit.Spade;
                break;
        }
        return suit;
    }

    private void InitCards()
    {
        if (HiLoMachine != null)
        {
            // The opening value uses the HiLo choice with no filter; the current card is shown
            // face up and the reveal card face down.
            HiLoMachine.GetNextValue(0, HiLoChoice.HiLo, HiLoNextFilter.None, out CurrentValue);
            CurrentCard.SetCard(CurrentValue, GenerateRandomSuit());
        }
        CurrentCard.FlipTo(true, () => { }, true, 0.7f);
        RevealCard.FlipTo(false, () => { }, true, 0.7f);
        AllowSelection = true;
    }

    private void InitRewards()
    {
        if (HiLoMachine != null)
        {
            TotalSteps = HiLoMachine.GetTotalPicks(null);
        }
        StepCount = 0;
        for (int i = 0; i < RewardsList.Count; i++)
        {
            if (HiLoMachine != null)
            {
                // Each rung label shows the reward for reaching that many steps at the current
                // bet. All backings are hidden first, then only step 0 is lit.
                RewardsList[i].text = Util.CreditFormat(HiLoMachine.GetReward(i, UserManager.Instance.User.BetAmount), false, false, Util.DecimalFormat.NoDecimals);
            }
            if (i < RewardBackings.Count)
            {
                RewardBackings[i].gameObject.SetActive(false);
            }
        }
        RewardBackings[StepCount].gameObject.SetActive(true);
    }


    // For level reload, get all new information
    private void OnEnable()
    {
        // Replaces the machine with a new one built from the same config, so the next play deals a
        // new first card and resets the ladder.
        if (HiLoMachine != null)
        {
            HiLoMachine = new HiLoBonusMachine(HiLoMachine.Config);
        }
        InitCards();
        InitRewards();
    }
}
