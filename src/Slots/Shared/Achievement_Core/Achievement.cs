/*
 * Treats the sub-quests as an ordered chain whose first uncollected quest is the current one.
 * Update advances that quest for a user and raises OnQuestComplete on completion, or
 * OnQuestProgress once when the quest first passes halfway. UpdateSortValue ranks achievements by
 * the current quest's progress.
 */
using Engine;
using System;
using System.Collections.Generic;

public class Achievement
{
	public event Action<Achievement> OnQuestComplete;
    public event Action<Achievement> OnQuestProgress;
	
	public string Set { get; set; }
	public List<Quest> SubQuests { get; set; }
	public double SortOrder { get; set; }
	public bool Above50 { get; set; }
	
	public Quest CurrentQuest(User user)
	{
		Quest q = null;
		for (int i = 0; i < SubQuests.Count; i++)
		{
			var subQuest = SubQuests[i];
			if (!subQuest.IsCollected(user))
			{
				q = subQuest;
				break;
			}
		}
		return q;
	}

	public bool IsComplete(User user)
	{
		foreach (var subQuest in SubQuests)
		{
			if (!subQuest.IsCollected(user))
			{
				return false;
			}
		}
		
		return true;
	}
	
	public void Update(User user)
	{
        bool above50;
		var q = CurrentQuest(user);
		if (q != null)
		{
			if (q.Update(user, out above50))
			{
				if (OnQuestComplete != null)
				{
					OnQuestComplete(this);
				}	
				// Cleared so the next quest in the chain can raise its own halfway event.
				Above50 = false;
			}
			else if (above50 && !Above50)
			{
				//50% text animation
				Above50 = true;
                // For all-or-nothing quests Above50 is still set, but no progress event fires.
                if(!q.AllOrNothing)
                {
                    if (OnQuestProgress != null)
                    {
                        OnQuestProgress(this);
                    }
                }
			}
		}
	}
	
	public void UpdateSortValue(User user)
	{
		//highest percentage first
		var q = CurrentQuest(user);
		if (q != null)
		{
			double percentage = user.GetResource(q.TrackedResource).Count / (double)q.ResourceTarget;
			// Values run from 2000 at no progress to 1000 at full progress. For example, 30 of 40
			// gives 0.75 and so 1250. With every quest collected the value is 10000.
			SortOrder = (1.0 - percentage) * 1000 + 1000;
		}
		else
		{
			SortOrder = 1000 * 10;
		}
	}
}
