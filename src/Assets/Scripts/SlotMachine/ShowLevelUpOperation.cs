/*
 * Shows the level-up dialog when the user has levelled up, and logs the level-up stats as soon as
 * the operation is constructed. It completes only when the dialog reports it closed. It completes
 * at once when there is nothing to show or no UILogic is in the scene.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class ShowLevelUpOperation : MachineViewOperation
{
	private UILogic UI;

	public bool ShouldShow { get; private set; }

	public ShowLevelUpOperation(SimpleMachineView view) : base(view)
	{
		Skippable = false;
		AutoComplete = false;
		ShouldShow = UserManager.Instance.User.CheckLevelUp();
		if (ShouldShow)
		{
			TrackLevelUpStats();
		}
	}

	protected override IEnumerator Process()
	{
		UI = Object.FindObjectOfType<UILogic>();
		User user = UserManager.Instance.User;
		if (!ShouldShow || UI == null)
		{
			Complete();
			yield break;
		}
		UI.OnLevelUpDialogClosed += OnLevelUpDialogClosed;
		UI.ShowLevelUpDialog(user.Level, false, 0);
		RocketCardManager.Instance.GrantLevelUpRocketCards();
	}

	private void OnLevelUpDialogClosed()
	{
		// Unsubscribing before Complete stops a later dialog close from completing this operation
		// a second time.
		UI.OnLevelUpDialogClosed -= OnLevelUpDialogClosed;
		Complete();
	}

	private void TrackLevelUpStats()
	{
		User user = UserManager.Instance.User;
		StatsManager.Instance.LogEvent("levelUp", new Dictionary<string, object> { { "level", user.Level.LevelNum.ToString() } });
		StatsManager.Instance.Milestone("level_" + user.Level.LevelNum);
		if (user.Level.CreditGrant > 0.0)
		{
			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", user.Level.CreditGrant);
		}
	}
}
