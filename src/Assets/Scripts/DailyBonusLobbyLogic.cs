/*
 * Runs the lobby's timed bonus button. A coroutine counts down to the next allowed collection once
 * per second, then switches the button into its ready look. A click handler pays the bonus, adds a
 * VIP-tier extra, logs stats and restarts the countdown. Both the click gate and the countdown
 * compare DateTime.Now with the user's LastCollection and DailyBonusMinuteDuration, so the two
 * share that user state. The looping highlight tween is kept in CollectionButtonLoop so that a
 * later countdown can stop it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;

public class DailyBonusLobbyLogic : MonoBehaviour
{
    public DooberEmitter CoinEmitter;
    public tk2dUIItem CollectButton;
    public tk2dUIItem WatchButton;
    public FlyupText FlyupTextPrefab;

    public GameObject BonusButton;
    public tk2dTextMesh NextBonusInText;
    public tk2dTextMesh CollectText;
    public tk2dTextMesh BonusText;

    /// <summary>
    /// Selects the video layout, where the separate BonusButton is hidden and shown instead of
    /// CollectButton being recolored and animated.
    /// </summary>
    public bool VideoUI;

    private UILogic UI { get; set; }
    /// <summary>
    /// Infinite highlight sequence that is non-null only while the button is in its ready state in
    /// the non-video layout.
    /// </summary>
    private Holoville.HOTween.Sequence CollectionButtonLoop { get; set; }
	
	// Use this for initialization
	void Start ()
    {
        UI = FindObjectOfType(typeof(UILogic)) as UILogic;
        CollectButton.OnClick += CollectButton_OnClick;
	}

    void OnEnable()
    {
        // Restarting the countdown on each enable refreshes the display after the object was
        // inactive, since Unity coroutines stop while the object is disabled.
        StartCoroutine(BuildCollectionTimer());
    }

    void OnDestroy()
    {
        CollectButton.OnClick -= CollectButton_OnClick;
    }

    void CollectButton_OnClick()
    {
        User user = UserManager.Instance.User;
        // Clicks during the countdown do nothing, and the bonus is paid only once the full
        // duration has passed since LastCollection.
        if (DateTime.Now - user.LastCollection > TimeSpan.FromMinutes(user.DailyBonusMinuteDuration))
        {
            // The user is saved right after collecting, and the countdown is restarted even when
            // no bonus resource comes back.
            Resource bonus = user.CollectBonus();
            UserManager.Instance.Save();

            StartCoroutine(BuildCollectionTimer());
            if (bonus != null)
            {
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);

                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", bonus.Count);
                StatsManager.Instance.LogEvent("collectDailyBonus", new Dictionary<string, object>
                {
                    {"playerLevel", user.Level.LevelNum.ToString()},
                    {"credits", bonus.Count.ToString()},
                }, false, 0L, true, 0d);

                if (CoinEmitter != null)
                {
                    // firework effect
                    CoinEmitter.Emit(60, 3f, Rect.MinMaxRect(-50, 100, 50, 40));
                }

                double buffAmount = user.DailyBonusCreditBuff;
                // The bonus count already includes the credit buff, so the buff is split off to
                // show the base separately; for example, a count of 1000 with a buff of 200 shows
                // +800 Credits.
                double baseAmount = bonus.Count - buffAmount;
                
                FlyupText flyup = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                if (flyup != null)
                {
                    flyup.Fire("+" + baseAmount + " Credits", new Vector3(240.0954f, -164.8704f, 412f));
                }

                VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
                VIPTier vipTier = vipConfig.Tiers[user.CalculateVIPTier(vipConfig.Tiers)];
                // The VIP extra is a rounded share of the base only, added straight to Credits and
                // saved again; with a base of 800 and a DailyBonusPercent of 0.1 it adds 80, so
                // the second flyup reads +280 Bonus.
                double bonusAmount = System.Math.Round(baseAmount * vipTier.DailyBonusPercent);
                user.Credits += bonusAmount;
                UserManager.Instance.Save();

                buffAmount += bonusAmount;

                if (buffAmount > 0)
                {
                    FlyupText flyup2 = Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
                    flyup2.Fire("+" + buffAmount + " Bonus", new Vector3(240.0954f, -140f, 412f));
                }

                // Subtracting bonus.Count removes the collected bonus from the balance before
                // comparing it with the low-balance threshold, so win points go to players whose
                // balance without it is under that threshold.
                if (user.Credits - bonus.Count < user.Level.LowBalanceThreshold0)
                {
                    user.GrantWinPoints(user.Level.WinPointsOnCollect);
                }

                IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
                ChallengeManager.Instance.OnCollectHourly();

                if (UI != null && UI.CurrentSlotMachineUI != null)
                {
                    UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
                }
            }
        }
    }

    /// <summary>
    /// Resets the display to the waiting state and stops any running highlight. It then ticks the
    /// countdown text once per second until the duration has passed, and finally shows the ready
    /// state.
    /// </summary>
    IEnumerator BuildCollectionTimer()
    {
        // Use this to allow multiple time changes but stop any current looping effect
        if (VideoUI)
        {
            if (BonusButton != null)
            {
                BonusButton.gameObject.SetActive(false);
            }
        }
        else
        {
            CollectButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_gray");
        }
        NextBonusInText.gameObject.SetActive(true);
        CollectText.gameObject.SetActive(false);
        BonusText.gameObject.SetActive(false);

        if (CollectionButtonLoop != null)
        {
            CollectionButtonLoop.Kill();
            CollectionButtonLoop = null;
            // Killing the sequence can leave the button mid-bounce, so its scale and rest position
            // are set back by hand.
            CollectButton.transform.localScale = Vector3.one;
            CollectButton.transform.localPosition = new Vector3(5.443512f, -6.63501f, 0f);
        }

        User user = UserManager.Instance.User;
        while (DateTime.Now - user.LastCollection < TimeSpan.FromMinutes(user.DailyBonusMinuteDuration))
        {
            // For example, a 60 minute duration with the last collection 45:30 ago leaves 14:30 on
            // the button; the format string uses only the minutes and seconds arguments.
            TimeSpan remaining = TimeSpan.FromMinutes(user.DailyBonusMinuteDuration) - (DateTime.Now - user.LastCollection);
            WatchButton.gameObject.SetActive(false);
            CollectButton.gameObject.SetActive(true);
            CollectButton.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{1:00}:{2:00}",
                                                                                       remaining.Hours,
                                                                                       remaining.Minutes,
                                                                                       remaining.Seconds);
            CollectButton.GetComponentInChildren<tk2dTextMesh>().Commit();
            yield return new WaitForSeconds(1f);
        }

        WatchButton.gameObject.SetActive(false);
        CollectButton.gameObject.SetActive(true);
        if (VideoUI)
        {
            if (BonusButton != null)
            {
                BonusButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // Highlight collection button
            CollectButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_green");

            // Loops(-1) repeats forever: a 0.3 s relative rise of 15 units, a 0.5 s bouncing drop
            // of 15 back to the start, then a 1 s pause, until the next countdown kills it.
            CollectionButtonLoop = new Holoville.HOTween.Sequence(
                new Holoville.HOTween.SequenceParms().Loops(-1));
            CollectionButtonLoop.Append(Holoville.HOTween.HOTween.To(CollectButton.transform, 0.3f,
                new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(0, 15f, 0), true)
                    .Ease(Holoville.HOTween.EaseType.EaseOutQuad)));
            CollectionButtonLoop.Append(Holoville.HOTween.HOTween.To(CollectButton.transform, 0.5f,
                new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(0, -15f, 0), true)
                    .Ease(Holoville.HOTween.EaseType.EaseOutBounce)));
            CollectionButtonLoop.AppendInterval(1);
            CollectionButtonLoop.Play();
        }
        
        CollectButton.GetComponentInChildren<tk2dTextMesh>().text = string.Empty;
        CollectButton.GetComponentInChildren<tk2dTextMesh>().Commit();

        NextBonusInText.gameObject.SetActive(false);
        CollectText.gameObject.SetActive(true);
        BonusText.gameObject.SetActive(true);

        yield return null;
    }
}
