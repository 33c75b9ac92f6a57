/*
 * A lobby card that shows one machine, optionally tied to a mission, and turns a tap into stats
 * logging and an OnClick for the owning dialog. Init stores the load target, machine, stats type,
 * mission and lock flag, then chooses the framed machine image, lock visuals and mission icon.
 * Start routes button taps to the SelectButton_OnClick coroutine. For a locked card that coroutine
 * does nothing; otherwise it starts any mission, logs the selection and raises OnClick.
 */
using System;
using Engine;
using MissionApi;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionSelectWidget : DownloadableLobbyCard
{
	public tk2dSprite MachineImage;
    public tk2dSprite LockIcon;
    public tk2dSprite MissionIcon;
    public tk2dUIItem SelectButton;
    public GameObject SelectButtonContainer;
	
	protected string m_machine;
    protected string m_statsType;
    protected Mission m_mission;
    protected LoadTarget m_loadTarget;
    protected bool m_locked;

    #region Events

    public event System.Action OnClick;

    #endregion

    #region Unity Lifecycle

    void Start()
    {
        if( this.SelectButton != null )
        {
            this.SelectButton.OnClick += () =>
            {
                // The coroutine is hosted by UnityRunner rather than this widget, so its lifetime
                // follows that runner.
                UnityRunner.Instance.StartCoroutine( SelectButton_OnClick() );
            };
        }
    }

	#endregion
	
    #region Init
	public void Init( LoadTarget loadTarget, string machine, string statsType, Mission mission = null, bool locked = false )
	{
        this.m_loadTarget = loadTarget;
		this.m_machine = machine;
        this.m_statsType = statsType;
        this.m_mission = mission;
        this.m_locked = locked;

		// fetch the machine image
		if ( MachineImage != null && MachineImage.gameObject != null )
		{
            int framedExp = UserManager.Instance.GetExperiment( "Machine" + m_machine );

            string baseName = this.m_machine + "_Framed";
            // An experiment value of 0 gives "<machine>_Framed" and a value of 2 gives
            // "<machine>_Framed_2". If the collection has no sprite of that name, the plain framed
            // name is used.
            string name = baseName + ( framedExp == 0 ? string.Empty : string.Format( "_{0}", framedExp ) );

            this.MachineImage.SetSprite( MachineImage.Collection.GetSpriteIdByName( name, -1 ) != -1 ? name : baseName );
		}

        if ( LockIcon != null && LockIcon.gameObject != null )
        {
            // A locked card shows the lock icon and hides the select button container; an unlocked
            // card does the reverse.
            this.LockIcon.gameObject.SetActive( locked );

            if ( this.SelectButtonContainer != null )
            {
                this.SelectButtonContainer.SetActive( !locked );
            }
        }

        if ( this.m_locked )
        {
            // Locked cards also tint the machine image half grey.
            this.MachineImage.color = new Color( 0.5f, 0.5f, 0.5f );
        }

        if ( this.m_mission == null )
        {
            this.MissionIcon.gameObject.SetActive( false );
        }
        else if ( this.MissionIcon != null && this.MissionIcon.gameObject != null )
        {
            // Icon sprite names follow the mission type, with three exceptions. Win-only symbol
            // collection uses "WinSymbols", and credit wins during free spins or a bonus use
            // "FreespinWin" or "BonusWin". Any other During value keeps "WinCredits".
            if (this.m_mission.Type == "CollectSymbols")
            {
                if ( ( (CollectSymbolsMission)this.m_mission ).OnlyOnWin )
                {
                    this.MissionIcon.SetSprite( "WinSymbols" );
                }
                else
                {
                    this.MissionIcon.SetSprite( this.m_mission.Type );
                }
            }
            else
            {
                string missionType = this.m_mission.Type;
                if ( this.m_mission.Type == "WinCredits" )
                {
                    var winCreditsMission = this.m_mission as WinCreditsMission;

                    switch ( winCreditsMission.During )
                    {
                        case WinCreditsMission.DuringType.FreeSpin:
                            missionType = "FreespinWin";
                            break;

                        case WinCreditsMission.DuringType.Bonus:
                            missionType = "BonusWin";
                            break;
                    }
                }

                this.MissionIcon.SetSprite( missionType );
            }
        }
	}
	#endregion
	
    private IEnumerator SelectButton_OnClick()
    {
        // Locked cards neither log nor raise OnClick. The body has no other yield, so it runs to
        // the end within the StartCoroutine call.
        if ( this.m_locked )
        {
            yield break;
        }

        // log event
        var selectStats = new Dictionary<string, object>
        {
            { "machine", this.m_machine }
        };

        if( this.m_mission != null )
        {
            // The progress and goal logged below are read after StartMission has run.
            MissionManager.Instance.StartMission( m_mission );

            // add mission specific stats
            selectStats[ "stage" ] = this.m_mission.Stage.ID;
            Engine.MissionData missionData = MissionManager.Instance.GetMissionData( UserManager.Instance.User, this.m_mission );
            selectStats[ "mission_type" ] = this.m_mission.GetTypeForStats();
            selectStats[ "current_value" ] = missionData.Progress;
            selectStats[ "goal_value" ] = missionData.Goal;

            if ( this.m_mission is CollectSymbolsMission )
            {
                var collectMission = (this.m_mission as CollectSymbolsMission);

                selectStats[ "symbol" ] = collectMission.Symbol;
                selectStats[ "is_payline_only" ] = collectMission.OnlyOnWin;
            }
        }

        // With stats type "Select" the event is "missionSelectDialogSelect"; cards without a
        // mission log only the machine.
        StatsManager.Instance.LogEvent(string.Format( "mission{0}DialogSelect", this.m_statsType ), selectStats);

        if ( this.OnClick != null )
        {
            this.OnClick();
        }
    }
}
