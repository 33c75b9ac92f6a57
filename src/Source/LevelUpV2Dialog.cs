/*
 * Shows the level-up reward dialog. Init picks a reward layout from the new level's DialogType,
 * fills the texts and sprites, and shows the VIP points row when the level has an entry. Open then
 * plays the entry tweens and the sound, and schedules the VIP toaster when Init found VIP points.
 * Init must run before Open, because Open reads ShowingVIP and only Init sets it. Button clicks go
 * through OKButton_OnClick or GotoMachineButton_OnClick, which raise the dialog's events and call
 * OnClose; OnClose kills the pending toaster tween, dismisses any toaster already shown, and
 * closes the dialog with or without a shrink tween.
 */
using Engine;
using System;
using System.Linq;
using UnityEngine;

public class LevelUpV2Dialog : DialogView
{
    public tk2dSprite LevelImage;
    public tk2dTextMesh LevelText;

    public tk2dUIItem OKButton;
    public tk2dUIItem GotoMachineButton;
    public tk2dUIItem CloseButton;

    //Flairs
    public tk2dSprite FlairTL;
    public tk2dSprite FlairTR;
    public tk2dSprite FlairBL;
    public tk2dSprite FlairBR;

    public GameObject RewardObject;
    public tk2dSprite RewardImage;
    public tk2dTextMesh RewardTitle;
    public tk2dTextMesh RewardText;
    public tk2dTextMesh RewardTextMiddle;

    public GameObject VIPRewardObject;
    public tk2dTextMesh VIPRewardText;

    /// <summary>
    /// Toaster returned by UILogic.ShowVIPToaster; it stays null until the VIP tween completes, so
    /// OnClose only dismisses a toaster that was actually shown.
    /// </summary>
    private Assets.SlotMachineLogic.ToasterConfig VIPToaster;
    /// <summary>
    /// Delay tween whose completion shows the VIP toaster; OnClose kills it, so closing early keeps
    /// the toaster from appearing after the dialog is gone.
    /// </summary>
    private Holoville.HOTween.Tweener VIPToasterTween;
    /// <summary>
    /// Set by Init when a VIP points entry exists for the new level and never reset to false in
    /// this class; it also decides whether Init lowers the reward row.
    /// </summary>
    private bool ShowingVIP;

    public event EventHandler OnComplete;
    public event EventHandler OnGotoMap;
    public event Action OnGotoNewMachine;

    // Use this for initialization
    void Start()
    {
        OKButton.OnClick += OKButton_OnClick;
        GotoMachineButton.OnClick += GotoMachineButton_OnClick;
        // The close button shares the OK handler, so it also fires the ad hook and OnComplete.
        CloseButton.OnClick += OKButton_OnClick;
    }

    public override void Open()
    {
        base.Open();

        //Play Flair Tweens
        Holoville.HOTween.HOTween.From(
            FlairTL.transform,
            0.35f,
            new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(-70f, 75f, 0)).Delay(0.5f));

