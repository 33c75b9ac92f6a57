/*
 * A mission whose Goal is a spin count, described with text such as "Spin 100 Times!".
 */
using System.Collections.Generic;
using UnityEngine;
namespace MissionApi;

public class SpinMission : Mission
{
    public const string ConfigKey = "Spin";
    public SpinMission(Dictionary<string, object> value, Stage stage)
        : base("Spin", value, stage)
    {
    }

    protected override string GetInnerDescription()
    {
        return string.Format("Spin {0:N0} Times!", Goal);
    }
}
