/*
 * Fills the dialog with an achievement's text, reward and the user's progress, capped at the
 * required count, shown as "n / count" and as a clipped fill bar; the Okay button runs OnClose
 * once, then closes.
 */
using UnityEngine;

public class AchievementInfoDialog : DialogView
{
	public tk2dTextMesh ProgressText;
	public tk2dClippedSprite ProgressFill;
	public tk2dTextMesh Title;
	public tk2dTextMesh Description;
	public tk2dTextMesh CreditReward;
	public tk2dUIItem OkayButton;

	public System.Action OnClose;

	void Start()
	{
		if((OkayButton != null))
			OkayButton.OnClick += OkayButton_OnClick;
	}

	void OkayButton_OnClick ()
	{
		if((OnClose != null))
			OnClose();
		
		// Cleared so a later click does not run the same callback again.
		OnClose = null;

		Close();
	}

	public void Build(Engine.Config.Achievement achievement, Engine.User user)
	{
		if(achievement == null)
			return;

		Title.text = achievement.Title;
		Description.text = achievement.Description;
		CreditReward.text = achievement.CreditReward.ToString();

		string resourceKey = achievement.GetResourceKey();

		int userCount = (int)user.GetResource(resourceKey).Count;
		int count = achievement.Count;

		// A stored completion key counts as full progress, whatever the resource count says.
		if(user.Resources.ContainsKey(achievement.GetCompletionKey()))
			userCount = count;

		if(userCount > count)
			userCount = count;

		ProgressText.text = string.Format("{0} / {1}", userCount, count);

		float progress = ((float)userCount / (float)count);

		if((ProgressFill != null))
		{
			Rect r = ProgressFill.ClipRect;
			// Width is the progress fraction, so 3 of 10 clips the fill to 0.3.
			r.width = progress;
			ProgressFill.ClipRect = r;
		}
	}
}
