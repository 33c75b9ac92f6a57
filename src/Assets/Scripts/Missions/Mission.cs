/*
 * Defines the shared mission model built from config dictionaries. ParseMissions reads each
 * entry's Type and passes the dictionary to the matching subclass. That subclass's constructor
 * first runs the base constructor to fill in machine, bets, goal, conditions and limits, then
 * reads its own fields. GetDescription joins the subclass's text with spin and time limits, using
 * progress taken from MissionData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
namespace MissionApi;

public abstract class Mission
{
    public string Type { get; protected set; }

    public string Machine { get; protected set; }

    public List<Bet> Bets { get; protected set; }

    public List<Condition> Conditions { get; set; }

    public Stage Stage { get; protected set; }

    public double Goal { get; protected set; }

    public int SpinLimit { get; protected set; }

    public TimeSpan TimeLimit { get; protected set; }

    /// <summary>
    /// Joins stage ID, machine and type with underscores; for example stage 3, machine "M" and type
    /// "Spin" give "3_M_Spin".
    /// </summary>
    public string Key { get { return string.Format("{0}_{1}_{2}", Stage.ID, Machine, Type); } }

    public string GetDescription(MissionData missionData)
    {
        string innerDescrip = GetInnerDescription();

        if (SpinLimit > 0)
        {
            // For example a limit of 50 with 12 spins completed prints "38 Spins Remaining".
            innerDescrip += string.Format("\n{0} Spins Remaining", this.SpinLimit - missionData.SpinsCompleted);
        }

        // FirstSpinTime equal to DateTime.MinValue means no spin has happened yet, so the
        // countdown only runs after the first spin; before that the else branch shows the full
        // limit.
        if (TimeLimit != TimeSpan.Zero && missionData.FirstSpinTime != DateTime.MinValue)
        {
            TimeSpan timeElapsed = DateTime.Now - missionData.FirstSpinTime;
            TimeSpan timeRemaining = TimeLimit - timeElapsed;
            // Clamps at zero once the limit has passed, so the countdown never shows negative
            // time.
            timeRemaining = timeRemaining >= TimeSpan.Zero ? timeRemaining : TimeSpan.Zero;

            // TotalMinutes is truncated rather than wrapped at an hour, so 90 seconds left prints
            // 01:30 and 3700 seconds prints 61:40.
            innerDescrip += string.Format("\n{0:D2}:{1:D2} Remaining", (int)timeRemaining.TotalMinutes, timeRemaining.Seconds);
        }
        else if (TimeLimit != TimeSpan.Zero)
        {
            innerDescrip += string.Format("\n{0:D2}:{1:D2} From First Spin", (int)TimeLimit.TotalMinutes, TimeLimit.Seconds);
        }

        return innerDescrip;
    }

    protected abstract string GetInnerDescription();

    /// <summary>
    /// Machine, Bets and Goal must be present in value; Conditions, SpinLimit and SecondsLimit are
    /// optional and default to an empty list, 0 and TimeSpan.Zero, each meaning no limit.
    /// </summary>
    public Mission(string type, Dictionary<string, object> value, Stage stage)
    {
        this.Type = type;
        this.Machine = value["Machine"] as string;
        this.Stage = stage;

        Bets = new List<Bet>();
        List<object> bets = value["Bets"] as List<object>;
        foreach (object bet in bets)
        {
            Bets.Add(new Bet()
            {
                BetAmount = Convert.ToDouble(bet),
                MinLevel = 1
            });
        }

        // The ascending sort makes the last bet the highest, which MaxBetMission reads.
        Bets = Bets.OrderBy(bet => bet.BetAmount).ToList<Bet>();

        this.Goal = Convert.ToDouble(value["Goal"]);
        // This runs after Type, Machine and Stage are assigned because Key reads all three.
        this.Conditions = value.ContainsKey("Conditions") ? Condition.ParseConditions(value["Conditions"] as List<object>, this.Key) : new List<Condition>();
        this.SpinLimit = value.ContainsKey("SpinLimit") ? Convert.ToInt32(value["SpinLimit"]) : 0;
        // SecondsLimit is in whole seconds; for example 90 becomes a 1:30 limit.
        this.TimeLimit = value.ContainsKey("SecondsLimit") ? new TimeSpan(0, 0, Convert.ToInt32(value["SecondsLimit"])) : TimeSpan.Zero;
    }

    /// <summary>
    /// An entry whose Type matches no subclass ConfigKey is logged and skipped, so the result can
    /// be shorter than config.
    /// </summary>
    public static List<Mission> ParseMissions(List<object> config, Stage stage)
    {
        var result = new List<Mission>();

        foreach (object obj in config)
        {
            var mission = obj as Dictionary<string, object>;

            switch (mission["Type"] as string)
            {
                case WinCreditsMission.ConfigKey:
                    result.Add(new WinCreditsMission(mission, stage));
                    break;
                case SpinMission.ConfigKey:
                    result.Add(new SpinMission(mission, stage));
                    break;
                case MaxBetMission.ConfigKey:
                    result.Add(new MaxBetMission(mission, stage));
                    break;
                case FreeMaxBetMission.ConfigKey:
                    result.Add(new FreeMaxBetMission(mission, stage));
                    break;
                case CollectSymbolsMission.ConfigKey:
                    result.Add(new CollectSymbolsMission(mission, stage));
                    break;
                case BreakChainsMission.ConfigKey:
                    result.Add(new BreakChainsMission(mission, stage));
                    break;
                default:
                    Debug.LogError("Type not recognized: " + mission["Type"]);
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Splits WinCredits stats by DuringType, for example "WinCredits_Bonus"; every other type is
    /// reported unchanged.
    /// </summary>
    public string GetTypeForStats()
    {
        if (Type == "WinCredits")
		{
			WinCreditsMission cast = this as WinCreditsMission;
			switch (cast.During)
			{
				case WinCreditsMission.DuringType.FreeSpin:
					return Type + "_FreeSpin";
				case WinCreditsMission.DuringType.Bonus:
					return Type + "_Bonus";
				default:
					return Type + "_All";
			}
		}
		return Type;
    }
}
