/*
 * Drives one group's row of tk2d item sprites by index. Lock, Complete, SetText and OnClick set a
 * slot's background sprite, its child text and icon, or its click handler, and ignore indices past
 * the end of Items. ShowCompleted swaps the in-progress view for the completed one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AchievementGroupUI : MonoBehaviour 
{
	public GameObject CompletedUI;
	public GameObject InProgressUI;
	public List<tk2dSprite> Items;

	void Start()
	{
		
	}

	void Update()
	{
		
	}

	public void ShowCompleted()
	{
		InProgressUI.SetActive(false);
		CompletedUI.SetActive(true);
	}

	private static T GetChild<T>(GameObject parent) 
		where T : MonoBehaviour
	{
		// GetComponentsInChildren includes the parent's own components, so they are skipped;
		// inactive children are included, so a hidden text or icon can be found and shown again.
		return parent.GetComponentsInChildren<T>(true)
			.FirstOrDefault(s => s.gameObject != parent);
	}

	public void Lock(int index)
	{
		if (index >= Items.Count)
		{
			return;
		}

		var s = Items[index];
		s.SetSprite("achievement_task_locked");
		GetChild<tk2dTextMesh>(s.gameObject).gameObject.SetActive(false);

		// The item is itself a tk2dSprite, so skipping the parent returns the icon child instead.
		var lockIcon = GetChild<tk2dSprite>(Items[index].gameObject);
		if (lockIcon != null)
		{
			lockIcon.gameObject.SetActive(false);
		}
	}

	public void Complete(int index, bool isComplete)
	{
		if (index >= Items.Count)
		{
			return;
		}

		var s = Items[index];
		if (isComplete)
		{
			s.SetSprite("achievement_task_finished");
		}
		else
		{
			s.SetSprite("achievement_task_active");
		}
		GetChild<tk2dTextMesh>(s.gameObject).gameObject.SetActive(true);
	}

	public void SetText(int index, string text, string image = null)
	{
		if (index >= Items.Count)
		{
			return;
		}
		
		var t = GetChild<tk2dTextMesh>(Items[index].gameObject);
		if (t != null)
		{
			t.text = text;
            t.Commit();
		}

		var s = GetChild<tk2dSprite>(Items[index].gameObject);
		if (s != null)
		{
			if (string.IsNullOrEmpty(image))
			{
				s.gameObject.SetActive(false);
			}
			else
			{
				s.gameObject.SetActive(true);
				s.SetSprite(image);
			}
		}
	}

	public void OnClick(int index, System.Action callback)
	{
		if (index >= Items.Count)
		{
			return;
		}

		var item = Items[index].gameObject.GetComponent<tk2dUIItem>();
		if (item != null)
		{
            // Clears existing handlers first so that rebuilding the dialog replaces the callback
            // instead of adding another.
            item.ClearEvents();
			item.OnClick += callback;
		}
	}

}
