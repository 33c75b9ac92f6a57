using UnityEngine;

// Scene object "GameConfigTracker": a debug text showing what is known about the game config file.
public class GameConfigTracker : MonoBehaviour
{
	public tk2dTextMesh Text;

	public void addExtraInfo(string info)
	{
		Text.text = string.IsNullOrEmpty(Text.text) ? info : Text.text + "\n" + info;
		Text.Commit();
	}
}
