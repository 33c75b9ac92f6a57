using UnityEngine;

/// <summary>
/// One tab (or radio button) of a TabSet: a clickable item and the art shown while it is selected.
/// </summary>
public class Tab : MonoBehaviour
{
	public tk2dUIItem Button;
	public GameObject SelectedArt;

	public void SetSelected(bool selected)
	{
		if (SelectedArt != null)
		{
			SelectedArt.SetActive(selected);
		}
	}
}
