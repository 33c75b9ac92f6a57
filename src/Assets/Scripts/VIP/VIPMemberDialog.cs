/*
 * Fills the VIP member card from the user's tier in VIPConfig and logs a view. The dialog then
 * opens either with DialogView's own animation or, for ZoomFromPoint, by growing out of the point
 * passed to Init. Init must run before Open, because Open reads the animation type and start point
 * that Init stores. OnDialogOpen is raised after every Open.
 */
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The player's VIP card: tier, points, what the tier gives and how far the next tier is.
/// </summary>
public class VIPMemberDialog : DialogView
{
	public enum AnimationType
	{
		Static,
		ZoomFromPoint,
	}

	public tk2dUIItem CloseButton;
	public GameObject IntroRoot;
	public tk2dSprite TierIcon;
	public tk2dTextMesh TierNameText;
	public tk2dTextMesh PointsText;
	public tk2dTextMesh NextTierText;
	public tk2dTextMesh CreditBonusText;
	public tk2dTextMesh DailyBonusText;
	public float OpenTime = 0.4f;

	private Vector3 m_from;
	private AnimationType m_openAnimation;

	public event Action OnDialogOpen;

	private void Start()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += Close;
		}
	}

	public void Init(bool showIntro, Vector3 from, string source, AnimationType openAnimation = AnimationType.Static)
	{
		m_from = from;
		m_openAnimation = openAnimation;

		if (IntroRoot != null)
		{
			IntroRoot.SetActive(showIntro);
		}

		User user = UserManager.Instance.User;
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		// Without tiers, only the intro visibility is set: the texts keep their scene values and
		// no view is logged.
		if (config == null || config.Tiers == null || config.Tiers.Length == 0)
		{
			return;
		}
		int tierIndex = VIPUserEx.CalculateVIPTier(user, config.Tiers);
		VIPTier tier = config.Tiers[tierIndex];
		double points = VIPUserEx.GetVIPPoints(user);

		if (TierIcon != null)
		{
			// The icon is hidden for players at VIPUserEx.VIPLevelNone, and its sprite is only set
			// otherwise.
			TierIcon.gameObject.SetActive(tier.Name != VIPUserEx.VIPLevelNone);
			if (tier.Name != VIPUserEx.VIPLevelNone)
			{
				TierIcon.SetSprite(tier.Name);
			}
		}
		SetText(TierNameText, tier.Name.ToUpper() + " VIP");
		SetText(PointsText, string.Format("{0:n0}", points));
		SetText(CreditBonusText, string.Format("+{0}%", Math.Round(tier.CreditBonusPercent * 100f)));
		SetText(DailyBonusText, string.Format("+{0}%", Math.Round(tier.DailyBonusPercent * 100f)));
		if (tierIndex + 1 < config.Tiers.Length)
		{
			VIPTier next = config.Tiers[tierIndex + 1];
			// Points left are floored at 0: needing 1,200 while holding 1,500 shows 0 rather than
			// -300. At the top tier the line is blanked.
			SetText(NextTierText, string.Format("{0:n0} points to {1} VIP", Math.Max(0, next.PointRequirement - points), next.Name));
		}
		else
		{
			SetText(NextTierText, string.Empty);
		}

		StatsManager.Instance.LogEvent("VIPMemberDialogView", new Dictionary<string, object>
		{
			{ "source", source },
			{ "vipTier", tierIndex },
		});
	}

	public override void Open()
	{
		bool zoom = m_openAnimation == AnimationType.ZoomFromPoint;
		if (zoom)
		{
			// Cleared before base.Open, so that call sees it and only the tween below moves the
			// dialog in.
			animateIn = false;
		}
		base.Open();

		if (zoom)
		{
			Vector3 position = transform.position;
			Vector3 scale = transform.localScale;
			// Starts at the Init point, keeping the dialog's own z, at zero scale. It then tweens
			// back to the position and scale the dialog had after base.Open, with EaseOutBack
			// overshooting slightly at the end.
			transform.position = new Vector3(m_from.x, m_from.y, position.z);
			transform.localScale = Vector3.zero;
			HOTween.To(transform, OpenTime, new TweenParms().Prop("position", position).Prop("localScale", scale).Ease(EaseType.EaseOutBack));
		}

		if (OnDialogOpen != null)
		{
			OnDialogOpen();
		}
	}
}
