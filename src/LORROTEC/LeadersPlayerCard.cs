/*
 * Displays one leaderboard entry: rank, points, name, VIP tier icon and profile picture. SetInfo
 * writes the values to any assigned text meshes and keeps the player, rank and points in read-only
 * properties.
 */
using UnityEngine;

using Engine;

public class LeadersPlayerCard : TournamentCardBase 
{	
	public tk2dSprite VIPIcon;
	public tk2dTextMesh PointsValue;
	public tk2dTextMesh Name;
	public tk2dTextMesh RankValue;
	public tk2dSlicedSprite BG;
	
	Vector3 Scale1 = new Vector3(1f, 0f, 1f);
	Vector3 Scale2 = new Vector3(1f, 1f, 1f);
	
	public TournamentPlayer Player {get; private set;}
	public int Rank {get; private set;}
	public long Points {get; private set;}
	
	public void SetInfo(TournamentPlayer player, int rank, int vipTier, long points) {
		SetInfoInternal(player, rank, vipTier, points);
	}
	
	private void SetInfoInternal(TournamentPlayer player, int rank, int vipTier, long points) {
		if (RankValue != null) {
			// Rank is zero-based; 0 is shown as "1".
			RankValue.text = string.Format("{0:n0}", rank + 1);
		}
		
		if (PointsValue != null) {
			PointsValue.text = string.Format("{0:n0}", points);
		}
		
		if (Name != null) {
			Name.text = player.Name;
		}
		
		Player = player;
		Rank = rank;
		Points = points;
		
		if (VIPIcon != null) {
			// The VIP config is needed only when a VIP icon is assigned, and it throws if that
			// config is missing.
			VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
			if (vipConfig == null) {
				throw new System.InvalidOperationException("VIPConfig not defined to show TournamentPlayerCard");
			}
			
			// vipTier indexes Tiers directly, and the icon sprite is named after that tier.
			VIPTier tier = vipConfig.Tiers[vipTier];
			VIPIcon.gameObject.SetActive(true);
			VIPIcon.SetSprite(tier.Name );
		}
		
		if (ProfilePic != null) {
			SetupProfilePic(player);
		}
	}
}