        // Each From tween starts a flair at the given offset and moves it to its scene position
        // over 0.35 s after a 0.5 s delay, so the corner flairs fly in once the dialog's scale-in
        // is under way.
        Holoville.HOTween.HOTween.From(
            FlairTR.transform,
            0.35f,
            new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(70f, 75f, 0)).Delay(0.5f));

        Holoville.HOTween.HOTween.From(
            FlairBL.transform,
            0.35f,
            new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(-112f, 75f, -1)).Delay(0.5f));

        Holoville.HOTween.HOTween.From(
            FlairBR.transform,
            0.35f,
            new Holoville.HOTween.TweenParms().Prop("localPosition", new Vector3(112f, 75f, -1)).Delay(0.5f));

        //Play spinning number
        Holoville.HOTween.HOTween.From(
               LevelImage.transform,
                0.75f,
                new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Delay(0.5f)
                .Ease(Holoville.HOTween.EaseType.EaseOutBounce));

        //Animate in background
        Holoville.HOTween.HOTween.From(
                this.transform,
                0.75f,
                new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0.3f, 0.3f, 0.3f))
                .Ease(Holoville.HOTween.EaseType.EaseOutBounce));

        // Loaded from Resources each time the dialog opens; if the clip is missing, the sound is
        // skipped.
        AudioClip levelUpSound = Resources.Load<AudioClip>("Audio/LevelUp");

        if (levelUpSound != null)
        {
            SlotsAudioManager.Instance.Play(levelUpSound, 1f, 0f, levelUpSound.length);
        }

        // Show VIP Toaster
        if (this.ShowingVIP)
        {
            // This tween only serves as a 1.4 s timer: it moves the OK button by a negligible
            // amount so that its OnComplete shows the toaster after the dialog's entry animation.
            this.VIPToasterTween = Holoville.HOTween.HOTween.From(
                this.OKButton.transform,
                1.4f,
                new Holoville.HOTween.TweenParms()
                    .Prop("localPosition", this.OKButton.transform.localPosition + new Vector3(0.000001f, 0, 0)) // tweening to local position does not trigger appear/visibility changes
                    .OnComplete(() =>
                    {
                        // UILogic is looked up when the timer completes, and the returned toaster
                        // is kept so that OnClose can dismiss it.
                        UILogic ui = (UILogic)GameObject.FindObjectOfType(typeof(UILogic));
                        this.VIPToaster = ui.ShowVIPToaster(new Assets.SlotMachineLogic.ToasterConfig
                        {
                            IgnoreDuration = true
                        });
                    }));
        }
    }

    private void GotoMachineButton_OnClick()
    {
        // Closes at once, without the shrink tween, before handing control to the new machine
        // subscriber; this path raises neither OnComplete nor the ad hook.
        OnClose(false);

        if (OnGotoNewMachine != null)
        {
            OnGotoNewMachine();
        }
    }

    private void OKButton_OnClick()
    {
        // The ad hook fires before OnComplete, and OnComplete fires before the close, so
        // subscribers run while the dialog is still open.
        AdManager.Instance.TriggerAdHook("after_level_up", true);

        if (OnComplete != null)
        {
            OnComplete(this, System.EventArgs.Empty);
        }

        OnClose();
    }

    public void OnClose(bool animate = true)
    {
        // UILogic is looked up on every close, but it is only used when VIPToaster is set.
        UILogic ui = (UILogic)GameObject.FindObjectOfType(typeof(UILogic));

        if (this.VIPToasterTween != null)
            this.VIPToasterTween.Kill();

        if (this.VIPToaster != null)
            ui.Toaster.DismissToaster(this.VIPToaster);

        if (animate)
        {
            // Shrinks the dialog to zero scale over 0.25 s and closes it only when the tween
            // finishes.
            Holoville.HOTween.HOTween.To(
                this.transform,
                0.25f,
                new Holoville.HOTween.TweenParms()
                    .Prop("localScale", new Vector3(0.0f, 0.0f, 0.0f))
                    .OnComplete(() =>
                    {
                        base.Close();
                    }));
        }
        else
        {
            base.Close();
        }
    }

    /// <summary>
    /// Hides the new machine and close buttons by default; only the NewMachine case turns them back
    /// on and hides OK.
    /// </summary>
    public void Init(Level newLevel, bool hasNewBet, double newBet)
    {
        //Init buttons
        GotoMachineButton.gameObject.SetActive(false);
        CloseButton.gameObject.SetActive(false);

        // The type falls back to Credits in three cases: a NewMachine level with no matching
        // bundle or a bundle named ComingSoon, a NewMachine level while the NoNewMachineButton
        // experiment is 1, or a Bet level when hasNewBet is false.
        string type = newLevel.DialogType;

        if (newLevel.DialogType == "NewMachine")
        {
            var machine = UserManager.Instance.User.LastBundleConfig.Bundles.Find((BundleDescription m) => m.Level == newLevel.LevelNum);

            if (machine == null || machine.Name == "ComingSoon" || UserManager.Instance.GetExperiment("NoNewMachineButton") == 1)
            {
                type = "Credits";
            }
        }
        else if (newLevel.DialogType == "Bet" && !hasNewBet)
        {
            type = "Credits";
        }

        // The level numbered one lower; only the XP case reads it.
        Level prevLevel = GameConfig.Instance.Levels.Find(l => l.LevelNum == newLevel.LevelNum - 1);

        // A type with no case here leaves the reward sprite and texts as they are in the scene.
        switch (type)
        {

            case "Credits":
                RewardImage.SetSprite("Icon-Credits");
                RewardTextMiddle.text = "+" + newLevel.CreditGrant.ToString("n0") + " Credits";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "Bet":
                RewardImage.SetSprite("Icon-More-Credits");
                RewardTextMiddle.text = "Max Bet increased to " + newBet.ToString("n0") + "!";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "XP":
                double ogLevelXP = prevLevel.ExpSpinMultiplier;
                double newLevelXP = newLevel.ExpSpinMultiplier;
                // Percentage gain of the spin multiplier, rounded down; for example, going from 4
                // to 5 gives floor((5 / 4 - 1) * 100) = 25.
                double percentage = Math.Floor(((newLevelXP / ogLevelXP) - 1) * 100);
                RewardImage.SetSprite("Icon-More-Gems");
                RewardTextMiddle.text = "Bets yield " + percentage + "% more Diamonds!";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "DailyBonus":
                RewardImage.SetSprite("Icon-Bigger-Bonus");
                RewardTextMiddle.text = "Daily Bonus increased to " + newLevel.DailyBonus.ToString("n0") + " Credits";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;
                break;
            case "NewMachine":
                // This case is reached only when the earlier lookup found a usable bundle, so the
                // buttons are switched on here.
                var machine = UserManager.Instance.User.LastBundleConfig.Bundles.Find((BundleDescription m) => m.Level == newLevel.LevelNum);

                RewardImage.SetSprite("Icon-New-Machine");
                RewardTextMiddle.text = "New machine unlocked!";
                RewardTitle.text = string.Empty;
                RewardText.text = string.Empty;

                if (machine != null)
                {
                    GotoMachineButton.gameObject.SetActive(true);
                    CloseButton.gameObject.SetActive(true);
                    OKButton.gameObject.SetActive(false);
                }

                break;
        }

        // Forces the text mesh to rebuild with the new strings.
        RewardText.Commit();
        LevelText.text = newLevel.LevelNum.ToString();
        LevelText.Commit();

        // VIP points
        if (this.VIPRewardObject != null && this.VIPRewardText != null)
        {
            // Takes the first VIP entry whose Level matches; with no entry the VIP row is hidden
            // and ShowingVIP keeps its previous value.
            var vipConfig = GameConfig.Instance.VIPPoints.FirstOrDefault(p => p.Level == newLevel.LevelNum);
            if (vipConfig != null)
            {
                this.VIPRewardText.text = string.Format("+{0} VIP Points", vipConfig.Points);
                this.VIPRewardObject.SetActive(true);
                this.ShowingVIP = true;
            }
            else
            {
                this.VIPRewardObject.SetActive(false);
            }
        }

        // Without the VIP row, the reward row is lowered by 25 units; because this adds to the
        // current position, each Init call without VIP lowers it again.
        if (!this.ShowingVIP)
        {
            // move regular reward to vertical center
            this.RewardObject.transform.localPosition = new Vector3(
                this.RewardObject.transform.localPosition.x,
                this.RewardObject.transform.localPosition.y - 25,
                this.RewardObject.transform.localPosition.z);
        }
    }
}
