using UnityEngine;

/// <summary>
/// The newer challenge toaster: the challenge name and how far its progress is toward the goal.
/// </summary>
public class ChallengeToasterViewV2 : ToasterView
{
	public tk2dSlicedSprite ProgressBar;
	public tk2dSlicedSprite ProgressBackground;
	public tk2dTextMesh PercentText;

	public void InitToaster(Challenge challenge, double currentProgress)
	{
		double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, challenge);
		float fraction = goal > 0 ? Mathf.Clamp01((float)(currentProgress / goal)) : 1f;

		if (TitleText != null)
		{
			TitleText.text = challenge.ChallengeName;
			TitleText.Commit();
		}

		if (PercentText != null)
		{
			PercentText.text = string.Format("{0:0}%", fraction * 100f);
			PercentText.Commit();
		}

		if (ProgressBar != null && ProgressBackground != null)
		{
			ProgressBar.dimensions = new Vector2(ProgressBackground.dimensions.x * fraction, ProgressBar.dimensions.y);
		}
	}
}
