using System;
using UnityEngine;

/// <summary>
/// A gift received from a Facebook friend: who sent it, what it is worth, and a button that collects it.
/// </summary>
public class FBGiftCell : MonoBehaviour
{
	public tk2dTextMesh NameText;
	public tk2dTextMesh Reward;
	public tk2dUIItem CollectButton;
	public string GiftId = "BasicGift";

	private FBRequest m_request;

	public event Action<FBGiftCell> OnCollected;

	private void Start()
	{
		if (CollectButton != null)
		{
			CollectButton.OnClick += CollectButton_OnClick;
		}
	}

	public virtual void Populate(FBRequest request, FBUser friend)
	{
		m_request = request;
		if (NameText != null && friend != null)
		{
			NameText.text = friend.Name;
			NameText.Commit();
		}
		if (Reward != null)
		{
			Reward.text = "+" + Util.CreditFormat(UserManager.Instance.User.LastBundleConfig.GetGift(GiftId).Count, false, false, Util.DecimalFormat.NoDecimals);
			Reward.Commit();
		}
	}

	private void CollectButton_OnClick()
	{
		if (m_request == null)
		{
			return;
		}
		CollectButton.enabled = false;
		UserManager.Instance.RedeemRequest(m_request.Id, GiftId, () =>
		{
			if (OnCollected != null)
			{
				OnCollected(this);
			}
			Destroy(gameObject);
		});
	}
}
