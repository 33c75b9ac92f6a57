using UnityEngine;

// Scene object "ChallengeConfigTracker": a debug text showing where the cross-version challenge config came from.
public class ChallengeConfigTracker : MonoBehaviour
{
	public tk2dTextMesh Text;

	public void updateText()
	{
		Text.text = "Challenges: " + ChallengeManager.CROSS_VERSION_CONFIG_LOADED_FROM + " v" + ChallengeManager.CROSS_VERSION_CONFIG_VERSION;
		Text.Commit();
	}
}
