/*
 * Fills a tournament standing card's text meshes from a player, zero-based rank and point total,
 * then loads the player's profile picture.
 */
using UnityEngine;

using Engine;

public class TournamentStandingCard : TournamentCardBase
{
	public tk2dTextMesh RankValue;

	public tk2dTextMesh PointsValue;
	
	public tk2dTextMesh NameText;

	public void SetInfo(Engine.TournamentPlayer player, int rank, int points) 
	{
		// Rank arrives zero-based, so a rank of 0 is shown as ordinal 1.
		RankValue.text = (rank + 1).Ordinal();
		
		// The format groups thousands and keeps one digit, so 1234 gives "1,234 Points" and 0
		// gives "0 Points".
		PointsValue.text = string.Format( "{0:#,###0}", points) + " Points";

		NameText.text = player.Name;

		SetupProfilePic(player);
	}
}
