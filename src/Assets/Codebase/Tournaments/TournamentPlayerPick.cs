/*
 * Moves a player marker along a vertical rank bar, then updates its rank text and medal icon.
 * UpdateInfo computes the target height from the rank band and tweens the card there over 0.2
 * seconds; SetInfo runs only on completion, so the label changes after the move.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

using Engine;

public class TournamentPlayerPick : TournamentCardBase
{
	public GameObject Card;

	public tk2dTextMesh RankValue;

	public tk2dSprite RankIcon;

	/// <summary>
	/// Band edges in local Y: ranks 0–19 span orange-to-top, 20–49 blue-to-orange, 50 and above
	/// bottom-to-blue.
	/// </summary>
	private float topY = 106.5f;
	private float bottomOrangeBarY = 66f;
	private float bottomBlueBarY = -23f;
	private float bottomY = -152f;

	protected void SetInfo(Engine.TournamentPlayer player, int rank, bool hasSpun) 
	{
		// Shows "-" and hides the icon until the player has spun.
		RankValue.text = hasSpun ? (rank + 1).ToString() : "-";
		if(rank == 0)
		{
			RankIcon.SetSprite("Rank-Gold");
		}
		else if(rank == 1)
		{
			RankIcon.SetSprite("Rank-Silver");
		}
		else if(rank == 2)
		{
			RankIcon.SetSprite("Rank-Red");
		}
		else if(rank < 20)
		{
			RankIcon.SetSprite("Rank-Yellow");
		}				
		else if(rank < 50)
		{
			RankIcon.SetSprite("Rank-Blue");
		}
		else 
		{
			RankIcon.SetSprite("Rank-Black");
		}

		RankIcon.gameObject.SetActive(hasSpun);

		SetupProfilePic(player);
	}

	public void UpdateInfo(Engine.TournamentPlayer player, int rank, bool hasSpun)
	{
		Vector3 localPosition = Card.transform.localPosition;
		if(! hasSpun)
		{
			localPosition.y = bottomY;
		}
		else if(rank < 20)
		{
			// Example: rank 10 gives t = 0.5, so y = 66 + 0.5 × 40.5 = 86.25. Mathf.Lerp clamps t,
			// so ranks of 100 or more sit at bottomY.
			localPosition.y = Mathf.Lerp(bottomOrangeBarY, topY, 1 - rank/20.0f);
		}
		else if(rank < 50)
		{
			localPosition.y = Mathf.Lerp(bottomBlueBarY, bottomOrangeBarY, 1 - (rank - 20)/30.0f);
		}
		else 
		{
			localPosition.y = Mathf.Lerp(bottomY, bottomBlueBarY, 1 - (rank - 50)/50.0f);
		}
		
		HOTween.To(	Card.transform, 0.2f,
		           new TweenParms().Prop("localPosition", localPosition).OnComplete(delegate{	SetInfo(player, rank, hasSpun); }));
	}
}
