/*
 * Shows a short level-up toaster that slides in, counts the level's credit grant up in the reward
 * text, and slides out again. Init plays the level-up and payout sounds and starts a coroutine
 * that raises OnComplete after 0.05 s. It then runs ShowLevelUpGUI, which makes the content
 * visible, clears earlier tweens, and starts the star, level image, count-up and slide-in tweens.
 * When the slide-in finishes, OnClose starts CloseToaster, which waits WaitTimeTillClose seconds,
 * then slides the content back out and hides it. Update copies displayRewardAmount into the text
 * every frame.
 */
using UnityEngine;
using Engine;
using System;
using Holoville.HOTween;
using System.Collections.Generic;
using System.Collections;

public class LevelUpV3Dialog : MonoBehaviour
{
    public GameObject LevelImage;
    public GameObject StarLeft;
    public GameObject StarRight;
    public GameObject RewardObject;
    public tk2dTextMesh RewardTextMiddle;
    public GameObject Content;
    /// <summary>
    /// HOTween tweens this value from its current value to Credits, and Update displays it, so the
    /// text counts up over CountMoneyTime.
    /// </summary>
    public int displayRewardAmount { get; set; }

    public event EventHandler OnComplete;

    /// <summary>
    /// Credits counted up in the reward text
    /// </summary>
    private int Credits;

    /// <summary>
    /// Fetch the UILogic for Rewards
    /// </summary>
    private UILogic UI;

    #region Parameters
    public float AnimateInPositionY;
    public float AnimateOutPositionY;
    public float AnimationOutZoomDuration;
    public float AnimationInZoomDuration;
    public float WaitTimeTillClose;
    public float CountMoneyTime;
    #endregion

    /// <summary>
    /// Every tween this toaster starts, kept so that a later Init can finish and kill them before
    /// starting new ones.
    /// </summary>
    private List<Tweener> Tweens;

    // Use this for initialization
    public void Start()
    {
        this.SetContentVisible(false);
    }

    public void Init(Level newLevel, bool hasNewBet, double newBet, UILogic ui)
    {
        UI = ui;

        //Play Sound
        playSounds();

        // Parses the grant's string form as an int, so the value must print as a whole number
        // within int range.
        Credits = int.Parse(newLevel.CreditGrant.ToString() + "");

        //Close toaster after timer
        StartCoroutine(CompleteEvent());

        //Levelup the toaster
        ShowLevelUpGUI();
    }

    void ShowLevelUpGUI()
    {
        //Open the content to see it
        Open();

        // On the first call this creates the list; on later calls it completes and kills the
        // previous tweens so they do not fight the new ones.
        InitTweens();

        //animate content up and down
        this.transform.localPosition = new Vector3(165, AnimateOutPositionY, -20);

        //Animates stars left and right
        Tweens.Add(HOTween.From(StarLeft.transform, AnimationInZoomDuration,
            new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutBounce)));
        Tweens.Add(HOTween.From(StarRight.transform, AnimationInZoomDuration,
            new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutBounce)));

        //Animate the Level number image
        Tweens.Add(HOTween.From(LevelImage.transform, AnimationInZoomDuration,
            new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseInBack)));

        //Count up the reward amount
        Tweens.Add(HOTween.To(this, CountMoneyTime, "displayRewardAmount", Credits));

        //animate Mask Reward
        Tweens.Add(HOTween.To(this.transform, AnimationInZoomDuration,
        new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, AnimateInPositionY, this.transform.localPosition.z))
         .Ease(EaseType.Linear).OnComplete((_) =>
        {
            // When the slide-in completes, control passes to the delayed slide-out.
            OnClose();
        })));
    }

    void InitTweens()
    {
        this.transform.position = new Vector3(this.transform.position.x, AnimateOutPositionY, this.transform.position.z);

        if (Tweens == null)
        {
            Tweens = new List<Tweener>();
        }
        else
        {
            CompleteEvent();
            // Uses the same name that OnClose starts, so a pending slide-out from the previous run
            // is cancelled.
            StopCoroutine("CloseToaster");
            int TweenCount = Tweens.Count;
            for (int i = 0; i < TweenCount; i++)
            {
                // Complete runs before Kill, so each old tween jumps to its end state instead of
                // stopping midway.
                Tweens[i].Complete();
                Tweens[i].Kill();
            }
            Tweens.Clear();
        }
    }

    public void Update()
    {
        RewardTextMiddle.text = displayRewardAmount + "";
    }

    public void Open()
    {
        SetContentVisible(true);
    }

    private void SetContentVisible(bool visible)
    {
        if (this.Content != null)
        {
            this.Content.SetActive(visible);
        }
    }

    public void OnClose()
    {
        // Started by name so that InitTweens can stop it with StopCoroutine using the same name.
        StartCoroutine("CloseToaster");
    }

    private IEnumerator CloseToaster()
    {
        yield return new WaitForSeconds(WaitTimeTillClose);

        //animate content up and down
        Tweens.Add(HOTween.To(this.transform, AnimationOutZoomDuration,
                new TweenParms().Prop("localPosition", new Vector3(this.transform.localPosition.x, AnimateOutPositionY, this.transform.localPosition.z))
                 .Ease(EaseType.Linear).OnComplete((_) =>
                {
                    //Close the content
                    SetContentVisible(false);
                })));
    }

    IEnumerator CompleteEvent()
    {
        // OnComplete waits until 0.05 s after Init, so subscribers run after ShowLevelUpGUI has
        // set up the toaster.
        yield return new WaitForSeconds(0.05f);

        if (OnComplete != null)
        {
            OnComplete(this, System.EventArgs.Empty);
        }
    }

    void playSounds()
    {
        //Play Level up SFX
        AudioClip levelUpSound = Resources.Load<AudioClip>("Audio/LevelUp");

        if (levelUpSound != null)
        {
            SlotsAudioManager.Instance.Play(levelUpSound, 1f, 0f, levelUpSound.length);
        }

        //Play +Credits sound
        AudioClip creditsSound = Resources.Load<AudioClip>("Audio/PayoutSound");

        if (creditsSound != null)
        {
            SlotsAudioManager.Instance.Play(creditsSound, 1f, 0f, creditsSound.length);
        }
    }
}
