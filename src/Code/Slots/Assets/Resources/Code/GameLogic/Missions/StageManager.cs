/*
 * Parses stage definitions from dictionary-based config into Stage objects and tracks each stage's
 * progress in the user's Stages dictionary. StageManager keeps the stages sorted by ID. A stage
 * with no user record is Unknown, except stage 1, which is activated the first time its state is
 * read. Completing a stage grants its rewards and activates the stage whose ID is one higher, so
 * progress follows a chain of consecutive IDs.
 */
using UnityEngine;
using Engine;
using System.Collections.Generic;
using System;
using System.Linq;

public class StagePathData
{
	public StagePathData(Vector2 coords, bool isCard)
	{
		Coords = coords;
		IsCard = isCard;
	}

	public Vector2 Coords { get; private set; }
	public bool IsCard { get; private set; }
}

public class Stage
{
	public enum StageType
	{
		Basic,
		Hard,
		Boost,
		MachineUnlock
	}

	public enum StageState
	{
		Unknown,
		Active,
		Completed
	}

	/// <summary>
	/// Required keys are ID, Title, Description, Type (matched ignoring case), PathData and
	/// Missions. Rewards may be missing or null, which gives an empty list.
	/// </summary>
	public Stage(Dictionary<string, object> value)
	{
		ID = Convert.ToInt32(value["ID"]);
		Title = value["Title"] as string;
		Description = value["Description"] as string;
		Type = (StageType)Enum.Parse(typeof(StageType), value["Type"] as string, true);

		PathData = new List<StagePathData>();
		List<object> pathData = value["PathData"] as List<object>;
		foreach (Dictionary<string, object> coordData in pathData)
		{
			List<object> coords = coordData["Coords"] as List<object>;
			// Only the first two coordinates are read; the Vector3 is turned into a Vector2 when
			// passed to StagePathData.
			Vector3 coordsValue = new Vector3(Convert.ToSingle(coords[0]), Convert.ToSingle(coords[1]));
			// An IsCard that is missing or does not hold a bool becomes false.
			bool isCard = coordData.ContainsKey("IsCard") ? (coordData["IsCard"] as bool?).GetValueOrDefault(false) : false;
			PathData.Add(new StagePathData(coordsValue, isCard));
		}

		Rewards = new List<Resource>();
		if (value.ContainsKey("Rewards") && value["Rewards"] != null)
		{
			List<object> rewards = value["Rewards"] as List<object>;
			foreach (Dictionary<string, object> reward in rewards)
			{
				Resource resourceReward = new Resource()
				{
					Name = reward["Name"] as string,
					Count = Convert.ToDouble(reward["Count"]),
				};
				Rewards.Add(resourceReward);
			}
		}

		Missions = Mission.ParseMissions(value["Missions"] as List<object>, this);
	}

	public static List<Stage> ParseStages(List<object> config)
	{
		List<Stage> stages = new List<Stage>();

		foreach (object value in config)
		{
			Dictionary<string, object> stageDef = value as Dictionary<string, object>;
			stages.Add(new Stage(stageDef));
		}
		return stages;
	}

	public int ID { get; private set; }
	public string Title { get; private set; }
	public string Description { get; private set; }
	public List<StagePathData> PathData { get; private set; }
	public StageType Type { get; private set; }
	public List<Resource> Rewards { get; private set; }
	public List<Mission> Missions { get; private set; }

	public List<Mission> GetEligibleMissions()
	{
		return Missions.Where(m => Condition.AreConditionsValid(m.Conditions)).ToList();
	}
}

