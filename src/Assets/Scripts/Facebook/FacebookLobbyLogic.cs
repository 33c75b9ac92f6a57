using System;
using UnityEngine;

/// <summary>
/// The lobby's Facebook gifts: tells the machine HUD when a collected gift credited the player.
/// </summary>
public class FacebookLobbyLogic : MonoBehaviour
{
	public event Action OnCreditGrant;
}
