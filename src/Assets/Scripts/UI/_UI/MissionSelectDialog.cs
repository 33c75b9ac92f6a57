/*
 * Presents the missions a stage offers and the rewards for completing it, and reports which
 * mission the player picks. Init stores the stage, creates a MissionSelectWidget for each eligible
 * mission that has a place, fills in the reward labels and ends by logging the view through the
 * virtual LogOpenStats. A widget click is relayed as OnMissionSelect with the mission's machine,
 * the mission and the widget. Start hooks the close button and plays the scale-in animation; Close
 * unhooks it and logs a cancel event carrying the stage ID.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using MissionApi;

public class MissionSelectDialog : DialogView
{
	public tk2dTextMesh CreditReward;
    public tk2dTextMesh UpgradeTokenReward;
    public tk2dTextMesh EnergyReward;
	public tk2dSprite CreditRewardSprite;
    public tk2dSprite UpgradeTokenRewardSprite;
    public tk2dSprite EnergyRewardSprite;
	public tk2dUIScrollableArea ScrollArea;
    public Transform MissionSelectWidgetRoot;
    public Transform[] MissionSelectWidgetContainers;
    public GameObject MissionSelectWidgetPrefab;
    public tk2dTextMesh Description;
    public tk2dUIItem CloseButton;
	
	public float WidgetMargin;
	/// <summary>
	/// Set by Init and read by LogOpenStats and Close, so Init has to run before the dialog is
	/// closed.
	/// </summary>
	protected Stage m_stage;
    protected LoadTarget m_loadTarget;
	
    /// <summary>
    /// Passed to each widget, which logs its select event as "mission" + this value +
    /// "DialogSelect"; subclasses replace it before calling Init.
    /// </summary>
    protected string m_statsType = "Select";
    #region Events

    public event System.Action< string, Mission, DownloadableLobbyCard > OnMissionSelect;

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
    public void Init( Stage stage )
	{
		this.m_stage = stage;
        // The scene's LoadTarget is looked up once here and handed to every widget.
        m_loadTarget = (LoadTarget) FindObjectOfType( typeof( LoadTarget ) );

        if( Description != null && Description.gameObject != null  )
        {
            Description.text = stage.Description;
        }

		float xOffset = this.WidgetMargin;
        int index = 0;
        foreach( Mission mission in m_stage.GetEligibleMissions() )
		{
            {
                GameObject missionSelectObj;
                float buttonWidth;

                // There are two layouts. With a widget root, widgets form a horizontal strip whose
                // offset grows by each button collider width plus the margin. Without one, each
                // widget fills the next fixed container in order, and missions beyond the
                // container count get no widget.
                if ( MissionSelectWidgetRoot != null ) 
                {
                    missionSelectObj = Util.InstantiateOnParent(this.MissionSelectWidgetPrefab, this.MissionSelectWidgetRoot);
                    var missionWidget = missionSelectObj.GetComponent<MissionSelectWidget>();
                    buttonWidth = missionWidget.SelectButton.GetComponent<BoxCollider>().size.x;
                    missionSelectObj.transform.localPosition += new Vector3(xOffset, 0.0f, 0.0f);
                    xOffset += (buttonWidth + this.WidgetMargin);

                    missionWidget.Init(this.m_loadTarget, mission.Machine, m_statsType, mission);

                    // A per-iteration copy, so each click handler reports the mission of its own
                    // widget.
                    Mission capturedMission = mission;

                    missionWidget.OnClick += () =>
                    {
                        if (OnMissionSelect != null) { OnMissionSelect(capturedMission.Machine, capturedMission, missionWidget); }
                    };
                } 
                else if ( index < MissionSelectWidgetContainers.Length ) 
                {
                    missionSelectObj = Util.InstantiateOnParent( this.MissionSelectWidgetPrefab, this.MissionSelectWidgetContainers[ index ] );
                    var missionWidget = missionSelectObj.GetComponent<MissionSelectWidget>();
                    ++index;
                    missionWidget.Init(this.m_loadTarget, mission.Machine, m_statsType, mission);

                    Mission capturedMission = mission;

                    missionWidget.OnClick += () =>
                    {
                        if (OnMissionSelect != null) { OnMissionSelect(capturedMission.Machine, capturedMission, missionWidget); }
                    };
                }
            }
		}

        // display all rewards for completing stage
        if( CreditReward != null && CreditReward.gameObject != null )
        {
            // All six reward labels and icons start hidden. The loop below shows only those named
            // in the stage rewards, so a stage without Energy keeps the Energy pair hidden.
            CreditReward.gameObject.SetActive( false );
            CreditRewardSprite.gameObject.SetActive( false );
            EnergyReward.gameObject.SetActive( false );
            EnergyRewardSprite.gameObject.SetActive( false );
            UpgradeTokenReward.gameObject.SetActive( false );
            UpgradeTokenRewardSprite.gameObject.SetActive( false );

            foreach( Engine.Resource reward in stage.Rewards )
            {
                // Names other than the three handled here are ignored. If a name appears twice,
                // the later entry's text replaces the earlier one.
                switch( reward.Name )
                {
                    case "Energy":
                        EnergyReward.gameObject.SetActive( true );
                        EnergyRewardSprite.gameObject.SetActive( true );
                        EnergyReward.text = "+" + Util.CreditFormat( reward.Count, decimals: Util.DecimalFormat.NoDecimals );
                        break;
                    case "UpgradeTokens":
                        UpgradeTokenReward.gameObject.SetActive( true );
                        UpgradeTokenRewardSprite.gameObject.SetActive( true );
                        UpgradeTokenReward.text = "+" + Util.CreditFormat( reward.Count, decimals: Util.DecimalFormat.NoDecimals );
                        break;
                    case "Credits":
                        CreditReward.gameObject.SetActive( true );
                        CreditRewardSprite.gameObject.SetActive( true );
                        CreditReward.text = "+" + Util.CreditFormat( reward.Count, decimals: Util.DecimalFormat.NoDecimals ); 
                        break;
                }
            }
        }

        // set the total length for the queue view
        if ( this.ScrollArea != null )
        {
            // In container mode the offset never advances, so the length stays at the margin.
            this.ScrollArea.ContentLength = xOffset;
        }

        // Called last so the override sees the stage and any fields a subclass set before calling
        // Init.
        LogOpenStats();
	}

    protected virtual void LogOpenStats()
    {
        StatsManager.Instance.LogEvent( "missionSelectDialogView", new Dictionary<string, object>() { {
                "stage",
                this.m_stage.ID
            } } );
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
        StatsManager.Instance.LogEvent("missionSelectDialogCancel", new Dictionary<string, object>(){{"stage", m_stage.ID}});
    }
}