public class StageManager
{
	protected static StageManager instance = null;
	public static StageManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new StageManager();
			}
			return instance;
		}
	}

	public List<Stage> Stages { get; private set; }
	public Dictionary<int, Stage> StagesByID { get; private set;}
	public Stage LastCompletedStage { get; set; }

	/// <summary>
	/// Sorts the given list in place by ascending ID and builds the ID lookup; if two stages share
	/// an ID, StagesByID keeps the later one.
	/// </summary>
	public void SetStages(List<Stage> newStages)
	{
		Stages = newStages;
		Stages.Sort((s1, s2) => s1.ID - s2.ID);
		StagesByID = new Dictionary<int, Stage>();
		foreach (Stage stage in Stages)
		{
			StagesByID[stage.ID] = stage;
		}
	}

	public Stage.StageState GetCurrentState(Stage stage)
	{
		User user = UserManager.Instance.User;
		if (user.Stages.ContainsKey(stage.ID))
		{
			return (user.Stages[stage.ID].Completed ? Stage.StageState.Completed : Stage.StageState.Active);
		}
		else if (stage.ID == 1)
		{
			ActivateStage(stage);
			return Stage.StageState.Active;
		}

		return Stage.StageState.Unknown;
	}

	public void ActivateStage(Stage stage)
	{
		User user = UserManager.Instance.User;
		if (!user.Stages.ContainsKey(stage.ID))
		{
			user.Stages[stage.ID] = new StageData()
			{
				ID = stage.ID,
				Completed = false,
				CompletedTime = DateTime.MinValue,
			};
		}
		else
		{
			Debug.LogWarning("Tried to activate stage which was already active: " + stage.ID);
		}
	}

	/// <summary>
	/// Returns the first stage in ID order that is Active or has no record, and activates it in the
	/// latter case. For example, with stage 1 completed and stage 2 unrecorded, stage 2 is
	/// activated and returned. Returns null when Stages is unset or every stage is completed.
	/// </summary>
	public Stage GetActiveStage()
	{
		if (Stages != null)
		{
			foreach (Stage stage in Stages)
			{
				Stage.StageState state = GetCurrentState(stage);
				if (state == Stage.StageState.Active)
				{
					return stage;
				}
				else if (state == Stage.StageState.Unknown)
				{
					ActivateStage(stage);
					return stage;
				}
			}
		}
		return null;
	}

	public void CompleteActiveStage()
	{
		User user = UserManager.Instance.User;
		Stage stage = GetActiveStage();
		CompleteStage(stage);
	}

	/// <summary>
	/// The user must already have a record for this stage, since it is read with the dictionary
	/// indexer. With grantRewards, the rewards are added, each is logged as a "StageComplete"
	/// inflow, and a sound plays.
	/// </summary>
	public void CompleteStage(Stage stage, bool grantRewards = true)
	{
		User user = UserManager.Instance.User;
		StageData data = user.Stages[stage.ID];
		data.Completed = true;
		data.CompletedTime = DateTime.Now;

		if (grantRewards)
		{
			user.UpdateResources(stage.Rewards);
			foreach (Resource resource in stage.Rewards)
			{
				user.Stats.TrackGenericInflow(resource.Name, "StageComplete", resource.Count);
			}

			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
		}

		LastCompletedStage = stage;

		// Only the ID exactly one higher is activated, so a gap in the IDs ends the chain.
		if (StagesByID.ContainsKey(stage.ID + 1))
		{
			Stage nextStage = StagesByID[stage.ID + 1];
			ActivateStage(nextStage);
		}
	}

	/// <summary>
	/// Completes each unfinished stage whose ID is below the target; a target of 4 completes stages
	/// 1 to 3. Walking in ID order lets each completion activate the next stage before it is
	/// reached. A target of zero or less does nothing.
	/// </summary>
	public void SkipToStage(int stageTarget, bool grantRewards) 
	{
		if (stageTarget > 0) 
		{
			foreach (Stage stage in Stages) 
			{
				Stage.StageState state = GetCurrentState(stage); 
				if (state != Stage.StageState.Completed && stage.ID < stageTarget) 
				{
					CompleteStage(stage, grantRewards);
				}
			}
		}
	}
}
