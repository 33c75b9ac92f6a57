/*
 * Shows per-symbol spin results for a slot machine and rolls a total credit figure up to a target.
 * Init fills one prefab container per symbol, as many as the shorter of Containers and
 * config.Symbols, then rolls the total to the "win_total" entry of the results. The rollup is a
 * HOTween sequence animating the RollupAmount property; each set of that property rewrites the
 * total text, and a loop sound plays until the sequence's end callback stops it. The close and
 * collect buttons share one handler, which can send the player to the lobby before closing.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class SpinStatsDialog : DialogView
{
    /// <summary>
    /// Length in seconds of the rollup started by Init.
    /// </summary>
    public float RollupTimeout = 3;
    public tk2dUIItem BuyButton;
    public tk2dUIItem CloseButton;
    public tk2dUIItem CollectButton;
    public tk2dUIItem InfoButton;
    public tk2dTextMesh TotalAmountText;
    public Transform[] Containers;
    public GameObject StatsContainerPrefab;

    /// <summary>
    /// The running rollup; killed before a new one starts so two tweens never drive RollupAmount at
    /// once.
    /// </summary>
    private Sequence TweenSequence;
    /// <summary>
    /// Last target; delta increments add onto this rather than onto the value shown mid-animation.
    /// </summary>
    private double TargetAmount = 0;
    public AudioClip RollUpLoopAudio;
    private AudioSource RollUpLoopSource { get; set; }

    private double rollup = 0;
    /// <summary>
    /// HOTween drives this through its name string, so renaming it breaks the tween; the setter
    /// rewrites the text on every step of the rollup.
    /// </summary>
    public double RollupAmount
    {
        get
        {
            return rollup;
        }
        set
        {
            rollup = value;
            FormatAmount(rollup);
        }
    }

    private float StartRollup;

    public bool LoadLobbyOnClose;

    void Awake()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += new Action(CloseButton_OnClick);
        }
        if (CollectButton != null)
        {
            CollectButton.OnClick += new Action(CloseButton_OnClick);
        }
        if (InfoButton != null)
        {
            InfoButton.OnClick += new Action(this.InfoButton_OnClick);
        }
    }

    private void CloseButton_OnClick()
    {
        if (LoadLobbyOnClose)
        {
            UILogic UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
            UI.GotoLobby();
        }

        this.Close();
    }

    private void InfoButton_OnClick()
    {
    }

    public void Init(Engine.SlotConfig config, Dictionary<string, double> results, tk2dSpriteCollectionData artset)
    {
        List<Engine.Symbol> symbols = config.Symbols;

        for (int containerIndex = 0; containerIndex < Containers.Length; containerIndex++)
        {
            if (containerIndex < symbols.Count)
            {
                double amount = 0;
                // Symbols with no entry in results show 0.
                if (results.ContainsKey(symbols[containerIndex].Name))
                {
                    amount = results[symbols[containerIndex].Name];
                }
                GameObject symbolContainerInstance = Util.InstantiateOnParent(StatsContainerPrefab, Containers[containerIndex]);
                var symbolContainer = symbolContainerInstance.GetComponent<SpinStatsContainer>();
                if (symbolContainer != null)
                {
                    symbolContainer.Init(symbols[containerIndex], artset, amount, config.Name);
                }
            }
        }
        // results must hold a "win_total" key, otherwise the Dictionary indexer throws.
        Increment(results["win_total"], false, RollupTimeout);
    }

    public void Increment(double creditAmount, bool delta = false, float durationSeconds = 1.0f)
    {
        if (TweenSequence != null)
        {
            TweenSequence.Kill();
        }

        double targetAmount = 0;
        if (!delta)
        {
            targetAmount = creditAmount;
        }
        else
        {
            // Example: TargetAmount 100 and Increment(50, true) roll to 150 even if the display
            // still reads 80.
            targetAmount = TargetAmount + creditAmount;
        }
        TargetAmount = targetAmount;

        // The loop only starts for a positive credit amount; with delta the test is on the
        // increment, not the target.
        if (RollUpLoopAudio != null && creditAmount > 0)
        {
            RollUpLoopSource = SlotsAudioManager.Instance.Loop(RollUpLoopAudio, 1);
        }

        TweenSequence = new Sequence();
        TweenSequence.Append(HOTween.To(this, durationSeconds, new TweenParms().Prop("RollupAmount", new PlugDouble(TargetAmount)).Ease(EaseType.Linear)));
        // Runs once the tween finishes, stopping the loop sound started above if there is one.
        TweenSequence.AppendCallback(() =>
        {
            if (RollUpLoopSource != null)
            {
                RollUpLoopSource.Stop();
            }
        });
        StartRollup = Time.time;
        TweenSequence.Play();
    }

    private void FormatAmount(double creditAmount)
    {
        if (TotalAmountText != null)
        {
            TotalAmountText.text = Util.CreditFormat(creditAmount);
        }
    }
}
