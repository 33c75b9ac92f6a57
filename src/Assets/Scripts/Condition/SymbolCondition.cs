/*
 * Counts how many symbols, across all winning lines of the spin result, match any configured name.
 * The condition passes when that count reaches Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class SymbolCondition : SpinResultCondition
{
    public const string ConfigKey = "Symbol";
    public int Count = 0;

    public SymbolCondition(string symbolName, int count)
    {
        // Several names can be given separated by colons, and a symbol matching any one of them
        // counts.
        SymbolNames = symbolName.Split(':');
        Count = count;
    }

    public string[] SymbolNames { get; private set; }

    public override bool IsValid()
    {
        bool isValid = false;

        int symbols = 0;
        List<string> winningSymbols = new List<string>();
        // Only WinningLine entries contribute; any other kind of winning is skipped.
        foreach (var w in SpinResultObj.Winnings)
        {
            if (w is WinningLine)
            {
                foreach (var s in (w as WinningLine).Symbols)
                {
                    winningSymbols.Add(s.Symbol.Name);
                }
            }
        }

        foreach (string winingSymbol in winningSymbols)
        {
            // Each matching symbol position counts, so a three-symbol line of one matching name
            // adds 3.
            if (SymbolNames.Contains(winingSymbol))
                symbols += 1;
        }

        // A Count of 0 or less always passes, even when there are no winnings.
        if (symbols >= Count)
            isValid = true;

        return isValid;
    }
}
