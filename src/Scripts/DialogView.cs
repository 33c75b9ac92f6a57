using System;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Base of every dialog prefab. The DialogManager opens it when its turn in the queue comes;
/// Close ends it, raises OnDialogClosed and lets the manager open the next dialog.
/// </summary>
public class DialogView : MonoBehaviour
{
	private const float AnimateInSeconds = 0.3f;

	/// <summary>
	/// A blocking dialog stops autospin while it is shown.
	/// </summary>
	public bool blockingDialog;

	/// <summary>
	/// Scale the dialog in when it opens.
	/// </summary>
	public bool animateIn = true;

	public event Action OnDialogClosed;

	internal DialogManager Manager { get; set; }

	private bool IsClosed { get; set; }

	public virtual void Open()
	{
		gameObject.SetActive(true);

		if (animateIn)
		{
			Vector3 targetScale = transform.localScale;
			transform.localScale = Vector3.zero;
			HOTween.To(transform, AnimateInSeconds, new TweenParms().Prop("localScale", targetScale).Ease(EaseType.EaseOutBack));
		}
	}

	public virtual void Close()
	{
		if (IsClosed)
		{
			return;
		}

		IsClosed = true;
		HOTween.Kill(transform);

		if (OnDialogClosed != null)
		{
			OnDialogClosed();
		}

		if (Manager != null)
		{
			Manager.OnClosed(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
