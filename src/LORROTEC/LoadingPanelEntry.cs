using UnityEngine;

/// <summary>
/// One row of the help panel: an image and its text.
/// </summary>
public class LoadingPanelEntry : MonoBehaviour
{
	public tk2dTextMesh Text;
	public tk2dClippedSprite Sprite;
}
