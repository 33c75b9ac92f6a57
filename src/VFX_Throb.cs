using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Makes its object throb: the scale grows and shrinks in a loop while the object is active.
/// </summary>
public class VFX_Throb : MonoBehaviour
{
	public float ThrobScale = 1.1f;
	public float ThrobDuration = 0.5f;

	private Vector3 originalScale;
	private Tweener throbTween;

	private void Awake()
	{
		originalScale = transform.localScale;
	}

	private void OnEnable()
	{
		transform.localScale = originalScale;
		throbTween = HOTween.To(transform, ThrobDuration, new TweenParms()
			.Prop("localScale", originalScale * ThrobScale)
			.Ease(EaseType.EaseInOutSine)
			.Loops(-1, LoopType.Yoyo));
	}

	private void OnDisable()
	{
		if (throbTween != null)
		{
			throbTween.Kill();
			throbTween = null;
		}

		transform.localScale = originalScale;
	}
}
