using Engine;

/// <summary>
/// Explains the VIP tiers to a low-tier member (its tier, the points to the next one) and offers the VIP page's package.
/// </summary>
public class VIPEducationDialog : VIPBecomeMemberDialog
{
	public tk2dSprite TierIcon;
	public tk2dTextMesh TierNameText;
	public tk2dTextMesh NextTierText;

	protected override string StatsSource
	{
		get { return "VIPEducation"; }
	}

	public override void Init()
	{
		base.Init();

		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		if (config == null || config.Tiers == null || config.Tiers.Length == 0)
		{
			return;
		}
		User user = UserManager.Instance.User;
		int tierIndex = VIPUserEx.CalculateVIPTier(user, config.Tiers);
		VIPTier tier = config.Tiers[tierIndex];
		if (TierIcon != null)
		{
			TierIcon.SetSprite(tier.Name);
		}
		SetText(TierNameText, tier.Name.ToUpper() + " VIP");
		if (tierIndex + 1 < config.Tiers.Length)
		{
			VIPTier next = config.Tiers[tierIndex + 1];
			SetText(NextTierText, string.Format("{0:n0} points to {1} VIP", System.Math.Max(0, next.PointRequirement - VIPUserEx.GetVIPPoints(user)), next.Name));
		}
	}
}
