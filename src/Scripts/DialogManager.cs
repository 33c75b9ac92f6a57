using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates dialogs from their prefabs and shows them one at a time: a queued dialog opens when every
/// open dialog has closed, unless it jumps the queue and opens on top of the current ones.
/// </summary>
public class DialogManager
{
	private readonly UILogic UI;
	private readonly List<DialogView> Current = new List<DialogView>();
	private readonly List<DialogView> Queued = new List<DialogView>();

	public DialogManager(UILogic ui)
	{
		UI = ui;
	}

	/// <summary>
	/// Instantiates the dialog prefab of that name under the dialog layer. It is shown as created;
	/// Queue decides when it opens.
	/// </summary>
	public T CreateDialog<T>(string prefabName) where T : DialogView
	{
		T prefab = Resources.Load<T>(prefabName);
		if (prefab == null)
		{
			Debug.LogError("DialogManager: no dialog prefab " + prefabName);
			return null;
		}

		T dialog = Object.Instantiate(prefab);
		if (UI != null && UI.DialogLayer != null)
		{
			dialog.transform.SetParent(UI.DialogLayer.transform, false);
		}

		dialog.Manager = this;
		return dialog;
	}

	public T CreateAndQueueDialog<T>(string prefabName, bool jumpQueue = false) where T : DialogView
	{
		T dialog = CreateDialog<T>(prefabName);
		if (dialog != null)
		{
			Queue(dialog, jumpQueue);
		}

		return dialog;
	}

	public void Queue(DialogView dialog, bool jumpQueue = false)
	{
		if (dialog == null || Current.Contains(dialog) || Queued.Contains(dialog))
		{
			return;
		}

		dialog.Manager = this;

		if (jumpQueue || Current.Count == 0)
		{
			Open(dialog);
		}
		else
		{
			dialog.gameObject.SetActive(false);
			Queued.Add(dialog);
		}
	}

	public List<DialogView> GetCurrentDialogs()
	{
		return new List<DialogView>(Current);
	}

	public List<DialogView> GetQueuedDialogs()
	{
		return new List<DialogView>(Queued);
	}

	/// <summary>
	/// Closes the queued dialogs, then the open ones, raising their close events.
	/// </summary>
	public void CloseAllDialogs()
	{
		foreach (DialogView dialog in GetQueuedDialogs())
		{
			dialog.Close();
		}

		foreach (DialogView dialog in GetCurrentDialogs())
		{
			dialog.Close();
		}
	}

	/// <summary>
	/// Drops every dialog before a scene change, without their close events: the scene they belong to goes away.
	/// </summary>
	public void CloseForTransition()
	{
		foreach (DialogView dialog in Current)
		{
			dialog.Manager = null;
			Object.Destroy(dialog.gameObject);
		}

		foreach (DialogView dialog in Queued)
		{
			dialog.Manager = null;
			Object.Destroy(dialog.gameObject);
		}

		bool hadOpenDialogs = Current.Count > 0;
		Current.Clear();
		Queued.Clear();

		if (hadOpenDialogs && UI != null)
		{
			UI.HideModalBG();
		}
	}

	internal void OnClosed(DialogView dialog)
	{
		bool wasOpen = Current.Remove(dialog);
		Queued.Remove(dialog);
		Object.Destroy(dialog.gameObject);

		if (!wasOpen || Current.Count > 0)
		{
			return;
		}

		if (Queued.Count > 0)
		{
			DialogView next = Queued[0];
			Queued.RemoveAt(0);
			Open(next);
		}
		else if (UI != null)
		{
			UI.HideModalBG();
		}
	}

	// The dialog opens on the next frame: callers queue a dialog and then Init it (CreateAndQueueDialog + Init),
	// and Open starts what reads that data (timers, lists).
	private void Open(DialogView dialog)
	{
		Current.Add(dialog);
		if (UI != null)
		{
			UI.ShowModalBG();
		}

		UnityRunner.Instance.QueueAction(() =>
		{
			if (dialog != null && Current.Contains(dialog))
			{
				dialog.Open();
			}
		});
	}
}
