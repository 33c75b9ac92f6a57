/*
 * Shows the next stage's mission choices once a stage is finished, reusing the mission select
 * dialog but logging completion-specific stats. Init records the finished stage and mission and
 * sets the stats type to "Complete". It then hands the new stage to the base Init, which builds
 * the widgets (their select events become "missionCompleteDialogSelect") and finally calls the
 * LogOpenStats override below.
 */
using Engine;
using MissionApi;
using System.Collections.Generic;
using System.Linq;

public class MissionCompleteDialog : MissionSelectDialog
{
    protected Stage m_previousStage;
    protected Mission m_previousMission;

    #region Init
    public void Init( Stage previousStage, Mission previousMission, Stage newStage )
    {
        m_previousStage = previousStage;
        m_previousMission = previousMission;
        m_statsType = "Complete";

        // Must run after the three assignments above: the base Init ends by calling LogOpenStats,
        // and this override reads the previous stage and mission.
        Init( newStage );
    }
    #endregion

    #region Stats

    protected override void LogOpenStats()
    {
        // No completion event is logged when no finished mission was passed to Init.
        if ( m_previousMission == null ) { return; }

        // get goal from mission
        var missionData = MissionManager.Instance.GetMissionData( UserManager.Instance.User, m_previousMission );

        // Each reward figure sums every resource of that name on the finished stage. Entries of
        // Credits 100 and Credits 50 log 150, and a name that is absent logs 0.
        var statsEvent = new Dictionary<string, object>
        {
            { "completed_stage", m_previousStage.ID },
            { "next_stage", m_stage.ID },
            { "completed_machine", m_previousMission.Machine },
            { "completed_mission_type", m_previousMission.GetTypeForStats() },
            { "completed_goal_value", missionData.Goal },
            // completed stage rewards
            { "reward_credits", m_previousStage.Rewards.Where( resource => resource.Name == "Credits" ).Sum( resource => resource.Count ) },
            { "reward_energy", m_previousStage.Rewards.Where( resource => resource.Name == "Energy" ).Sum( resource => resource.Count ) },
            { "reward_upgradeTokens", m_previousStage.Rewards.Where( resource => resource.Name == "UpgradeTokens" ).Sum( resource => resource.Count ) }
        };

        // if collect symbol, also log some extra params
        if ( m_previousMission is MissionApi.CollectSymbolsMission )
        {
            var completedCollect = this.m_previousMission as MissionApi.CollectSymbolsMission;

            statsEvent[ "completed_symbol" ] = completedCollect.Symbol;
            statsEvent[ "completed_is_payline_only" ] = completedCollect.OnlyOnWin;
        }

        StatsManager.Instance.LogEvent( "missionCompleteDialogView", statsEvent );
    }

    public override void Close()
    {
        if ( this.CloseButton != null && this.CloseButton.gameObject != null )
        {
            CloseButton.OnClick -= CloseButton_OnClick;
        }
        
        // The base Close also removes the handler and logs "missionSelectDialogCancel" with the
        // new stage, so closing here records that event followed by the completion-specific cancel
        // below.
        base.Close();

        // log canceled
        StatsManager.Instance.LogEvent( "missionCompleteDialogCancel",
            new Dictionary<string, object>
            {
                { "completedStage", m_previousStage.ID },
                { "nextStage", m_stage.ID },
            } );
    }
    #endregion
}
