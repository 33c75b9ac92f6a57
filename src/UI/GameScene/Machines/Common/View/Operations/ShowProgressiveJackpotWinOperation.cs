/*
 * Plays a tier-specific progressive jackpot animation over the machine view for a set time and
 * then completes. The constructor picks the animation once. Process creates the animation and
 * waits. Skip delays the real skip by one second, and OnSkippedOrCompleted destroys the instance.
 */
using System.Collections;
using Holoville.HOTween;
using UnityEngine;
using Object = UnityEngine.Object;

public class ShowProgressiveJackpotWinOperation : MachineViewOperation
{
    private GameObject m_animationInstance;
    private bool m_isSkipped;

    private readonly SimpleMachineRoot.WinAnimation m_animationToUse;
    private readonly float m_animationDuration;

    public ShowProgressiveJackpotWinOperation(SimpleMachineView view, string jackpotTier, float manualTime) : base(view)
    {
        Skippable = true;
        SkipBlock = true;
        AutoComplete = true;

        // Only the three tier names below with an assigned prefab select an animation. Any other
        // name, a missing prefab or a non-progressive root leaves m_animationToUse null, so
        // Process completes immediately.
        if (View.Root.IsProgressive)
        {
            if (jackpotTier == "MiniJackpot" && View.Root.MiniJackpotWinAnimation.Prefab != null)
            {
                m_animationToUse = View.Root.MiniJackpotWinAnimation;
            }
            else if (jackpotTier == "MajorJackpot" && View.Root.MajorJackpotWinAnimation.Prefab != null)
            {
                m_animationToUse = View.Root.MajorJackpotWinAnimation;
            }
            else if (jackpotTier == "GrandJackpot" && View.Root.GrandJackpotWinAnimation.Prefab != null)
            {
                m_animationToUse = View.Root.GrandJackpotWinAnimation;
            }

            if (m_animationToUse != null)
            {
                m_animationDuration = manualTime;
            }
        }
    }

    protected override IEnumerator Process()
    {
        if (m_animationToUse != null)
        {
            m_animationInstance = Util.InstantiateOnParent(m_animationToUse.Prefab, View.transform);

            // A manualTime of zero or less means no wait, so Complete runs on the same frame the
            // animation is created.
            if (m_animationDuration > 0)
            {
                yield return new WaitForSeconds(m_animationDuration);
            }
        }

        Complete();
    }

    public override bool Skip()
    {
        // Use the default skip when no animation is showing
        if (m_animationInstance == null)
        {
            return base.Skip();
        }            

        // Further skips during the one-second delay are ignored, so only one DelayedSkip coroutine
        // runs per operation.
        if (m_isSkipped)
        {
            return false;
        }
        
        m_isSkipped = true;

        // Returning false leaves the operation running, so the animation plays for one more second
        // before DelayedSkip finishes it.
        UnityRunner.Instance.StartCoroutine(DelayedSkip(1f));

        return false;
    }

    private IEnumerator DelayedSkip(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        OnSkipped();

        Complete();
    }

    protected override void OnSkippedOrCompleted()
    {
        if (m_animationInstance == null)
            return;
        
        // Clearing the reference makes a repeat call do nothing and sends later skips to the
        // default path.
        Object.Destroy(m_animationInstance);
        m_animationInstance = null;
    }
}
