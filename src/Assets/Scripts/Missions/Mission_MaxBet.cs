/*
 * A mission that counts max-bet spins toward Goal.
 */
using System.Collections.Generic;
namespace MissionApi;

public class MaxBetMission : Mission
{
    public const string ConfigKey = "MaxBet";

    public MaxBetMission(Dictionary<string, object> value, Stage stage)
        : base("MaxBet", value, stage)
    {
    }

    protected override string GetInnerDescription()
    {
        // The base constructor sorts Bets ascending, so the last entry is the highest bet; this
        // line needs Bets to be non-empty.
        return string.Format("Max Bet {0:N0} Times\nat {1} Credits!", 
            Goal, 
            Util.CreditFormat(Bets[Bets.Count - 1].BetAmount, true, true, Util.DecimalFormat.OptionalDecimals));
    }
}
