/*
 * Displays one rocket card on a tk2d card prefab. Populate fills the title, number, image and
 * stars, plus the matching banner, background and frame sprites, from a RocketCardModel.
 * GrayEffect switches the nine colored parts between flat gray and their remembered colors. Start
 * looks up the UILogic only when all nine display fields are assigned; the star fields are not
 * checked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RocketCard : MonoBehaviour 
{
	public tk2dTextMesh Title;
	public tk2dTextMesh CardNumber;
	public tk2dSprite Image;

	public tk2dSprite BannerLeft;
	public tk2dSprite BannerRight;
	
	public tk2dSprite BGLeft;
	public tk2dSprite BGRight;
	
	public tk2dSlicedSprite FrameLeft;
	public tk2dSlicedSprite FrameRight;
	
	public tk2dUIItem Star1;
	public tk2dUIItem Star2;
	public tk2dUIItem Star3;
	public tk2dUIItem Star4;
	public tk2dUIItem Star5;

	public GameObject Effects;

	/// <summary>
	/// Nine colors in the fixed order Title, CardNumber, Image, BannerLeft, BannerRight, BGLeft,
	/// BGRight, FrameLeft, FrameRight; StoreOriginalColors and ApplyColor both rely on this order.
	/// </summary>
	private List<Color> OriginalColors;
	
	private static readonly Color GRAY = new Color(0.5f, 0.5f, 0.5f, 1f);

	private UILogic UI { get; set; }
	
	protected void Start()
	{
		if (ValidateFields())
		{
			Setup();
		}
	}
	
	private bool ValidateFields()
	{
		return ( Title != null && 
				 CardNumber != null &&
				 Image != null &&
				 BannerLeft != null &&
				 BannerRight != null &&
				 BGLeft != null &&
				 BGRight != null &&
				 FrameLeft != null &&
				 FrameRight != null );
	}
	
	public void Setup()
	{	
		UI = (UILogic) GameObject.FindObjectOfType(typeof(UILogic));
	}
	
	public void Populate(RocketCardModel rocketCard)
	{
		Title.text = rocketCard.Name;
		// Index is zero-based, so index 0 shows "#1".
		CardNumber.text = ("#" + (rocketCard.Index + 1));
		Image.SetSprite(rocketCard.ImageName);
		// The sprite family is the image name up to its first underscore, so "gold_rocket" picks
		// card_banner_gold, card_bg_gold and card_frame_gold; ImageName must contain an
		// underscore.
		SetBackgroundSprites(rocketCard.ImageName.Substring(0, rocketCard.ImageName.IndexOf("_")));		

		for (int i = 1; i <= 5; i++)
		{
			try
			{
				// Looks up the public fields Star1 to Star5 by name. Only the one equal to Type
				// stays active, so a Type outside 1 to 5 hides all of them.
				tk2dUIItem star = this.GetType().GetField("Star" + i).GetValue(this) as tk2dUIItem;
				if (star != null)
				{
					star.gameObject.SetActive(i == rocketCard.Type);
				}
			}
			catch (Exception)
			{
				// eat it
			}
		}
	}
	
	public void GrayEffect(bool enable = true)
	{
		if (enable)
		{
			StoreOriginalColors();
			ApplyColor(true);
			
			if (Effects != null)
			{
				Effects.SetActive(false);
			}
		}
		else
		{
			// Restores nothing if GrayEffect(true) was never called, since no colors have been
			// stored yet.
			ApplyColor();
			if(Effects != null)
			{
				Effects.SetActive(true);
			}
		}
	}
	
	private void StoreOriginalColors()
	{
		// The first call snapshots all nine colors. Later calls overwrite only entries whose
		// current color is not gray, so graying an already gray card keeps the real originals.
		if (OriginalColors == null)
		{
			// stick to 9 entries and replace if not already gray
			OriginalColors = new List<Color>();
			OriginalColors.Add(Title.color);
			OriginalColors.Add(CardNumber.color);
			OriginalColors.Add(Image.color);
			OriginalColors.Add(BannerLeft.color);
			OriginalColors.Add(BannerRight.color);
			OriginalColors.Add(BGLeft.color);
			OriginalColors.Add(BGRight.color);
			OriginalColors.Add(FrameLeft.color);
			OriginalColors.Add(FrameRight.color);	
		}
		else
		{
			int index = 0;
			StoreOriginalColorIfNotGray(Title.color, index++);
			StoreOriginalColorIfNotGray(CardNumber.color, index++);
			StoreOriginalColorIfNotGray(Image.color, index++);
			StoreOriginalColorIfNotGray(BannerLeft.color, index++);
			StoreOriginalColorIfNotGray(BannerRight.color, index++);
			StoreOriginalColorIfNotGray(BGLeft.color, index++);
			StoreOriginalColorIfNotGray(BGRight.color, index++);
			StoreOriginalColorIfNotGray(FrameLeft.color, index++);
			StoreOriginalColorIfNotGray(FrameRight.color, index++);
		}
	}

	private void StoreOriginalColorIfNotGray(Color color, int index)
	{
		if (color != GRAY)
		{
			OriginalColors[index] = color;
		}
	}
	
	private void ApplyColor(bool gray = false)
	{
		if (gray)
		{
			Title.color = GRAY;
			CardNumber.color = GRAY;
			Image.color = GRAY;
			BannerLeft.color = GRAY;
			BannerRight.color = GRAY;
			BGLeft.color = GRAY;
			BGRight.color = GRAY;
			FrameLeft.color = GRAY;
			FrameRight.color = GRAY;
		}
		else if (OriginalColors != null)
		{
			Title.color = OriginalColors[0];
			CardNumber.color = OriginalColors[1];
			Image.color = OriginalColors[2];
			BannerLeft.color = OriginalColors[3];
			BannerRight.color = OriginalColors[4];
			BGLeft.color = OriginalColors[5];
			BGRight.color = OriginalColors[6];
			FrameLeft.color = OriginalColors[7];
			FrameRight.color = OriginalColors[8];
		}
	}
	
	private void SetBackgroundSprites(string assetName)
	{
		string bannerName = "card_banner_" + assetName;
		BannerLeft.SetSprite(bannerName);
		BannerRight.SetSprite(bannerName);
		
		string bgName = "card_bg_" + assetName;
		BGLeft.SetSprite(bgName);
		BGRight.SetSprite(bgName);
		
		string frameName = "card_frame_" + assetName;
		FrameLeft.SetSprite(frameName);
		FrameRight.SetSprite(frameName);
	}	
}
