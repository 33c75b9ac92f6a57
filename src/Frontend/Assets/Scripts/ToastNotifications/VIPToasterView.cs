/*
 * Shows a VIP toast with the user's tier badge and an animated bar toward the next tier. Populate
 * records the bar's full width, attaches the tier card and calls UpdateBar, which finds the
 * current and next tiers and starts HOTween tweens on BarAlpha and CurrentVIPPoints. Those
 * property setters do the drawing: each tween step recolors the glow sprites, or resizes the black
 * bar and rewrites the number.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using System.Linq;
using Assets.SlotMachineLogic;
using Engine;

public class VIPToasterView : ToasterView {

	public GameObject VIPBadge;
	public tk2dTextMesh BarValueText;
	public tk2dSlicedSprite GlowBarSprite;
	public tk2dSlicedSprite BrightBarSprite;

	public tk2dSlicedSprite ColorBarSprite;
	public tk2dSlicedSprite BlackBarSprite;
	public GameObject[] VIPCardTierPrefab;

	/// <summary>
	/// Set by UpdateBar and read by the CurrentVIPPoints setter to size the bar.
	/// </summary>
	int Range;
	int PointRequirement;
	Vector2 BarWidthDimensions;
	Tweener existingExpGrow;

    float barAlpha;
    double currentVIPPoints;

    public override void Populate(Assets.SlotMachineLogic.ToasterConfig config)
	{
		base.Populate (config);

		// Full width that UpdateBarByPercent scales, so it must be saved before any bar update.
		BarWidthDimensions = BlackBarSprite.dimensions;
		ImageSprite.gameObject.SetActive (false);

        VIPConfig VIPConfig = PlatformConstants.GetConfig<VIPConfig>();

        int tierIndex = VIPUserEx.CalculateVIPTier(UserManager.Instance.User, VIPConfig.Tiers);
        if (tierIndex < VIPCardTierPrefab.Length)
        {
            GameObject VIPCard = Object.Instantiate(VIPCardTierPrefab[tierIndex]) as GameObject;
            VIPCard.transform.parent = VIPBadge.transform;
            VIPCard.transform.localPosition = Vector3.zero;
            VIPCard.transform.localScale = new Vector3(18f, 18f, 18f);
        }

        double VIPPoints = VIPUserEx.GetVIPPoints(UserManager.Instance.User);

        UpdateBar(VIPConfig.Tiers, VIPPoints);

    }

    public void UpdateBar(VIPTier[] tiers, double vipPoints)
    {
        float animationStart = 1.0f;
        int currentIndex = tiers.Length - 1;
        // The current tier is the last one whose requirement is not above the points. With
        // requirements 0, 1000 and 5000, 2500 points stop the loop at i = 2 and pick tier 1, while
        // 6000 points never break and keep the last tier.
        for (int i = 1; i < tiers.Length; ++i)
        {
            if (vipPoints < tiers[i].PointRequirement)
            {
                currentIndex = i - 1;
                break;
            }
        }

        int nextIndex = currentIndex + 1;
        // At the top tier next equals current, so Range is 0 and the black bar is drawn at full
        // width.
        if (nextIndex >= tiers.Length)
        {
            nextIndex = tiers.Length - 1;
        }

        VIPTier current = tiers[currentIndex];
        VIPTier next = tiers[nextIndex];

        TitleText.text = string.Format("VIP TIER: {0}", current.Name);
        DescriptionText.text = string.Format("NEXT TIER: {0:n0}", next.PointRequirement);
        Engine.Config.VIPPointsConfig pointsConfig = GameConfig.Instance.VIPPoints.FirstOrDefault(p => p.Level == UserManager.Instance.User.Level.LevelNum);
        // The count starts from the points minus this level's configured VIP points, never below
        // the current tier's requirement, and is tweened up to the real total.
        CurrentVIPPoints = System.Math.Max( current.PointRequirement, (int)vipPoints - (int)pointsConfig.Points);
        PointRequirement = next.PointRequirement;
        Range = next.PointRequirement - current.PointRequirement;

        // Recomputed because the setter above ran before Range and PointRequirement held this
        // tier's values. The black bar covers what is still missing: with tiers 1000 and 5000 and
        // 2000 points, (5000 - 2000) / 4000 = 0.75 of the width.
        float barPercent = 1.0f;
        if (Range != 0)
        {
            barPercent = (float)((int)PointRequirement - (int)CurrentVIPPoints) / (float)Range;
        }
        UpdateBarByPercent(barPercent);
        BarAlpha = 0.0f;
        GlowBarSprite.gameObject.SetActive(true);
        BrightBarSprite.gameObject.SetActive(true);
        BarValueText.text = string.Format("{0:n0}", CurrentVIPPoints);
        // After a 1.4 second delay the glow fades in over 0.2 seconds while the count climbs over
        // 1 second. HOTween sets properties by these names, so renaming the properties breaks the
        // animation.
        HOTween.To(this, 0.2f, new TweenParms().Delay(animationStart + 0.4f).Prop("BarAlpha", 1f, false));

        HOTween.To(this, 1.0f, new TweenParms().Delay(animationStart + 0.4f)
            .Prop("CurrentVIPPoints", new PlugDouble(vipPoints))
            .OnComplete(
            () =>
            {
                // Once the count arrives, the glow fades out over 0.7 seconds, then both glow
                // sprites are hidden and the tween reference is cleared.
                existingExpGrow = HOTween.To(this, 0.7f, new TweenParms().Prop("BarAlpha", 0f, false).OnComplete(() =>
                {
                    BrightBarSprite.gameObject.SetActive(false);
                    GlowBarSprite.gameObject.SetActive(false);
                    existingExpGrow = null;
                }
                    )
                );
            }
            )
        );
    }

    public void UpdateBarByPercent(float barPercent)
    {
        BlackBarSprite.dimensions = new Vector2(BarWidthDimensions.x * barPercent, BarWidthDimensions.y);
    }

    public float BarAlpha
    {
        get
        {
            return this.barAlpha;
        }
        set
        {
            this.barAlpha = value;
            if (GlowBarSprite != null)
            {
                GlowBarSprite.color = new Color(1.0f, 1.0f, 1.0f, value);
            }
            if (BrightBarSprite != null)
            {
                BrightBarSprite.color = new Color(1.0f, 1.0f, 1.0f, value);
            }            
        }
    }

    public double CurrentVIPPoints
    {
        get
        {
            return this.currentVIPPoints;
        }
        set
        {
            this.currentVIPPoints = value;
            float barPercent = 1.0f;
            if (Range != 0)
            {
                barPercent = (float)((int)PointRequirement - (int)CurrentVIPPoints) / (float)Range;
            }
            UpdateBarByPercent(barPercent);
            if (BarValueText != null)
            {
                this.BarValueText.text = string.Format("{0:n0}", currentVIPPoints);
                this.BarValueText.Commit();
            }
        }
    }

}
