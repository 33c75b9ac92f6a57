using UnityEngine;

/// <summary>
/// A button prefab whose label (a text mesh under Content) and background sprite dialogs change.
/// </summary>
public class GenericButton : MonoBehaviour
{
	public GameObject Content;
	public tk2dSlicedSprite Background;

	public string BackgroundId { get; private set; }

	public string ButtonText
	{
		set { SetText(value); }
	}

	public void SetText(string text)
	{
		tk2dTextMesh label = Content.GetComponentInChildren<tk2dTextMesh>();
		label.text = text;
		label.Commit();
	}

	public void SetBackground(string spriteName)
	{
		BackgroundId = spriteName;
		Background.SetSprite(spriteName);
	}
}
