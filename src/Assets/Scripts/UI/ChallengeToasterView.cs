/*
 * Sets up the challenge toaster and animates its bar. InitBar gets the goal for the current user
 * from ChallengeManager, puts it into the title and the "current / goal" text, and sets the bar to
 * the previous fraction. It then tweens ProgressFraction to the current fraction after the
 * toaster's animation delay. The ProgressFraction setter resizes the bar, which is why HOTween
 * drives that property.
 */
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Toaster shown when a challenge passes a progress milestone: its title and a bar growing from the
/// previous to the current progress toward the goal.
/// </summary>
public class ChallengeToasterView : ToasterView
{
	private const float BarSeconds = 1f;

	public tk2dSlicedSprite ProgressBar;
	public tk2dSlicedSprite ProgressBackground;
	public tk2dTextMesh ProgressText;

	private float progressFraction;

	public float ProgressFraction
	{
		get { return progressFraction; }
		set
		{
			progressFraction = value;
			if (ProgressBar != null && ProgressBackground != null)
			{
				ProgressBar.dimensions = new Vector2(ProgressBackground.dimensions.x * progressFraction, ProgressBar.dimensions.y);
			}
		}
	}

	public void InitBar(Challenge challenge, double prevProgress, double currentProgress)
	{
		double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, challenge);

		if (TitleText != null)
		{
			// challenge.Title is a format string whose {0} receives the goal.
			TitleText.text = string.Format(challenge.Title, goal);
			TitleText.Commit();
		}

		if (ProgressText != null)
		{
			ProgressText.text = string.Format("{0:n0} / {1:n0}", currentProgress, goal);
			ProgressText.Commit();
		}

		ProgressFraction = Fraction(prevProgress, goal);
		// The property name string must match ProgressFraction exactly. The delay is
		// Config.AnimationTime, or 0 without a Config.
		HOTween.To(this, BarSeconds, new TweenParms().Prop("ProgressFraction", Fraction(currentProgress, goal)).Delay(Config != null ? Config.AnimationTime : 0f));
	}

	private static float Fraction(double progress, double goal)
	{
		// The result is clamped so 150 / 100 gives 1 and 30 / 120 gives 0.25. A goal of 0 or less
		// shows a full bar.
		return goal > 0 ? Mathf.Clamp01((float)(progress / goal)) : 1f;
	}
}
