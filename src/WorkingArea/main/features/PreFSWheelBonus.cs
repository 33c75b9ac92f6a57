/*
 * Runs the wheel-selection bonus that comes before free spins. Init binds to the bonus machine,
 * takes the wheel config and the free-spin view from the root's secondary machines, and checks
 * that the prefab lists all line up. DoSpin reads a PreFSWheelBonusResult, labels each box with
 * its prize, and records which boxes are picked and which are already used. It then queues an
 * intro operation followed by the StartSelection coroutine. The coroutine sweeps a highlight over
 * the free boxes and stops on the chosen one, and SelectionComplete and CheckNextSpin either start
 * another sweep or queue the move into free spins. CurrentSelectedNum, SelectedIndexes and
 * ToSkipIndexes are shared by all of these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class PreFSWheelMachine : SimpleMachineFeature
{
    /// <summary>
    /// Index i in this list and in both VFX lists refers to the same box, and Init requires them
    /// all to have Config.NumItems entries.
    /// </summary>
    public List<GameObject> SelectionBoxes;
    public List<GameObject> SelectionVFXSelect;
    /// <summary>
    /// An active entry here marks its box as used, and CheckSkipSelector skips any box whose entry
    /// is active.
    /// </summary>
    public List<GameObject> SelectionVFXSelected;
    public GameObject SelectWinVFX;
    public GameObject QuickGUI;
    public GameObject StartGUI;
    public GameObject StartTitle;
    public GameObject StartPart1;
    public GameObject StartPart2;
    public GameObject BlackOverlay;

    public tk2dTextMesh WheelSelectionTextNum;
    public tk2dTextMesh BonusSymbolsLandedTextNum;
    public tk2dTextMesh SelectionRemainingTextNum;
    public tk2dTextMesh CreditsRewardPerRespinBonusLandingTextNum;

    public GameObject EndGUI;
    public GameObject EndGUIInfo;
    public GameObject SelectionRemainingGUI;
    public tk2dUIItem SkipButton;
    
	public GameObject FreeSpinView;

    public bool QuickBonusMode;

    // Properties
    public PreFSWheelConfig Config { get; private set; }
    public PreFSWheelBonusMachine BonusMachine { get; private set; }
    public PreFSWheelBonusResult BonusResult { get; private set; }

    // Properties (locals)
    public List<tk2dSprite> SelectionButton { get; private set; }
    public List<tk2dTextMesh> SelectionTexts { get; private set; }
    /// <summary>
    /// Box indexes in the order the result picks them; CurrentSelectedNum is the position of the
    /// pick now being spun for.
    /// </summary>
    public List<int> SelectedIndexes { get; private set; }
    /// <summary>
    /// Boxes that are already used: the previously eliminated ones first, then each box as it is
    /// landed on.
    /// </summary>
    public List<int> ToSkipIndexes { get; private set; }
    /// <summary>
    /// Box the running sweep must stop on, always equal to SelectedIndexes[CurrentSelectedNum]
    /// while picks remain.
    /// </summary>
    public int CurrentSelectedIndex { get; private set; }
    public int CurrentSelectedNum { get; private set; }
    public int CurrentBonusSymbolsNum { get; private set; }
    public bool AutoSpinHint { get; private set; }
    public PreFSWheelBonusOperation BonusGUIOperation { get; private set; }
    public Sequence CurrentSelectSequence { get; private set; }
    public bool IsSelectionSpinning { get; private set; }

    public SimpleMachineFeature FreeSpinMachine { get; private set; }
	
	/// <summary>
	/// Sum of the raw BetMultiplier values of previously eliminated boxes, not yet scaled by the
	/// bet; CheckNextSpin multiplies it by the bet.
	/// </summary>
	public double PreviouslyEliminatedMultiplierTotal { get; private set; }

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        // The `as` cast leaves BonusMachine null when the machine is a different type, and the
        // assignment happens before base.Init runs.
        BonusMachine = machine as PreFSWheelBonusMachine;
        base.Init(machine, root);
        AutoSpinHint = false;
        SkipButton.OnDownUIItem += SkipClicked;
        // If several secondary machines match, the last match wins; FreeSpinMachine stays null if
        // the matching view is not a HypeMachine.
        foreach (var secondaryMachine in Root.SecondaryMachines)
        {
            if (secondaryMachine.Config is PreFSWheelConfig)
            {
                Config = secondaryMachine.Config as PreFSWheelConfig;
            }

            if (secondaryMachine.ConfigSuffix == "_freespin_config")
            {
                FreeSpinMachine = secondaryMachine.View as HypeMachine;
            }
        }

        if (SelectionBoxes != null)
        {
            SelectionButton = new List<tk2dSprite>();
            SelectionTexts = new List<tk2dTextMesh>();
            foreach (GameObject box in SelectionBoxes)
            {
                SelectionButton.Add(box.GetComponentInChildren<tk2dSprite>());
                SelectionTexts.Add(box.GetComponentInChildren<tk2dTextMesh>());
            }
            // This check dereferences Config, so a secondary machine with a PreFSWheelConfig must
            // exist before Init runs.
            if (SelectionBoxes.Count != SelectionVFXSelect.Count || SelectionBoxes.Count != SelectionVFXSelected.Count || SelectionBoxes.Count != SelectionButton.Count || SelectionButton.Count != SelectionTexts.Count || SelectionButton.Count != Config.NumItems)
            {
                throw new Exception("Check prefab linkage/content consistency.  There should be a same number of selection boxes as the text mesh, VFX, tk2dsprites, and number of rows in the bonus config");
            }
        }
        else
        {
            throw new Exception("Prefab selection boxes not linked in bonus machine");
        }
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        // Must run first because it creates the new index lists that the loops below fill, and it
        // clears the used-box markers from the last bonus.
        ResetGUIData();

        BonusResult = spin.Spin.Result as PreFSWheelBonusResult;

        // Each box label shows its config row's multiplier times the current bet, rounded; for
        // example, 2.5 × 50 gives 125.
        foreach (var element in BonusResult.Selected)
        {
            SelectedIndexes.Add(element.Index);
            for (int i = 0; i < Config.NumItems; i++)
            {
                double multipliderAmount = Config.Results[i].BetMultiplier * UserManager.Instance.User.BetAmount;
                SelectionTexts[i].text = Util.CreditFormat(Math.Round(multipliderAmount), true, true, Util.DecimalFormat.OptionalDecimals);
            }
        }
		double totalEliminatedMaltipliderAmount = 0;
        // Previously eliminated boxes are excluded from the sweep, and their multipliers are added
        // to the running prize.
        foreach (var element in BonusResult.PreviouslyEliminated)
        {
            ToSkipIndexes.Add(element.Index);
			totalEliminatedMaltipliderAmount += element.BetMultiplier;
        }
        // No earlier eliminations means a first entry, so the bonus symbol count comes from the
        // main machine's last spin; otherwise it comes from the free-spin machine's last spin and
        // the retrigger voice line plays.
        if (BonusResult.PreviouslyEliminated.Count == 0)
        {
            CurrentBonusSymbolsNum = GetNumBonusSymbolsLanded(true);
        }
        else
        {
            CurrentBonusSymbolsNum = GetNumBonusSymbolsLanded(false);
            PlayMachineAudio(Config.Name, "vo_retrigger_activated", string.Empty, true);
        }
        if (BonusSymbolsLandedTextNum != null)
        {
            BonusSymbolsLandedTextNum.text = CurrentBonusSymbolsNum + string.Empty;
        }
		
		PreviouslyEliminatedMultiplierTotal = totalEliminatedMaltipliderAmount;
		
        // Sets the first target; this needs at least one selected entry in the result.
        CurrentSelectedIndex = SelectedIndexes[CurrentSelectedNum];
        WheelSelectionTextNum.text = BonusResult.Selected.Count + string.Empty;

        if (SelectionRemainingTextNum != null)
        {
            SelectionRemainingTextNum.text = WheelSelectionTextNum.text;
        }

        // The intro operation is pushed ahead of the two lambdas below, after any background work
        // is cleared.
        BonusGUIOperation = new PreFSWheelBonusOperation(this, QuickBonusMode);
        OperationQueue.ClearBackgroundQueue();
        OperationQueue.Push(BonusGUIOperation);

        OperationQueue.Push(
            new LambdaOperation( delegate()
            {
                if (BonusResult.PreviouslyEliminated.Count > 0) {
                    // On a retrigger, once the intro has been pushed, the label switches to the
                    // main machine's count and the end panel is shown.
                    BonusSymbolsLandedTextNum.text = GetNumBonusSymbolsLanded(true) + string.Empty;
                    EndGUI.SetActive(true);
                }
            })
            );

        OperationQueue.Push(
            new LambdaOperation(delegate()
            {
                // Starting the coroutine by name lets SkipClicked stop it with
                // StopCoroutine("StartSelection"), because Unity only stops a coroutine by name if
                // it was started by name.
                StartCoroutine("StartSelection");
            })
            );

        OperationQueue.Execute(false);
    }

    private void ResetGUIData()
    {
        gameObject.transform.localScale = new Vector3(1, 1, 1);
        gameObject.transform.localPosition = new Vector3(-59.0f, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);

        gameObject.SetActive(true);

        CurrentSelectedIndex = 0;
        CurrentSelectedNum = 0;
        // Fresh lists per spin keep indexes from an earlier bonus from leaking into this one.
        SelectedIndexes = new List<int>();
        ToSkipIndexes = new List<int>();
        // Passing true also clears the used-box markers, so every box counts as free until
        // StartSelection marks ToSkipIndexes again.
        HideSelectEffects(true);
        SelectWinVFX.SetActive(false);

        InitOrDisableGUISection("QuickGUI", false);
        InitOrDisableGUISection("StartGUI", false);
        InitOrDisableGUISection("RemainingGUI", false);
        InitOrDisableGUISection("EndGUI", false);
		
		FreeSpinView.SetActive(false);		

        // Hides the slot machine UI and the parent of the tournament window while the wheel is
        // shown; each level is null-checked before use.
        if (FindObjectOfType<UILogic>() != null)
        {
            if (FindObjectOfType<UILogic>().CurrentSlotMachineUI != null)
            {
                FindObjectOfType<UILogic>().CurrentSlotMachineUI.gameObject.SetActive(false);
                if (FindObjectOfType<UILogic>().TournamentWindow != null)
                {
                    var tourneyPanel = FindObjectOfType<UILogic>().TournamentWindow.transform.parent;
                    if (tourneyPanel != null)
                    {
                        tourneyPanel.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the Count of the first winning whose payout is a bonus, or 0 if no winning is a
    /// bonus.
    /// </summary>
    private int GetNumBonusSymbolsLanded(bool isFromMain)
    {
        int retSymbolCount = 0;
        List<Winning> winnings = new List<Winning>();

        if (isFromMain)
        {
                winnings = Root.MainMachineView.LastSpinResult.Spin.Result.Winnings;
        }
        else
        {
                winnings = (FreeSpinMachine as HypeMachine).LastSpinResult.Spin.Result.Winnings;
        }

        foreach (var element in winnings)
        {
            if (element.Payout.IsBonus)
            {
                retSymbolCount = element.Payout.Count;
                break;
            }
        }

        return retSymbolCount;
    }

    /// <summary>
    /// Always clears the sweep highlight; the used-box markers are cleared only when
    /// hideSelectedAlso is true.
    /// </summary>
    private void HideSelectEffects(bool hideSelectedAlso = false)
    {
        for (int i = 0; i < SelectionBoxes.Count; i++)
        {
            SelectionVFXSelect[i].SetActive(false);

            if (hideSelectedAlso)
            {
                SelectionVFXSelected[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// The first press finishes the intro animation. Once the intro is complete, a press stops the
    /// between-round sequence and the sweep, and lands on the current target straight away.
    /// </summary>
    private void SkipClicked(tk2dUIItem obj)
    {
        if (BonusGUIOperation != null) {
            if (BonusGUIOperation.InfoAnimationSequence.isComplete) {
                if (CurrentSelectSequence != null) {
                    CurrentSelectSequence.Clear();
                }
                StopCoroutine("StartSelection");
                IsSelectionSpinning = false;
                // Keeps SelectionComplete from running again after the last pick, when
                // CurrentSelectedNum already equals the pick count.
                if (CurrentSelectedNum < SelectedIndexes.Count) {
                    SelectionComplete();
                }
            }
            else {
                BonusGUIOperation.InfoAnimationSequence.Complete();
            }
        }
    }

    private IEnumerator StartSelection()
    {
        // Delay between ticks in seconds. It grows by 0.01 per tick in the fast phase and by 0.2
        // per tick afterwards, capped at 2.0.
        float selectionSpeed = 0.01f;
        // The integer Range excludes its upper bound, so the sweep starts from 0 to Count-2 and
        // shows the next box first.
        int selectionIndex = UnityEngine.Random.Range(0, SelectionBoxes.Count - 1);
        IsSelectionSpinning = true;
        // Number of fast ticks before the sweep may stop; for example, 10 boxes give 20 to 29.
        int fastSelectCounter = UnityEngine.Random.Range(SelectionBoxes.Count * 2, SelectionBoxes.Count * 3);

        // Marks used boxes again, since ResetGUIData and SelectionComplete's flow leave only these
        // flags as the skip record.
        foreach (int i in ToSkipIndexes)
        {
            SelectionVFXSelected[i].SetActive(true);
        }

        while (IsSelectionSpinning)
        {
            selectionIndex++;
            fastSelectCounter--;
            // Wraps past the end and steps over used boxes, so the highlight never rests on a used
            // box.
            selectionIndex = CheckSkipSelector(selectionIndex);

            if (fastSelectCounter <= 0)
            {
                fastSelectCounter = 0;

                if (CurrentSelectedIndex - selectionIndex > 5 || CurrentSelectedIndex - selectionIndex < 0)
                {
                    fastSelectCounter++;
                }

                selectionSpeed += 0.2f;

                if (selectionSpeed >= 2.0f)
                {
                    selectionSpeed = 2.0f;
                }

                // The sweep can stop only after the fast ticks run out, and only when the
                // highlight reaches the server-chosen box. The tick sound and highlight below
                // still play once for that landing tick before the loop ends.
                if (selectionIndex == CurrentSelectedIndex)
                {
                    IsSelectionSpinning = false;
                    SelectionComplete();
                }
            }
            else
            {
                selectionSpeed += 0.01f;
            }

            // Clip names are 1-based and two-digit, so box index 4 plays "wheel_tick_05".
            PlayMachineAudio(Config.Name, "wheel_tick_" + string.Format("{0:00}", selectionIndex + 1), string.Empty, false);
            HideSelectEffects(false);
            SelectionVFXSelect[selectionIndex].SetActive(true);

            yield return new WaitForSeconds(selectionSpeed);
        }
    }

    /// <summary>
    /// Moves the win effect onto the landed box and marks the box used so later sweeps skip it,
    /// then passes to CheckNextSpin.
    /// </summary>
    private void SelectionComplete()
    {
        PlayMachineAudio(Config.Name, "wheel_tick_land", string.Empty, false);
        EndGUI.SetActive(true);
        HideSelectEffects(false);
        SelectWinVFX.transform.localPosition = SelectionBoxes[CurrentSelectedIndex].transform.localPosition;
        SelectWinVFX.SetActive(true);
        ToSkipIndexes.Add(CurrentSelectedIndex);
        SelectionVFXSelected[CurrentSelectedIndex].SetActive(true);
        CheckNextSpin();
    }

    /// <summary>
    /// Wraps to 0 past the end, then walks forward over used boxes. If the walk runs off the end it
    /// returns 0 without checking box 0; for example, with 8 boxes and 6 and 7 used, index 6
    /// returns 0.
    /// </summary>
    private int CheckSkipSelector(int index)
    {
        if (index >= SelectionVFXSelect.Count)
        {
            index = 0;
        }

        while (SelectionVFXSelected[index] != null && SelectionVFXSelected[index].activeSelf == true)
        {
            index++;
            if (index >= SelectionVFXSelect.Count)
            {
                index = 0;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Advances to the next pick and recomputes the running prize shown on screen.
    /// </summary>
    private void CheckNextSpin()
    {
        int currSelectedIndex;

        InitOrDisableGUISection("RemainingGUI", false);
		double bonusMultiMiltStackValue = 0;

        CurrentSelectedNum++;
        if (CurrentSelectedNum < SelectedIndexes.Count) {
            currSelectedIndex = SelectedIndexes[CurrentSelectedNum];
            CurrentSelectedIndex = currSelectedIndex;
        }
		
		//use the previously eliminated winnings of all multipiers to add to the running total
		bonusMultiMiltStackValue += PreviouslyEliminatedMultiplierTotal * UserManager.Instance.User.BetAmount;
		//loop through the selected indexes to get the current running total 
        for (int i = 0; i < CurrentSelectedNum; i++)
        {
            bonusMultiMiltStackValue += BonusResult.Selected[i].BetMultiplier * UserManager.Instance.User.BetAmount;
        }
		
		CreditsRewardPerRespinBonusLandingTextNum.text = Math.Round(bonusMultiMiltStackValue) + string.Empty;

        // While picks remain, the panel with the remaining count slides from x 60 to 0, holds for
        // one second, slides to -60, and then the next sweep starts.
        if (CurrentSelectedNum < BonusResult.Selected.Count)
        {
            InitOrDisableGUISection("RemainingGUI", true);
            SelectionRemainingTextNum.text = (SelectedIndexes.Count - CurrentSelectedNum) + string.Empty;
            CurrentSelectSequence = new Sequence();
            CurrentSelectSequence.Append(HOTween.To(SelectionRemainingGUI.transform, 0.2f, new TweenParms().Prop("localPosition",
                    new Vector3(0.0f, 0.0f, 0.0f)).Ease(EaseType.EaseInBack)));
            CurrentSelectSequence.AppendInterval(1.0f);
            CurrentSelectSequence.Append(HOTween.To(SelectionRemainingGUI.transform, 0.2f, new TweenParms().Prop("localPosition",
                new Vector3(-60.0f, 0.0f, 0.0f)).Ease(EaseType.EaseInBack)));

            CurrentSelectSequence.AppendCallback(() => {
                StartCoroutine("StartSelection");
            });

            CurrentSelectSequence.Play();
        }
        else
        {
            // After the last pick, the end panel shows for a six-second wait. The bonus then
            // closes, the free-spin voice plays, and the free-spin transition and music follow.
            PlayMachineAudio(Config.Name, "vo_instruction_round", string.Empty, true);
            InitOrDisableGUISection("EndGUI", true);
            OperationQueue.Push(new WaitOperation(6.0f, true));
            OperationQueue.Push(new LambdaOperation(delegate()
            {
                OnExitMachine();
                PlayMachineAudio(Config.Name, "vo_free_spins_start", string.Empty, true);
            }));
            OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("EnterFreeSpin", true)));
            OperationQueue.Append(new ChangeMusicOperation(this, FreeSpinMachine.Music, 3));
            OperationQueue.Execute(false);
        }
    }

    /// <summary>
    /// Shows or hides a panel by name and ignores unknown names; the start and remaining panels are
    /// also moved off screen to x 60 on every call.
    /// </summary>
    public void InitOrDisableGUISection(string section, bool show)
    {
        float posOffScreen = 60.0f;
        switch (section)
        {
            case "QuickGUI":

                if (QuickGUI != null)
                {
                    QuickGUI.SetActive(show);
                }

                if (BlackOverlay != null)
                {
                    BlackOverlay.SetActive(show);
                }

                if (SelectionRemainingTextNum != null)
                {
                    SelectionRemainingTextNum.text = WheelSelectionTextNum.text;
                }

                break;
            case "StartGUI":
                if (StartGUI != null && StartTitle != null && StartPart1 != null && StartPart2 != null)
                {
                    StartGUI.SetActive(show);
                    StartTitle.SetActive(show);
                    StartPart1.SetActive(show);
                    StartPart2.SetActive(show);

                    StartTitle.transform.localPosition = new Vector3(posOffScreen, -1, 0.0f);
                    StartPart1.transform.localPosition = new Vector3(posOffScreen, 0, 0.0f);
                    StartPart2.transform.localPosition = new Vector3(posOffScreen, 0, 0.0f);
                }
                break;

            case "RemainingGUI":
                if (SelectionRemainingGUI != null)
                {
                    SelectionRemainingGUI.SetActive(show);
                    SelectionRemainingGUI.transform.localPosition = new Vector3(posOffScreen, 0, 0.0f);
                }
                break;

            case "EndGUI":

                if (StartGUI != null && EndGUIInfo != null)
                {
                    EndGUI.SetActive(show);
                    EndGUIInfo.SetActive(show);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Unsubscribes itself before calling OnIdle so that it fires once; while OnIdle is null it
    /// stays subscribed.
    /// </summary>
    protected virtual void OnQueueEmpty()
    {
        if (OnIdle != null)
        {
            OperationQueue.OnQueueEmpty -= OnQueueEmpty;
            OnIdle();
        }
    }

    public void RemoveOnQueueEmpty()
    {
        OperationQueue.OnQueueEmpty -= OnQueueEmpty;
    }

    /// <summary>
    /// Finalizes the bonus with a zero win and hides every panel. The -= then += leaves exactly one
    /// OnQueueEmpty subscription however often this runs.
    /// </summary>
    private void OnExitMachine()
    {
        FinalizeExitBonus(0, true);
        CurrentSelectedNum = 0;
        InitOrDisableGUISection("QuickGUI", false);
        InitOrDisableGUISection("StartGUI", false);
        InitOrDisableGUISection("RemainingGUI", false);
        InitOrDisableGUISection("EndGUI", false);
        (FreeSpinMachine as HypeMachine).UpdateFreeSpinAndBonusGUI();
        OperationQueue.OnQueueEmpty -= OnQueueEmpty;
        OperationQueue.OnQueueEmpty += OnQueueEmpty;
    }
}
