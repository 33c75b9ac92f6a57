/*
 * Fills one standing row with the rank, points, rank icon, name and profile picture; rank is
 * zero-based and is shown as rank + 1.
 */
using UnityEngine;
using Engine;

public class TournamentDetailsCard : TournamentCardBase
{
    public tk2dTextMesh RankValue;
    public tk2dSprite RankIcon;
    public tk2dTextMesh NameText;
    public tk2dTextMesh PointsValue;

    public void SetInfo(TournamentPlayer player, int rank, int points)
    {
        RankValue.text = (rank + 1).ToString();
        // Points get group separators, e.g. 12345 shows "12,345", and 0 shows "0".
        PointsValue.text = string.Format("{0:#,###0}", points);
        
        // Icon by zero-based rank: 0 gold, 1 silver, 2 red, 3–19 yellow, 20–49 blue, 50 and above
        // black.
        if(rank == 0)
            RankIcon.SetSprite("Rank-Gold");
        else if(rank == 1)
            RankIcon.SetSprite("Rank-Silver");
        else if(rank == 2)
            RankIcon.SetSprite("Rank-Red");
        else if(rank < 20)
            RankIcon.SetSprite("Rank-Yellow");
        else if(rank < 50)
            RankIcon.SetSprite("Rank-Blue");
        else
            RankIcon.SetSprite("Rank-Black");
        
        NameText.text = player.Name;
        
        SetupProfilePic(player);
    }
}
