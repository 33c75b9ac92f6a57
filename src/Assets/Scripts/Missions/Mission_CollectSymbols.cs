/*
 * A mission that counts a named symbol toward Goal, optionally counting it only on winning
 * paylines.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;
namespace MissionApi;

public class CollectSymbolsMission : Mission
{
    public const string ConfigKey = "CollectSymbols";

    public string Symbol;
    public bool OnlyOnWin;

    public CollectSymbolsMission(Dictionary<string, object> value, Stage stage)
        : base("CollectSymbols", value, stage)
    {
        this.Symbol = value["Symbol"] as string;
        // A missing key and a value that is not a bool both leave OnlyOnWin false.
        this.OnlyOnWin = value.ContainsKey("OnlyOnWin") ? (value["OnlyOnWin"] as bool?) ?? false : false;
    }

    protected override string GetInnerDescription()
    {
        string winning = OnlyOnWin ? " on Winning Paylines" : string.Empty;
        // With an en-US culture, a Goal of 1500 and OnlyOnWin set prints "Collect 1,500 Symbols on
        // Winning Paylines!".
        return string.Format("Collect {0:N0} Symbols{1}!", this.Goal, winning);
    }
}
