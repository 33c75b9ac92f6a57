/*
 * A mission of free spins at max bet. It adds a Winnings total that starts at zero and uses fixed
 * description text.
 */
using System.Collections.Generic;
using Engine;
namespace MissionApi;

public class FreeMaxBetMission : Mission
{
    public const string ConfigKey = "FreeMaxBet";

    public double Winnings;

    public FreeMaxBetMission(Dictionary<string, object> value, Stage stage)
        : base("FreeMaxBet", value, stage)
    {
        Winnings = 0;
    }

    protected override string GetInnerDescription()
    {
        return "Spin for Free at Max Bet!";
    }
}
