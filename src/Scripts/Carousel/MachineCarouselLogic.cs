using System.Linq;
using UnityEngine;

/// <summary>
/// A carousel banner for a machine of the lobby: pressing it opens the machine, or shows its locked card.
/// </summary>
public class MachineCarouselLogic : MonoBehaviour
{
	public string machineName;
	public string friendlyName;
	public tk2dTextMesh NameText;

	private void Start()
	{
		if (NameText != null && !string.IsNullOrEmpty(friendlyName))
		{
			NameText.text = friendlyName;
			NameText.Commit();
		}

		tk2dUIItem button = GetComponent<tk2dUIItem>();
		if (button != null)
		{
			button.OnClick += OnClick;
		}
	}

	private void OnClick()
	{
		LobbyCard card = Util.FindAllLobbyCards().FirstOrDefault(c => c.MachineName == machineName);
		LobbyBaseBehaviour lobby = FindObjectOfType<LobbyBaseBehaviour>();
		if (card == null || card.Bundle == null || lobby == null)
		{
			return;
		}

		if (card.CanShowLock())
		{
			if (card.CenterOn != null)
			{
				card.CenterOn(card.transform);
			}
			return;
		}

		lobby.TransitionToSlot(card.Bundle, card);
	}
}
