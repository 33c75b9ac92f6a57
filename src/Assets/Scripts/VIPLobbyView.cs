using Engine;
using UnityEngine;

/// <summary>
/// The VIP card in the lobby: the player's tier and points; pressing it opens the VIP member card.
/// </summary>
public class VIPLobbyView : MonoBehaviour
{
	public tk2dUIItem VIPCardButton;
	public tk2dSprite TierIcon;
	public tk2dTextMesh TierNameText;
	public tk2dTextMesh PointsText;

	/// <summary>
	/// <paramref name="clickable"/>: the card button opens the member card (the lobby wires it).
	/// </summary>
	public void Initialize(bool clickable)
	{
		if (VIPCardButton != null)
		{
			VIPCardButton.enabled = clickable;
		}
		UpdateVIPCard(VIPUserEx.CalculateVIPTier(UserManager.Instance.User));
	}

	public void ShowVIPMemberCard()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		if (ui == null)
		{
			return;
		}
		Vector3 from = VIPCardButton != null ? VIPCardButton.transform.position : transform.position;
		ui.ShowVIPMemberDialog(false, from, "lobby", VIPMemberDialog.AnimationType.ZoomFromPoint);
	}

	public void UpdateVIPCard(int tierIndex)
	{
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		if (config == null || config.Tiers == null || tierIndex < 0 || tierIndex >= config.Tiers.Length)
		{
			return;
		}
		VIPTier tier = config.Tiers[tierIndex];
		if (TierIcon != null)
		{
			TierIcon.gameObject.SetActive(tier.Name != VIPUserEx.VIPLevelNone);
			if (tier.Name != VIPUserEx.VIPLevelNone)
			{
				TierIcon.SetSprite(tier.Name);
			}
		}
		if (TierNameText != null)
		{
			TierNameText.text = tier.Name.ToUpper();
			TierNameText.Commit();
		}
		if (PointsText != null)
		{
			PointsText.text = string.Format("{0:n0}", VIPUserEx.GetVIPPoints(UserManager.Instance.User));
			PointsText.Commit();
		}
	}
}
