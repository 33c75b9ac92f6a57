/*
 * Fills one leaderboard row by setting the name text and highlighting the local player's row. It
 * flashes a rank-up marker when the local player's rank number drops below the last one shown,
 * then passes the values to the base card's SetInfo.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class YoloTournamentPlayerCard : TournamentPlayerCard
{
    public tk2dTextMesh PlayerName;
    public GameObject YourBG;
    public GameObject RankUpFlash;
    
    /// <summary>
    /// Shared by every card. Starting at -1 means the first local-player row never flashes, since
    /// no rank is below -1.
    /// </summary>
    private static int LastPlayerRank = -1;
    
    public void SetInfo(TournamentPlayer player, int rank, int points, bool isPlayer)
    {
        if (PlayerName != null && !string.IsNullOrEmpty(player.Name))
        {
            PlayerName.text = string.Format("{0}", player.Name);
        }

        if (YourBG != null)
        {
            YourBG.SetActive(isPlayer);
        }

        if (isPlayer)
        {
            if (rank < LastPlayerRank && RankUpFlash != null)
            {
                StartCoroutine(FlashRank());
            }
            
            LastPlayerRank = rank;
        }
        
        SetInfo(player, rank, 0, points, isPlayer, true);
    }
    
    private IEnumerator FlashRank()
    {
        // Switching off and back on after the frame ends reactivates the flash object even if it
        // was already active.
        RankUpFlash.SetActive(false);
        yield return new WaitForEndOfFrame();
        RankUpFlash.SetActive(true);
    }
}
