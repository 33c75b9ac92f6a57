using System;
using UnityEngine;

/// <summary>
/// The lobby's Facebook gifts: tells the machine HUD when a collected gift credited the player.
/// </summary>
public class FacebookLobbyLogic : MonoBehaviour
{
	public event Action OnCreditGrant;

	private void Start()
	{
		foreach (FBGiftCell cell in GetComponentsInChildren<FBGiftCell>(true))
		{
			cell.OnCollected += Cell_OnCollected;
		}
	}

	private void Cell_OnCollected(FBGiftCell cell)
	{
		UserManager.Instance.Save(true);
		if (OnCreditGrant != null)
		{
			OnCreditGrant();
		}
	}
}
