/*
 * On Start, shows the rocket card button only if the feature is enabled, and makes a click open
 * the album.
 */
using UnityEngine;

public class RocketCardLobbyLogic : MonoBehaviour
{
  public tk2dUIItem RocketCardButton;

  private void Start()
  {
    if (RocketCardButton != null)
    {
      RocketCardButton.gameObject.SetActive(RocketCardManager.Instance.IsFeatureEnabled());
      RocketCardButton.OnClick += () =>
      {
        RocketCardManager.Instance.ShowAlbum();
      };
    }
  }
}
