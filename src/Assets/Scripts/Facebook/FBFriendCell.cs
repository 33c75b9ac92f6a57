using System;
using UnityEngine;

/// <summary>
/// A friend in the gift-sending list: name, a selection checkbox and a button sending this friend a gift.
/// </summary>
public class FBFriendCell : MonoBehaviour
{
	public tk2dTextMesh NameText;
	public tk2dUIToggleButton Checkbox;
	public tk2dUIItem SendButton;
	public GameObject SuggestedTag;

	private Action m_onSend;

	public FBUser User { get; private set; }

	private void Start()
	{
		if (SendButton != null)
		{
			SendButton.OnClick += SendButton_OnClick;
		}
	}

	/// <param name="suggested">The friend does not play yet: the gift is an invitation.</param>
	public void Populate(FBUser friend, Action onSend, bool suggested)
	{
		User = friend;
		m_onSend = onSend;
		if (NameText != null)
		{
			NameText.text = friend.Name;
			NameText.Commit();
		}
		if (SuggestedTag != null)
		{
			SuggestedTag.SetActive(suggested);
		}
		bool pending = UserManager.Instance.User.PendingGiftSends.ContainsKey(friend.Id);
		if (SendButton != null)
		{
			SendButton.gameObject.SetActive(!pending);
		}
	}

	private void SendButton_OnClick()
	{
		if (m_onSend != null)
		{
			SendButton.gameObject.SetActive(false);
			m_onSend();
		}
	}
}
