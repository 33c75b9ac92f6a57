/*
 * Fills a winners panel with the local player's own card, rank and score, and shows the winnings
 * amount only when it is above zero. Each remaining card gets one leader in list order, and cards
 * with no leader left are hidden. The local player's row is found by matching the zero-based slot
 * index with playerRank and is relabelled "You".
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class YoloTournamentWinners : MonoBehaviour
{
    public tk2dTextMesh PlayerWinText;
    public GameObject WinningsDisplay;

    public TournamentPlayerCard PlayerCard;
    public YoloTournamentPlayerCard[] Cards;

    public void ShowWinners(List<RTTournaments.TournamentEntrant> leaders, int playerRank, long playerScore, long playerWinnings)
    {
        gameObject.SetActive(true);

        if (PlayerCard != null)
        {
            TournamentPlayer player = new TournamentPlayer()
            {
                Name = "You",
                FacebookId = RTTournamentManager.Instance.FBId
            };
            PlayerCard.SetInfo(player, playerRank, 0, (int)playerScore, true, true);
        }

        if (PlayerWinText != null)
        {
            // Groups thousands, so 1234567 becomes "1,234,567", and the final 0 in the format
            // makes zero print as "0".
            PlayerWinText.text = string.Format("{0:#,###0}", playerWinnings);
        }

        if (WinningsDisplay != null)
        {
            WinningsDisplay.gameObject.SetActive(playerWinnings > 0);
        }

        int i = 0;
        foreach (var card in Cards)
        {
            // Continuing here also skips i++, so a null slot does not use up a leader and the next
            // card gets it.
            if (card == null) continue;

            if (i < leaders.Count)
            {
                var c = leaders[i];
                card.gameObject.SetActive(true);

                TournamentPlayer player = new TournamentPlayer()
                {
                    Name = c.Name,
                    FacebookId = c.FBId
                };

                bool isPlayer = playerRank == (i);

                if (isPlayer)
                {
                    player.Name = "You";
                }

                card.SetInfo(player, i, (int)c.Score, isPlayer);
            }
            else
            {
                card.gameObject.SetActive(false);
            }

            i++;
        }
    }
}
