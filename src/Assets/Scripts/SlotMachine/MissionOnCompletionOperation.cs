using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// Ends the active mission of this machine once it is won or lost: a won mission is completed (the stage
/// reward is paid by MissionManager/StageManager), the HUD plays the completion or failure effect, autospin
/// stops and the machine is marked to exit to the lobby (ShouldExit), where the next mission is chosen.
/// During free spins or a bonus the player is told to keep spinning and the mission ends after them.
/// </summary>
public class MissionOnCompletionOperation : MachineOperation
{
	private const float EffectSeconds = 3f;

	public MissionOnCompletionOperation(SimpleMachineFeature feature, SlotLogic logic, User user)
	{
		Feature = feature;
		Logic = logic;
		User = user;
		Skippable = false;
		SkipBlock = true;
	}

	private SimpleMachineFeature Feature { get; set; }
	private SlotLogic Logic { get; set; }
	private User User { get; set; }

	protected override IEnumerator Process()
	{
		MissionManager missions = MissionManager.Instance;
		Mission mission = missions.ActiveMission;
		if (mission == null || mission.Machine != Logic.Config.Name || missions.IsCompleted(User, mission))
		{
			yield break;
		}

		bool completed = missions.IsReadyToComplete(User, mission);
		if (!completed && !missions.IsFailed(User, mission))
		{
			yield break;
		}

		MissionMachineSpecificUI ui = Feature.Root.UI.CurrentSlotMachineUI as MissionMachineSpecificUI;
		if (Logic.CurrentMachine != Logic.PrimaryMachine)
		{
			if (ui != null)
			{
				ui.ShowMissionKeepSpinningText();
			}

			yield break;
		}

		if (completed)
		{
			missions.CompleteActiveMission();
			if (ui != null)
			{
				ui.FireMissionCompletionVFX();
			}
		}
		else if (ui != null)
		{
			ui.FireMissionFailureVFX();
		}

		Feature.Root.StopAutospin();
		yield return new WaitForSeconds(EffectSeconds);

		Feature.ShouldExit = true;
	}
}
