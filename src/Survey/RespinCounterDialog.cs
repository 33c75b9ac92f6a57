/*
 * Shows a respin counter in a dialog that slides in and out vertically. Start looks up the scene's
 * UILogic, and every frame Update uses it to hide the modal background. Init must be called to
 * start the slide-in tween and set the number. Close raises OnComplete, then OnClose tweens the
 * dialog out and calls the base Close only once that tween's duration has passed.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Assets.SlotMachineLogic;

public class RespinCounterDialog : DialogView
{
    private int Credits;

    private UILogic UI;

    public int displayRewardAmount;
    public GameObject RewardObject;
    public tk2dTextMesh RewardTextMiddle;
    private float XOffset;

    public DialogManager DialogManager;

    public float AnimateInPositionY;
    public float AnimateOutPositionY;
    public AnimationCurve CurveIn;
    public AnimationCurve CurveOut;
    public float AnimationInZoomDuration;
    public float AnimationOutZoomDuration;
    float CloseDialogDelay = .7f;
    float CountMoneyTime = 1.5f;

    public event EventHandler OnGotoMap;
    public event EventHandler OnComplete;
    private int respinCounter;

	void Start()
	{
        UI = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
        XOffset = 0f;
    }

    public void Update()
    {
        supressModalBG();
    }

    /// <summary>
    /// Keeps the count in respinCounter for getRespinCounter and writes it into the middle text
    /// mesh.
    /// </summary>
    public void SetCounterText(int num) {
        respinCounter = num;
        RewardTextMiddle.text = num + "";
    }

    public override void Open()
    {
        base.Open();

        
    }

    public void Close()
    {
        // OnComplete fires before the exit animation starts, so listeners run while the dialog is
        // still on screen.
        if (OnComplete != null)
            OnComplete(this, EventArgs.Empty);

        OnClose();
    }

    # region UI Methods
    /// <summary>
    /// Runs every frame from Update, so the modal background stays hidden as long as this dialog is
    /// active. It does nothing if Start found no UILogic.
    /// </summary>
    void supressModalBG()
    {
        if (UI != null)
        {
            UI.HideModalBG();
        }
    }

    public void OnClose(bool animate = true)
    {
        HOTween.To(transform, AnimationOutZoomDuration, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x+XOffset,AnimateOutPositionY,0)).Ease(CurveOut));

        // The sequence waits exactly AnimationOutZoomDuration, so base.Close runs only after the
        // slide-out tween has had time to finish.
        Sequence seq = new Sequence();
        seq.AppendInterval(AnimationOutZoomDuration);
        seq.AppendCallback(() =>
        {
            base.Close();
        });

        seq.Play();
    }

    public void Init(int respinCount){
        if(UserManager.Instance.GetExperiment("TournamentsV2")==1)
        {
            XOffset = 56f;
        }
        // The dialog is first placed at the out position so that the tween below slides it from
        // there to AnimateInPositionY.
        transform.position = new Vector3(transform.position.x+XOffset, AnimateOutPositionY, transform.position.z);

        HOTween.To(transform, AnimationInZoomDuration, new TweenParms().Prop("localPosition", new Vector3(transform.localPosition.x,AnimateInPositionY,0)).Ease(CurveIn));
        SetCounterText(respinCount);
    }
    # endregion

    public int getRespinCounter() {
        return respinCounter;
    }
}
