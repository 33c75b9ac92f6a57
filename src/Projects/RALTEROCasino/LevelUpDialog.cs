/*
 * Fills and animates a level-up dialog. Init turns the new level's DialogType into one reward
 * layout, falling back to the Credits layout when a new machine or bet cannot be offered. It then
 * writes the level label and, when configured, the VIP points for that level. Open runs the
 * entrance tweens and the level-up sound. Start hooks both buttons: OK fires an ad hook and
 * OnComplete before closing, while the machine button closes first and then raises
 * OnGotoNewMachine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class LevelUpDialog : DialogView
{
    public tk2dSprite RewardImage;
    public tk2dUIItem OKButton;
    public tk2dUIItem GotoMachineButton;
    public tk2dTextMesh RewardText;
    public tk2dTextMesh LevelText;
    public tk2dSprite FlairTL;
    public tk2dSprite FlairTR;
    public tk2dSprite FlairBL;
    public tk2dSprite FlairBR;
    public GameObject VIPInfo;
    public tk2dTextMesh VIPPointText;

    public event EventHandler OnComplete;

    public event EventHandler OnGotoMap;

    /// <summary>
    /// Raised by the machine button, which Init only activates for the NewMachine layout.
    /// </summary>
    public event Action OnGotoNewMachine;

    void Start()
    {
        OKButton.OnClick += new Action(OKButton_OnClick);
        GotoMachineButton.OnClick += new Action(GotoMachineButton_OnClick);
    }

    public override void Open()
    {
        base.Open();
        // HOTween.From runs from the given values back to the current ones, so each flair slides
        // in from this offset to its scene position; the bottom pair starts 0.2 seconds after the
        // top pair.
        Holoville.HOTween.HOTween.From(FlairTL.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(-91.54235f, 12.71515f, 7.016357f)).Delay(0.7f));
        Holoville.HOTween.HOTween.From(FlairBL.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(-133.8969f, -21.07611f, 3.7f)).Delay(0.9f));
        Holoville.HOTween.HOTween.From(FlairTR.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(88.20316f, 12.71515f, 7.016357f)).Delay(0.7f));
        Holoville.HOTween.HOTween.From(FlairBR.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(136.4521f, -21.07611f, 3.7f)).Delay(0.9f));
        // The reward image grows from 0.3 scale after half a second, while the whole dialog grows
        // from 0.3 over one second with no delay.
        Holoville.HOTween.HOTween.From(RewardImage.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0.3f, 0.3f, 0.3f)).Delay(0.5f).Ease(Holoville.HOTween.EaseType.EaseOutExpo));
        Holoville.HOTween.HOTween.From(transform, 1f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0.3f, 0.3f, 0.3f)).Ease(Holoville.HOTween.EaseType.EaseOutExpo));
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/LevelUp") as AudioClip, 1f, 0f, -1f);
    }

    void GotoMachineButton_OnClick()
    {
        // Close runs before OnGotoNewMachine, the reverse of the OK button's order.
        base.Close();
        if (OnGotoNewMachine != null)
        {
            OnGotoNewMachine();
        }
    }

    void OKButton_OnClick()
    {
        AdManager.Instance.TriggerAdHook("after_level_up", true);
        if (OnComplete != null)
        {
            OnComplete(this, EventArgs.Empty);
        }
        base.Close();
    }

    static Dictionary<string, int> RewardTypes = new Dictionary<string, int>
    {
        {"XP", 5},
        {"Bet", 4},
        {"NewMachine", 3},
        {"Tourney", 2},
        {"Credits", 1},
        {"DailyBonus", 0}
    };

    public void Init(Level newLevel, bool hasNewBet)
    {
        // Reset to the one-button layout with OK centred at x -4.15; only the NewMachine case
        // below brings back the second button, so a layout from an earlier call does not persist.
        GotoMachineButton.gameObject.SetActive(false);
        Vector3 buttonPos = OKButton.transform.localPosition;
        buttonPos.x = -4.153309f;
        OKButton.transform.localPosition = buttonPos;

        // A NewMachine level shows Credits when no bundle has this level number, the bundle is
        // named ComingSoon, or the NoNewMachineButton experiment is 1; a Bet level shows Credits
        // when hasNewBet is false.
        string dialogType = newLevel.DialogType;
        if (newLevel.DialogType == "NewMachine")
        {
            var bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(new Predicate<BundleDescription>((m) => { return m.Level == newLevel.LevelNum; }));
            if (bundle == null || bundle.Name == "ComingSoon" || UserManager.Instance.GetExperiment("NoNewMachineButton") == 1)
            {
                dialogType = "Credits";
            }
        }
        else if (newLevel.DialogType == "Bet" && !hasNewBet)
        {
            dialogType = "Credits";
        }

        // Types with no case here, such as Tourney, leave the sprite and reward text as they were.
        switch (dialogType)
        {
            case "Credits":
                RewardImage.SetSprite("coins_large");
                // The n0 format adds group separators and no decimals, e.g. a grant of 25000 reads
                // 25,000 in an English culture.
                RewardText.text = "You have received\r\n" + newLevel.CreditGrant.ToString("n0") + " Credits!";
                break;
            case "Bet":
                RewardImage.SetSprite("levelup_imageMaxbet");
                RewardText.text = "Your Maximum bet\r\namount has increased!";
                break;
            case "XP":
                RewardImage.SetSprite("levelup_imageDiamond");
                RewardText.text = "Your bets will now\r\nyield more diamonds!";
                break;
            case "DailyBonus":
                RewardImage.SetSprite("coins_large");
                RewardText.text = "Your Daily Bonus\r\nis now " + newLevel.DailyBonus + " Credits!";
                break;
            case "NewMachine":
                RewardImage.SetSprite("levelup_imageNewmachine");
                RewardText.text = "You have unlocked\r\na new slot machine!";
                var bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(new Predicate<BundleDescription>((b) => { return b.Level == newLevel.LevelNum; }));
                // With a matching bundle the machine button is shown and OK moves left to x -81 so
                // the two sit side by side.
                if (bundle != null)
                {
                    GotoMachineButton.gameObject.SetActive(true);
                    buttonPos = OKButton.transform.localPosition;
                    buttonPos.x = -81;
                    OKButton.transform.localPosition = buttonPos;
                }
                break;
        }
        RewardText.Commit();

        LevelText.text = "Level " + newLevel.LevelNum;
        LevelText.Commit();

        // The VIP block is optional: if either reference is unassigned or the config has no VIP
        // point list, Init stops here and VIPInfo keeps its earlier state.
        if (VIPInfo == null || VIPPointText == null)
        {
            return;
        }

        if (GameConfig.Instance.VIPPoints == null)
        {
            return;
        }

        // Only the first entry for this level counts; e.g. Points 50 shows +50 above VIP, and no
        // entry hides the block.
        var vipPoint = GameConfig.Instance.VIPPoints.FirstOrDefault(p => p.Level == newLevel.LevelNum);
        if (vipPoint != null)
        {
            this.VIPPointText.text = string.Format("+{0}\nVIP", vipPoint.Points);
            this.VIPInfo.SetActive(true);
        }
        else
        {
            this.VIPInfo.SetActive(false);
        }
    }
}
