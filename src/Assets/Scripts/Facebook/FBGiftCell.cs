using UnityEngine;

/// <summary>
/// A gift received from a Facebook friend: what it is worth.
/// </summary>
public class FBGiftCell : MonoBehaviour
{
	public tk2dTextMesh Reward;

	public virtual void Populate(FBRequest request, FBUser friend)
	{
	}
}
