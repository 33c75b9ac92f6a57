/*
 * A level-up popup showing the level and spin count; OK closes it, and Spin closes it and then
 * invokes OnGotoWheel.
 */
using System;

public class LevelUpSpinDialog : DialogView
{
    public tk2dTextMesh LevelText;
    public tk2dTextMesh SpinText;
    public tk2dUIItem OkButton;
    public tk2dUIItem SpinButton;
    public System.Action OnClose { get; set; }

    // Triggered when the user clicks spin
    public System.Action OnGotoWheel { get; set; }

    public void Init(int level, int spins)
    {
        // Starts at zero scale and grows to full size over half a second.
        gameObject.transform.localScale = UnityEngine.Vector3.zero;
        Holoville.HOTween.HOTween.To(gameObject.transform, 0.5f, new Holoville.HOTween.TweenParms()
            .Prop("localScale", new UnityEngine.Vector3(1f, 1f, 1f)));

        LevelText.text = level.ToString();
        SpinText.text = spins.ToString();

        SlotsAudioManager.Instance.Play(UnityEngine.Resources.Load("Audio/LevelUp") as UnityEngine.AudioClip, 1f, 0f, -1f);
    }

    void Start()
    {
        if (OkButton != null)
        {
            OkButton.OnClick += CloseDialog;
        }
        if (SpinButton != null)
        {
            SpinButton.OnClick += OnSpinClick;
        }
    }

    void OnSpinClick()
    {
        // Closing first means OnClose runs before OnGotoWheel.
        CloseDialog();
        if (OnGotoWheel != null)
        {
            OnGotoWheel();
        }
    }

    void CloseDialog()
    {
        Close();
        if (OnClose != null)
        {
            OnClose();
        }
        // Cleared after the call, so an assigned OnClose runs at most once.
        OnClose = null;
    }
}
