/*
 * Fills one tournament leaderboard row with a competitor's rank, points, VIP tier icon and
 * background, and plays a rank burst when the local player's row reaches a new rank threshold.
 * SetInfo starts a fresh round by refilling the shared threshold list, SetInfoResult shows the
 * final prize, and UpdateInfo refreshes a row unless Animating is set; all three funnel into
 * SetInfoInternal. The threshold list is static, so every card shares it: once the player's rank
 * has passed a threshold, that threshold is removed and no card bursts for it again until the list
 * is reset. Reassigning a card to a differently named player wobbles its VIP icon with gem
 * particles.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;

using Engine;

public class TournamentPlayerCard : TournamentCardBase
{
	public Engine.TournamentPlayer Player { get; private set; }

	public int Rank { get; private set; }

	public int Points { get; private set; }

	public bool IsPlayer { get; private set; }

	public bool Animating { get; private set; }
	
	public GameObject Card;

	public tk2dTextMesh RankValue;

	/// <summary>
	/// Shared by all cards: 1-based ranks whose burst has not played yet, filled by
	/// resetRankBreakPoints and emptied as the player climbs.
	/// </summary>
	private static List<int> rankBreakPoints = new List<int>();

	public ParticleSystem RankBurst;

	public tk2dSprite VIPIcon;

	public ParticleSystem GemBurstVFX1;
	public ParticleSystem GemBurstVFX2;
	public ParticleSystem GemBurstVFX3;
	public ParticleSystem GemBurstVFX4;

	public tk2dTextMesh PointsValue;
	public tk2dTextMesh WinToRankText;

	public tk2dTextMesh PrizeLabel;
	public tk2dTextMesh PrizeValue;
	
	public tk2dSprite BG;

	private	Vector3	Scale1 = new Vector3(1,0,1);
	private	Vector3	Scale2 = new Vector3(1,1,1);

	public void SetInfoResult(Engine.TournamentPlayer player, int rank, int vipTier, int points, bool isPlayer, double reward) 
	{
		Animating = false;

		particlesEnable(false);

		if(Card != null)
		{
			// Forces unit scale whenever the vertical scale differs from 1, so the row is drawn at
			// full size.
			if(Card.transform.localScale.y != 1.0f)
			{
				Card.transform.localScale = Scale2;
			}
		}

		// Passes hasSpun as true so the rank is shown rather than WinToRankText; SetInfoInternal
		// hides the prize fields, so they are re-shown after it.
		SetInfoInternal(player, rank, vipTier, points, isPlayer, true);

		if(PrizeLabel != null && PrizeValue != null)
		{
			PrizeLabel.gameObject.SetActive(true);
			PrizeValue.gameObject.SetActive(true);
			// Groups thousands and rounds to a whole number, e.g. 1234.6 gives "1,235" and 0 gives
			// "0".
			PrizeValue.text = string.Format( "{0:#,###0}", reward);
		}
	}

	public void SetInfo(Engine.TournamentPlayer player, int rank, int vipTier, int points, bool isPlayer, bool hasSpun) 
	{
		Animating = false;

		particlesEnable(false);

		// reset the queue for this new round (ie, play some bursts)
		resetRankBreakPoints ();
		
		if(Card != null)
		{
			if(Card.transform.localScale.y != 1.0f)
			{
				Card.transform.localScale = Scale2;
			}
		}
		
		SetInfoInternal(player, rank, vipTier, points, isPlayer, hasSpun);
	}

	private void SetInfoInternal(TournamentPlayer player, int rank, int vipTier, int points, bool isPlayer, bool hasSpun) 
	{
		if(RankValue != null)
		{
			// rank is zero-based, so rank 0 shows "#1".
			RankValue.text = "#" + (rank + 1);
		}
		
		// if this is the player's rank, highlight it and play rank burst
		// also, highlight if this is a break point (ie, dot points on UI)
		if (isPlayer) 
		{
			if(RankValue != null)
			{
				RankValue.color = new Color(255,255,0,255);
				RankValue.scale = new Vector3(7f,7f,7f);
			}

			// Example: rank 2 (shown as #3) against {1,2,3,4,5,10,20} matches 3, 4, 5, 10 and 20;
			// these are removed below, leaving {1,2}, so the next burst needs #2 or better.
			bool matchFound = rankBreakPoints.Any(breakPoint => (rank+1) <= breakPoint);
			
			if ( matchFound )
			{
				// remove any sentinal values (say if we skipped a isPlayer=true)
				rankBreakPoints.RemoveAll(breakPoint => (rank+1) <= breakPoint);
				
				if(RankBurst != null)
				{
					// Stopping first makes a running burst restart from its beginning.
					if(RankBurst.isPlaying)
						RankBurst.Stop();
					
					RankBurst.Play();
				}
			}
		} 
		else 
		{
			if(RankValue != null)
			{
				RankValue.color = new Color(255,255,255,255);
				RankValue.scale = new Vector3(5f,5f,5f);
			}
		}

		if(PointsValue != null)
		{
			PointsValue.text = string.Format( "{0:#,###0}", points);
		}

		if(BG != null)
		{
			BG.SetSprite(isPlayer ? "List-Item-Purple" : "List-Item-Black");
		}

		// Compares against the previous Player before it is overwritten below; the first fill,
		// with Player still null, does not animate.
		if(Player != null && Player.Name != player.Name && VIPIcon != null)
		{
			animateVIPIcon();
		}

		Player	= player;
		Rank 	= rank;
		Points 	= points;
		IsPlayer = isPlayer;

		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();

		if(vipConfig == null)
		{
			throw new System.InvalidOperationException("VIPConfig not defined to show TournamentPlayerCard");
		}

		// vipTier is used directly as an index, so it must lie within Tiers.
		VIPTier tier = vipConfig.Tiers[vipTier];

		if(tier.Name == VIPUserEx.VIPLevelNone)
		{
			if (VIPIcon != null && VIPIcon.gameObject != null)
			{
				VIPIcon.gameObject.SetActive(false);
			}
		}
		else if(VIPIcon != null && VIPIcon.gameObject != null)
		{
			VIPIcon.gameObject.SetActive(true);
			// The sprite name is the tier name plus "_small_icon".
			VIPIcon.SetSprite(tier.Name + "_small_icon");
		}

		// Tints all four gem bursts with the tier colour used by the VIP icon animation.
		if(GemBurstVFX1 != null)
		{
			GemBurstVFX1.GetComponent<ParticleSystem>().startColor = tier.TierColor;
		}

		if(GemBurstVFX2 != null)
		{
			GemBurstVFX2.GetComponent<ParticleSystem>().startColor = tier.TierColor;
		}

		if(GemBurstVFX3 != null)
		{
			GemBurstVFX3.GetComponent<ParticleSystem>().startColor = tier.TierColor;
		}

		if(GemBurstVFX4 != null)
		{
			GemBurstVFX4.GetComponent<ParticleSystem>().startColor = tier.TierColor;
		}

		// Before the player has spun, the rank is hidden in favour of WinToRankText, and the
		// thresholds are refilled so the first real rank after spinning can burst.
		if(isPlayer && !hasSpun)
		{
			if(RankValue != null && RankValue.gameObject != null)
			{
				RankValue.gameObject.SetActive(false);
			}

			if(WinToRankText != null && WinToRankText.gameObject != null)
			{
				WinToRankText.gameObject.SetActive(true);
			}

			resetRankBreakPoints();
		}
		else
		{
			if(RankValue != null && RankValue.gameObject != null)
			{
				RankValue.gameObject.SetActive(true);
			}

			if(WinToRankText != null && WinToRankText.gameObject != null)
			{
				WinToRankText.gameObject.SetActive(false);
			}
		}

		SetupProfilePic(player);

		// Prize fields stay hidden for live rows; SetInfoResult turns them back on afterwards.
		if(PrizeLabel != null && PrizeValue != null)
		{
			PrizeLabel.gameObject.SetActive(false);
			PrizeValue.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Emission starts at once; the icon tilts to 45 degrees and grows to 1.2 at 0.5s, then returns
	/// elastically to 0 degrees and to unit scale from 0.75s, and the scale-back tween's completion
	/// switches emission off.
	/// </summary>
	private void animateVIPIcon()
	{	
		particlesEnable(true);

		HOTween.To(VIPIcon.transform, 0.25f, 
			new TweenParms().Prop("localRotation", new Vector3(0,0,45)).Delay(0.5f).Ease(EaseType.EaseOutQuad));

		HOTween.To(VIPIcon.transform, 1.2f,
			new TweenParms().Prop("localRotation", new Vector3(0,0,0)).Delay(0.75f).Ease(EaseType.EaseOutElastic));


		HOTween.To(VIPIcon.transform,0.25f, 
			new TweenParms().Prop("localScale", new Vector3(1.2f,1.2f,1.2f)).Delay(0.50f).Ease(EaseType.EaseInQuad));
	
		HOTween.To(VIPIcon.transform, 0.25f, 
		           new TweenParms().Prop( "localScale", new Vector3(1f,1f,1f))
		           	.Delay(0.75f)
		           	.Ease(Holoville.HOTween.EaseType.EaseOutQuad)

					.OnComplete(	()=>
					{
					particlesEnable(false);
					})
		           
					);
	}

	private void resetRankBreakPoints() 
	{
		rankBreakPoints.Clear ();
		// Values are 1-based display ranks.
		List<int> initialBreakPoints = new List<int> { 1,2,3,4,5,10,20 };
		rankBreakPoints.AddRange ( initialBreakPoints );
	}

	/// <summary>
	/// Unlike SetInfo, keeps the threshold list, so during a round bursts fire only for newly
	/// reached thresholds.
	/// </summary>
	public void UpdateInfo(Engine.TournamentPlayer player, int rank, int vipTier, int points, bool isPlayer, bool hasSpun, float delay)
	{
		if(Animating)
			return;
		
		Animating = false;
		
		SetInfoInternal(player, rank, vipTier, points, isPlayer, hasSpun);
	}

	/// <summary>
	/// Toggles only emission, so particles already spawned live out their lifetime.
	/// </summary>
	private void particlesEnable(bool setState)
	{
		if(GemBurstVFX1 != null)
		{
			ParticleSystem.EmissionModule em = GemBurstVFX1.emission;
			em.enabled = setState;
		}

		if(GemBurstVFX2 != null)
		{
			ParticleSystem.EmissionModule em = GemBurstVFX2.emission;
			em.enabled = setState;
		}

		if(GemBurstVFX3 != null)
		{
			ParticleSystem.EmissionModule em = GemBurstVFX3.emission;
			em.enabled = setState;
		}

		if(GemBurstVFX4 != null)
		{
			ParticleSystem.EmissionModule em = GemBurstVFX4.emission;
			em.enabled = setState;
		}
	}
}
