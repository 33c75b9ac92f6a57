/*
 * Shows a machine level-up dialog: Init fills the sprite and texts and plays a sound, Open grows
 * the dialog from zero scale over half a second, and the OK button closes it and runs OnClose
 * once.
 */
using System;
using UnityEngine;

public class MachineLevelUpDialog : DialogView
{
    public tk2dSprite MachineImage;
    public tk2dUIItem OkButton;
    public tk2dTextMesh MachineLevelText;
    public tk2dTextMesh LevelUpBonusText;
    public tk2dTextMesh DailyBonusText;

    public Action OnClose { get; set; }

    public void Init(string machineName, int machineLevel, double levelUpBonus, double dailyBonus)
    {
        MachineImage.SetSprite(machineName);
        MachineLevelText.text = machineLevel.ToString();
        // The "n0" format adds group separators and drops decimals, so 12345 shows as "12,345"
        // under a comma-grouping culture.
        LevelUpBonusText.text = string.Format("{0:n0}", levelUpBonus);
        DailyBonusText.text = string.Format("{0:n0}", dailyBonus);
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/LevelUp") as AudioClip, 1, 0, -1);
    }

    public override void Open()
    {
        gameObject.transform.localScale = Vector3.zero;

        Holoville.HOTween.HOTween.To(
            gameObject.transform,
            0.5f,
            new Holoville.HOTween.TweenParms().Prop("localScale",new Vector3(1f,1f,1f)));

        base.Open();
    }

    void Start()
    {
        OkButton.OnClick += OnOkClick;
    }

    private void OnOkClick()
    {
        Close();

        if (OnClose != null)
        {
            OnClose();
        }

        // Clearing the callback keeps a later click from running it again unless it is set anew.
        OnClose = null;
    }
}
