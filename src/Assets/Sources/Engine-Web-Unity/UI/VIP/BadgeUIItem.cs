/*
 * Fills one badge cell from a ChallengeData. It tilts and loads the badge icon, then shows either
 * the completion date, "Failed", or a progress bar with a dimmed icon for a challenge still in
 * progress. Button clicks are re-raised through OnClick.
 */
using Engine;
using UnityEngine;
using System;
using System.Linq;

public class BadgeUIItem : MonoBehaviour
{
	public tk2dSprite Icon;
	public tk2dTextMesh FinishedDateText;
	public LoadingBar ProgressBar;
	public tk2dUIItem Button;

	public event System.Action OnClick;

	private ChallengeData ChallengeDataObj;

	private void Awake()
	{
		Button.OnClick += Button_OnClick;
	}

	private void Start()
	{
	}

	/// <summary>
	/// Tilts cycle by index modulo 8, so index 9 gets 0.4 degrees, the same as index 1.
	/// </summary>
	private float[] badgeAngles = new float[] {-2.3f, 0.4f, -3.1f, 1.2f, 2.5f, -3.1f, 1.5f,-1.9f};
	public void Init(ChallengeData data, int index)
	{
		ChallengeDataObj = data;

		if (ChallengeDataObj.Badge != null)
		{
			var rotation = badgeAngles[index % badgeAngles.Length];

			Icon.gameObject.transform.localRotation = Quaternion.Euler(0, 0, rotation);

			ChallengeManager.Instance.DisplayChallengeImage(ChallengeDataObj.Badge, Icon);
		}

		// Both elements are hidden first, so at most the one chosen by the branch below is
		// visible.
		ProgressBar.gameObject.SetActive(false);
		FinishedDateText.gameObject.SetActive(false);

		if (data.Completed)
		{
			FinishedDateText.gameObject.SetActive(true);
			// In this format string, '/' is the culture's date separator.
			FinishedDateText.text = data.CompletedTime.ToString("MM/dd/yy");
		}
        else if(data.Failed)
        {
			FinishedDateText.gameObject.SetActive(true);
			FinishedDateText.text = "Failed";
		}
        else
        {
			// Finds the matching challenge definition by Key and uses the first one. If none
			// matches, no progress bar is shown and the icon keeps full opacity.
			var challenges = ChallengeManager.Instance.GetChallenges().Where(ch => ch.Key == data.Key).ToList();

			if (challenges.Count > 0)
			{
				var challenge = challenges[0];

				double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, challenge);
				double count = data.Progress;

				ProgressBar.gameObject.SetActive(true);
				ProgressBar.Text = count + " / " + goal;
				// For example, progress 3 against a goal of 10 gives 0.3. A goal of 0 makes the
				// double division produce infinity or NaN instead of throwing.
				ProgressBar.Value = (float)(count / goal);

				// An alpha of 71/255 (about 0.28) fades the icon of an unfinished challenge.
				Icon.color = new Color(1, 1, 1, 71f/255);
			}
		}
	}

	private void Button_OnClick()
	{
		if (OnClick != null)
		{
			OnClick();
		}
	}
}
