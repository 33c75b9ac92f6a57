/*
 * Fills the achievements screen. It shows three resource counts, then walks the groups in order,
 * matching each group to the config achievements whose Group equals its 1-based position. Each
 * item slot is either locked or filled with title, icon, completion state and an info click. A
 * group is unlocked only when every earlier group was fully completed. Finally, an attached
 * AudioSource's volume follows the user's music mute setting.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Engine;


public class AchievementDialog : MonoBehaviour
{
	public List<AchievementGroupUI> Groups;
    public tk2dUIItem PlayButton;
    public tk2dUIItem RulesButton;
    public tk2dUIItem LobbyButton;
    public tk2dTextMesh WaterText;
    public tk2dTextMesh FireText;
    public tk2dTextMesh LightningText;
    public tk2dUIItem LockedDialogButton;
    public Action<Engine.Config.Achievement> OnInfoClick;
	public Action OnLockedClick;
	
	void Start()
	{
        
	}

    public void ShowLockedDialog(string text)
    {
        UILogic logic = (UILogic) FindObjectOfType(typeof(UILogic));
        logic.ShowGenericDialog("LOCKED", text, null, false, true);
    }
	
	public void Build(User user, GameConfig config)
	{
        var water = user.GetResource("Water");
        var waterText = WaterText;
        waterText.text = water.Count.ToString();

		var fire = user.GetResource("Fire");
        var fireText = FireText;
        fireText.text = fire.Count.ToString();

		var lightning = user.GetResource("Lightning");
        var lightningText = LightningText;
        lightningText.text = lightning.Count.ToString();

        // Carried across groups: once any group is not fully complete, every item in every later
        // group is locked.
        bool prevAchievementCompleted = true;

		for (int i = 0; i < Groups.Count; i++)
		{
			var group = Groups[i];
            int groupId = i + 1;
            var achievements = config.Achievements.Where(a => a.Group == groupId).ToArray();
			
            int groupCompleteCount = 0;

            var shownAchievements = GameConfig.Instance.GetActiveAchievements(user, groupId);
            for (int j = 0; j < group.Items.Count; j++)
            {
                // Slots beyond the group's configured achievements are locked.
                var achievement = j < achievements.Length ? achievements[j] : null;
				if (achievement == null || !prevAchievementCompleted)
                {
                    group.Lock(j);
                    group.OnClick(j, new Action(() =>
                    {
                        if (OnLockedClick != null)
                        {
                            OnLockedClick.Invoke();
                        }
                    }));
                }
                else
                {
                    group.SetText(j, achievement.Title, achievement.Icon);
                    // Completion means the completion key is present in the user's resources,
                    // whatever its count.
                    bool complete = user.Resources.ContainsKey(achievement.GetCompletionKey());
                    group.Complete(j, complete);
                    if (complete) 
                    	groupCompleteCount++;
                    // The achievement variable is declared inside the loop, so each closure keeps
                    // its own achievement.
                    group.OnClick(j, new Action(() =>
                    {
                        if (OnInfoClick != null)
                        {
                            OnInfoClick.Invoke(achievement);
                        }
                    }));
                }
            }
            
            // A group with no achievements, or for example with 3 of 4 complete, counts as
            // unfinished and locks all later groups.
            if (groupCompleteCount == achievements.Length && achievements.Length > 0)
            {
                group.ShowCompleted();
            }
            else
            {
            	prevAchievementCompleted = false;
            }
		}

        AudioSource audioSource = this.GetComponent<AudioSource>();

        if (audioSource != null)
        {
            if (UserManager.Instance.User.MuteMusic)
            {
                audioSource.volume = 0;
            }
            else
            {
                audioSource.volume = 1;
            }
        }
	}
}
