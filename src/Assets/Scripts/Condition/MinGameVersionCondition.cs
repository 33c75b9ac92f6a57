/*
 * Holds when the running game version is at least the configured minimum, with both given as
 * dot-separated strings. Both lists of parts are padded with zeros to the same count. Each pair of
 * parts is then left-padded to the same width. The digits are joined and compared as integers.
 */
using System;
using System.Linq;
using Engine;

public class MinGameVersionCondition : Condition
{
    public const string ConfigKey = "MinGameVersion";

    public MinGameVersionCondition(string minGameVersion)
    {
        MinGameVersion = minGameVersion;
    }

    public string MinGameVersion { get; private set; }

    public override bool IsValid()
    {
        var gameVersion = PlatformConstants.GAME_VERSION;
        var gameVersionParts = gameVersion.Split('.');
        var minGameVersionParts = MinGameVersion.Split('.');

        // Missing trailing parts count as 0, so 1.2 compares like 1.2.0.
        if (gameVersionParts.Length > minGameVersionParts.Length)
        {
            minGameVersionParts = minGameVersionParts.Concat(Enumerable.Repeat("0", gameVersionParts.Length - minGameVersionParts.Length)).ToArray();
        }
        else if (minGameVersionParts.Length > gameVersionParts.Length)
        {
            gameVersionParts = gameVersionParts.Concat(Enumerable.Repeat("0", minGameVersionParts.Length - gameVersionParts.Length)).ToArray();
        }

        int i = 0;

        // First we need to ensure we'll be able to parse '1.9' as a greater game version than '1.11.1'
        // We'll do this by lengthening the smaller value
        for (i = 0; i < minGameVersionParts.Length; i++)
        {
            // For game 1.9 against minimum 1.11.1, the game parts become 1, 09 and 0, which join
            // to 1090 against 1111.
            if (minGameVersionParts[i].Length > gameVersionParts[i].Length)
            {
                int len = minGameVersionParts[i].Length - gameVersionParts[i].Length;
                for (int j = 0; j < len; j++)
                {
                    gameVersionParts[i] = "0" + gameVersionParts[i];
                }
            }
            else if (gameVersionParts[i].Length > minGameVersionParts[i].Length)
            {
                int len = gameVersionParts[i].Length - minGameVersionParts[i].Length;
                for (int j = 0; j < len; j++)
                {
                    minGameVersionParts[i] = "0" + minGameVersionParts[i];
                }
            }
        }

        // Convert.ToInt32 throws a FormatException on parts that are not digits.
        int minimalGame = Convert.ToInt32(String.Join(String.Empty, minGameVersionParts));
        int currGame = Convert.ToInt32(String.Join(String.Empty, gameVersionParts));

        return currGame >= minimalGame;
    }
}
