using UnityEngine;

/// <summary>
/// A carousel banner for another game: shows the promotion's image and opens the promotion when pressed.
/// </summary>
public class CarouselCrossPromoLogic : MonoBehaviour
{
	public CrossPromotion CrossPromotion { get; set; }

	private void Start()
	{
		tk2dUIItem button = GetComponent<tk2dUIItem>();
		if (button != null)
		{
			button.OnClick += OnClick;
		}
	}

	public void SetSprite(tk2dSpriteCollectionData promoSpriteData)
	{
		tk2dSprite sprite = GetComponentInChildren<tk2dSprite>();
		if (sprite != null && promoSpriteData != null)
		{
			sprite.SetSprite(promoSpriteData, "Image");
		}
	}

	private void OnClick()
	{
		if (CrossPromotion != null)
		{
			CrossPromotionManager.TriggerCrossPromo(CrossPromotion, CrossPromotion.Placement.CarouselTall);
		}
	}
}
