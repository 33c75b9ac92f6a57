using System;
using UnityEngine;
using Holoville.HOTween;
using Assets.Payments;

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

	/// <summary>
	/// Buys the package through the PurchaseExecutor dialog; when the purchase succeeds this dialog closes and
	/// onSuccess runs.
	/// </summary>
	protected void Buy(PurchasePackage package, string source, string detail, Action onSuccess)
	{
		UILogic ui = FindObjectOfType<UILogic>();
		if (ui == null || package == null)
		{
			return;
		}

		PurchaseExecutor executor = ui.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");
		if (executor == null)
		{
			return;
		}
		executor.OnSuccess += () =>
		{
			Close();
			if (onSuccess != null)
			{
				onSuccess();
			}
		};
		executor.Init(package, source, detail);
		ui.DialogManager.Queue(executor, true);
	}

	protected static void SetText(tk2dTextMesh text, string value)
	{
		if (text != null)
		{
			text.text = value;
			text.Commit();
		}
	}
}
