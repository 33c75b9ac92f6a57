/*
 * A mission for breaking chains. It adds a required integer ChainLayoutIndex to the base fields
 * and takes its description text from MissionAppConfig.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
namespace MissionApi;

public class BreakChainsMission : Mission
{
    public const string ConfigKey = "BreakChains";

    public int ChainLayoutIndex;

    public BreakChainsMission(Dictionary<string, object> value, Stage stage) 
        : base("BreakChains", value, stage)
    {
        ChainLayoutIndex = System.Convert.ToInt32(value["ChainLayoutIndex"]);
    }

    /// <summary>
    /// The text comes from app config, so it does not include this mission's Goal.
    /// </summary>
    protected override string GetInnerDescription()
    {
        MissionAppConfig config = PlatformConstants.GetConfig<MissionAppConfig>();
        return config.BreakChainsDescription;
    }
}
