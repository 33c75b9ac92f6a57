/*
 * Shows a bobbing prompt sprite only while a tk2d scrollable area rests on one chosen page. Start
 * records the rest position and subscribes to page landings, and each landing then activates or
 * deactivates the prompt by comparing page indexes.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Random = UnityEngine.Random;

public class ScrollPrompt : MonoBehaviour
{
    public tk2dUIScrollableArea Area;
    public int pageNumber;
    public Boolean pointingRight;

    private Boolean activated;
    private Tweener tween;
    private Vector3 startPos;

    void Start()
    {
        this.startPos = transform.localPosition;
        this.Area.OnPageLanded += this.Area_OnPageLanded;
        if(this.pageNumber == 0)
        {
            this.Activate();
        }
        else
        {
            this.Deactivate();
        }
    }

    void OnDestroy()
    {
        if (this.Area != null)
            this.Area.OnPageLanded -= this.Area_OnPageLanded;
    }

    void Area_OnPageLanded(int page)
    {
        if (page == this.pageNumber)
        {
            this.Activate();
        }
        else
        {
            this.Deactivate();
        }
    }

    public void Activate()
    {
        // Landing again on the already active page skips this, so the bob animation is not
        // restarted.
        if (!this.activated)
        {
            if (this.tween != null)
                this.tween.Kill();
            this.GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 1);
            // Resetting first makes the relative -5 y offset always start from the rest point,
            // even if a previous tween was killed mid-loop.
            this.transform.localPosition = this.startPos;
            this.tween = HOTween.To(this.transform, 1f, new TweenParms().Prop("localPosition", new Vector3(0,-5,0), true).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine));
            this.activated = true;
        }
    }

    public void Deactivate()
    {
        if (this.tween != null)
            this.tween.Kill();
        // Hides by zero alpha only, leaving the position wherever the killed tween stopped until
        // Activate resets it.
        this.GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);
        this.activated = false;
    }
}
