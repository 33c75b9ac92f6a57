/*
 * Lists one widget per machine-unlock stage so the player can pick a machine to play without a
 * mission. Init lays the widgets out left to right in a scrollable strip and locks those whose
 * stage state is Unknown. A click is relayed as OnMissionSelect with the machine name, a null
 * mission and the clicked widget. Widgets get the stats type "FreePlay", so their select events
 * are logged as "missionFreePlayDialogSelect".
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionFreePlayDialog : DialogView
{
    public tk2dUIScrollableArea ScrollArea;
    public Transform MissionSelectWidgetRoot;
    public GameObject MissionSelectWidgetPrefab;
    public tk2dUIItem CloseButton;

    public float WidgetMargin;
    public float ScrollLengthScale = 0.86f;

    protected LoadTarget m_loadTarget;

    #region Events

    public event System.Action< string, MissionApi.Mission, DownloadableLobbyCard > OnMissionSelect;

    #endregion

    #region Unity Lifecycle

    void Start()
    {
        if ( CloseButton != null )
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        // animate it in
        Vector3 scale = this.transform.localScale;
        this.transform.localScale = Vector3.zero;
        // Grows the dialog from zero to its scene scale over half a second.
        Holoville.HOTween.HOTween.To( this.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop( "localScale", scale ) );
    }
    #endregion

    #region Init
    public void Init()
    {
        m_loadTarget = (LoadTarget) FindObjectOfType( typeof( LoadTarget ) );

        float xOffset = WidgetMargin;
        foreach ( var stage in StageManager.Instance.Stages )
        {
            var stageState = StageManager.Instance.GetCurrentState( stage );
            if ( stage.Type == Stage.StageType.MachineUnlock )
            {
                // The machine comes from the stage's first eligible mission, so each MachineUnlock
                // stage needs at least one.
                var machine = stage.GetEligibleMissions()[ 0 ].Machine;

                GameObject missionSelectObj = Util.InstantiateOnParent( this.MissionSelectWidgetPrefab, this.MissionSelectWidgetRoot );
                var missionWidget = missionSelectObj.GetComponent<MissionSelectWidget>();

                float buttonWidth = missionWidget.SelectButton.GetComponent<BoxCollider>().size.x;

                missionSelectObj.transform.localPosition += new Vector3( xOffset, 0.0f, 0.0f );
                // Each widget advances the offset by its button collider width plus the margin.
                // With a margin of 10 and two 200-wide buttons, the offsets run 10, 220 and
                // finally 430. The scroll length is then 430 × 0.86 = 369.8.
                xOffset += ( buttonWidth + WidgetMargin );

                missionWidget.Init( this.m_loadTarget, machine, "FreePlay",  null, stageState == Stage.StageState.Unknown );
                // Locked widgets never raise OnClick, so only unlocked machines reach
                // OnMissionSelect.
                missionWidget.OnClick += () =>
                {
                    if ( OnMissionSelect != null ) { OnMissionSelect( machine, null, missionWidget ); }
                };
            }
        }

        // set the total length for the queue view
        this.ScrollArea.ContentLength = xOffset * ScrollLengthScale;

        LogOpenStats();
    }

    protected virtual void LogOpenStats()
    {
	    StatsManager.Instance.LogEvent( "missionFreePlayDialogView", new Dictionary<string, object>() );
    }
    #endregion

    protected void CloseButton_OnClick()
    {
        Close();
    }

    public override void Close()
    {
        if ( this.CloseButton != null && this.CloseButton.gameObject != null )
        {
            CloseButton.OnClick -= CloseButton_OnClick;
        }

	    base.Close();

        // log canceled
        StatsManager.Instance.LogEvent( "missionFreePlayDialogCancel", new Dictionary<string, object>() );
    }
}
