/*
 * A mission that counts credits won toward Goal. The optional During key limits counting to free
 * spins or a bonus game.
 */
using System;
using System.Collections.Generic;
using Engine;
namespace MissionApi;

public class WinCreditsMission : Mission
{
	/// <summary>
	/// Selects which play counts toward the goal; All is used when During is not configured.
	/// </summary>
	public enum DuringType
	{
		All,
		FreeSpin,
		Bonus
	}

    public const string ConfigKey = "WinCredits";

    public DuringType During;

    public WinCreditsMission(Dictionary<string, object> value, Stage stage)
        : base("WinCredits", value, stage)
    {
        // Enum.Parse ignores case here, so "bonus" and "Bonus" both work; a name matching no
        // member throws.
        this.During = value.ContainsKey("During") ? (DuringType)Enum.Parse(typeof(DuringType), value["During"] as string, true) : DuringType.All;
    }

    protected override string GetInnerDescription()
    {
        string inDuring = string.Empty;

        if (During == DuringType.Bonus)
        {
            inDuring = " in BONUS Game";
        }
        else if (During == DuringType.FreeSpin)
        {
            inDuring = " in Free Spins";
        }

        // Bonus and FreeSpin append their suffix after the formatted goal, while All adds nothing.
        return string.Format("Win {0} Credits{1}!", Util.CreditFormat(this.Goal, false, true, Util.DecimalFormat.NoDecimals), inDuring);
    }
}
