/*
 * Pops up a scaled tooltip showing either a diamond gain or a reached level, tracked by ShowType.
 * ShowLevel displays the level for two seconds and queues a diamond display that Update fires when
 * that time is up. Diamonds then stay for three seconds before Update closes the tooltip.
 * Switching from one kind to the other shrinks the current tooltip first and re-enters the Show
 * method from the close tween's completion callback.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class BetTooltip : MonoBehaviour
{
    private enum Showing
    {
        Nothing,
        Diamonds,
        Level,
    }
    
    public CenteredText DiamondCenteredText;
    public CenteredText LevelCenteredText;

    public Transform ScaleFrom;

    public GameObject RootTooltip;
    public tk2dTextMesh DiamondText;
    public tk2dTextMesh LevelText;

    /// <summary>
    /// Applies to the diamond display only; ShowLevel uses its own two-second span.
    /// </summary>
    private const int ShowDurationSeconds = 3;
    private DateTime HideAtTime
    {
        get;
        set;
    }

    private Showing ShowType
    {
        get;
        set;
    }

    /// <summary>
    /// Pending diamond display queued by ShowLevel; Update runs it once the level time is up,
    /// instead of closing.
    /// </summary>
    System.Action DelayedDiamondCall;

    void Awake()
    {
        this.ShowType = Showing.Nothing;
    }

    public void Hide()
    {
        if (this.ShowType == Showing.Nothing)
            return;
        
        this.DelayedDiamondCall = null;
        this.CloseAnimation(null);
    }

    public void ShowDiamonds(double diamondAmount)
    {
        // The pending call is dropped and the request is retried after the shrink finishes. By
        // then CloseAnimation has set ShowType to Nothing, so the retry takes the open path.
        if (ShowType == Showing.Level)
        {
            this.DelayedDiamondCall = null;
            this.CloseAnimation(() => 
            {
                  this.ShowDiamonds(diamondAmount);
            });

            return;
        }

        // When diamonds are already showing, no open animation runs; only the text changes and the
        // timer restarts.
        if (this.ShowType == Showing.Nothing)
        {
            this.ShowType = Showing.Diamonds;
            this.OpenAnimation();
        }
        
        this.gameObject.SetActive (true);
        this.DiamondCenteredText.gameObject.SetActive (true);
        this.LevelCenteredText.gameObject.SetActive (false);
        this.DiamondText.text = "+" + Util.CreditFormat (diamondAmount, false, false, Util.DecimalFormat.OptionalDecimals);

        this.DiamondCenteredText.Recenter ();

        // Each call restarts the timer, so repeated gains keep the tooltip up for three seconds
        // after the last one.
        this.HideAtTime = DateTime.Now + TimeSpan.FromSeconds(ShowDurationSeconds);
    }

    public void ShowLevel(int level, double diamonds)
    {
        if (this.ShowType == Showing.Diamonds)
        {
            this.CloseAnimation(() => 
            {
                this.ShowLevel(level, diamonds);
            });
            
            return;
        }

        if (this.ShowType == Showing.Nothing)
        {
            this.ShowType = Showing.Level;
            this.OpenAnimation();
        }

        this.gameObject.SetActive (true);
        this.DiamondCenteredText.gameObject.SetActive (false);
        this.LevelCenteredText.gameObject.SetActive (true);
        this.LevelText.text = "Level " + level;

        this.LevelCenteredText.Recenter ();

        this.HideAtTime = DateTime.Now + TimeSpan.FromSeconds(2);

        // Each ShowLevel replaces any earlier pending call, so only the latest diamond amount
        // follows the level display.
        this.DelayedDiamondCall = () => 
        {
            this.ShowDiamonds(diamonds);
        };
    }
    
    void Update ()
    {
        if (this.ShowType == Showing.Nothing)
            return;

        if (this.RootTooltip == null)
            return;

        // Example: ShowLevel at t = 0 fires the queued ShowDiamonds at t = 2. That call finds
        // ShowType Level, closes, and reopens as diamonds after 0.16 s. The diamonds then close
        // about three seconds later, when no call is pending.
        if (DateTime.Now >= this.HideAtTime)
        {
            if (this.DelayedDiamondCall != null)
            {
                this.DelayedDiamondCall();
                this.DelayedDiamondCall = null;
            }
            else
            {
                this.CloseAnimation(null);
            }
        }
    }

    void OpenAnimation()
    {
        // Starts at zero scale and grows to full size over 0.15 s.
        this.RootTooltip.transform.localScale = new Vector3(0, 0, 1);
        
        TweenParms parms = new TweenParms()
            .Prop("localScale", new Vector3(1, 1, 1));
        
        HOTween.To(this.RootTooltip.transform, 0.15f, parms);
    }
    
    void CloseAnimation(System.Action onComplete)
    {
        TweenParms parms = new TweenParms()
            .Prop("localScale", new Vector3(0, 0, 1));

        if (onComplete != null)
        {
            parms = parms.OnComplete(() => onComplete()) as TweenParms;
        }

        HOTween.To(this.RootTooltip.transform, 0.16f, parms);

        // The state resets at once rather than when the tween ends, so a Show call made during the
        // 0.16 s shrink starts a new open tween right away.
        this.ShowType = Showing.Nothing;
    }
}
