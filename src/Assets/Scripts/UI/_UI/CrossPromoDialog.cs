/*
 * Shows one cross promotion chosen by CrossPromotionManager. Init stores the placement, logs a
 * view event and fetches the promotion's image asynchronously. The promo button triggers that
 * promotion for the stored placement and then closes the dialog. Start wires the buttons, and
 * without a successful Init the promo button only closes.
 */
using System.Collections.Generic;

/// <summary>
/// A dialog advertising another game: the promotion's image, a button to open it and a close button.
/// </summary>
public class CrossPromoDialog : DialogView
{
	public tk2dSprite PromoSprite;
	public tk2dUIItem PromoButton;
	public tk2dUIItem CloseButton;

	private CrossPromotion m_promotion;
	private CrossPromotion.Placement m_placement;

	private void Start()
	{
		if (PromoButton != null)
		{
			PromoButton.OnClick += PromoButton_OnClick;
		}
		if (CloseButton != null)
		{
			CloseButton.OnClick += Close;
		}
	}

	public void Init(CrossPromotion.Placement placement)
	{
		m_placement = placement;
		m_promotion = CrossPromotionManager.GetCrossPromotion();
		// With no promotion available, nothing is logged, the sprite keeps its scene state, and a
		// later promo click only closes the dialog.
		if (m_promotion == null)
		{
			return;
		}

		StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object>
		{
			{ "promoID", m_promotion.Id },
			{ "source", placement.ToString() },
		});

		if (PromoSprite != null)
		{
			// Hidden until the image arrives. The callback may run after the dialog is destroyed,
			// so `this == null` (Unity's destroyed-object check) guards it.
			PromoSprite.gameObject.SetActive(false);
		}
		CrossPromotionManager.GetCrossPromoImage(m_promotion, placement, promoSpriteData =>
		{
			if (this == null || PromoSprite == null || promoSpriteData == null)
			{
				return;
			}
			PromoSprite.SetSprite(promoSpriteData, "Image");
			PromoSprite.gameObject.SetActive(true);
		});
	}

	private void PromoButton_OnClick()
	{
		if (m_promotion != null)
		{
			CrossPromotionManager.TriggerCrossPromo(m_promotion, m_placement);
		}
		Close();
	}
}
