using Engine;
using UnityEngine;

/// <summary>
/// The lobby's display of the missions' secondary resource (the ResourceConfig resource, e.g. energy).
/// </summary>
public class LobbyMissionLogic : MonoBehaviour
{
	public tk2dTextMesh SecondaryResource;

	private void Start()
	{
		UpdateSecondaryResource();
	}

	public void UpdateSecondaryResource()
	{
		ResourceConfig config = PlatformConstants.GetConfig<ResourceConfig>();
		if (SecondaryResource == null || config == null)
		{
			return;
		}
		SecondaryResource.text = Util.CreditFormat(UserManager.Instance.User.GetResource(config.ResourceName).Count, false, false, Util.DecimalFormat.NoDecimals);
		SecondaryResource.Commit();
	}
}
