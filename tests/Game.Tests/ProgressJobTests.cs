using System;
using System.Linq;
using Engine;
using MissionApi;
using UnityEngine;
using Xunit;

// Jobs E1-E5: missions and stages, challenges, ghost tournaments, live tournaments, weekly leaders.
public class ProgressJobTests
{
	internal static void BootToLobby()
	{
		ProgressPrefabs.Register();
		GameHost.BootToLobby();
		UI.DialogManager.CloseAllDialogs();
		EngineHost.RunFrames(5);
	}

	internal static UILogic UI
	{
		get { return UnityEngine.Object.FindObjectOfType<UILogic>(); }
	}

	// One spin from the HUD's spin button (the second press stops the reels), until the machine can spin again
	// or has left for the lobby.
	internal static void Spin()
	{
		SimpleMachineRoot root = UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>();
		GameHost.Click("SpinButton");
		EngineHost.RunFrames(5);
		if (EngineHost.Find("SpinButton") != null)
		{
			GameHost.Click("SpinButton");
		}
		EngineHost.RunUntil(() => EngineHost.SceneName != "SlotLoader" || root.MainMachineView.CanSpin(), 3000);
	}

	static string Text(string path)
	{
		return EngineHost.Find(path).GetComponent<tk2dTextMesh>().text;
	}

	[Fact]
	public void MissionChosenOnTheCampaignMapPaysItsStageAndOpensTheNext()
	{
		BootToLobby();
		User user = UserManager.Instance.User;
		Assert.Equal("Play", Text("LobbyMissionLogic/StageMap/Stage1/StatePlay"));
		Assert.Equal("Locked", Text("LobbyMissionLogic/StageMap/Stage2/StateLocked"));

		GameHost.Click("LobbyMissionLogic/StageMap/Stage1");
		EngineHost.RunFrames(10);
		MissionSelectDialog select = UnityEngine.Object.FindObjectOfType<MissionSelectDialog>();
		Assert.Equal(new[] { "Spin", "WinCredits" }, select.GetComponentsInChildren<MissionSelectWidget>().Select(w => w.MissionIcon.CurrentSprite.name));
		Assert.Equal("+50,000", select.CreditReward.text);

		// The first widget is Classic Sevens' "Spin 20 times".
		GameHost.Click("SelectButton");
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<SimpleMachineRoot>() != null, 600));
		EngineHost.RunFrames(30);
		UI.DialogManager.CloseAllDialogs();
		Mission mission = MissionManager.Instance.ActiveMission;
		Assert.IsType<SpinMission>(mission);
		Assert.Equal("Spin 20 Times!", UI.CurrentSlotMachineUI.GetComponent<MissionMachineSpecificUI>().MissionDescription.text);

		var gains = new System.Collections.Generic.List<double>();
		user.OnCreditsChanged += (before, after) => gains.Add(after - before);
		int spins = 0;
		while (!user.Missions[mission.Key].Completed && spins < 25)
		{
			Spin();
			spins++;
		}
		Assert.Equal(20, spins);
		Assert.Equal(1, MissionManager.Instance.GetProgress(user, mission) / mission.Goal);
		Assert.True(user.Stages[1].Completed);
		Assert.False(user.Stages[2].Completed);
		Assert.Equal(5 + 20, user.GetResource("Energy").Count);

		// The HUD's completion effect, then back to the lobby: the map and MissionCompleteDialog show stage 2.
		Assert.True(EngineHost.RunUntil(() => EngineHost.SceneName == "LobbyLoader", 600));
		EngineHost.RunFrames(30);
		Assert.Contains(50000.0, gains);
		Assert.Equal("Completed", Text("LobbyMissionLogic/StageMap/Stage1/StateCompleted"));
		Assert.Equal("Play", Text("LobbyMissionLogic/StageMap/Stage2/StatePlay"));
		MissionCompleteDialog complete = UnityEngine.Object.FindObjectOfType<MissionCompleteDialog>();
		Assert.Equal("Prove yourself at the gates.", complete.Description.text);
		Assert.Equal(3, complete.GetComponentsInChildren<MissionSelectWidget>().Length);
	}
}
