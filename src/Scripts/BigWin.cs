/*
 * Plays a timed win banner: FireBigWin grows the object from zero to its scene scale with an
 * overshoot, then starts the music, raises both events and calls the caller's action, holds,
 * shrinks to zero and ends in CancelBigWin, which kills the sequence, restores the scale and hides
 * the object.
 */
using System;
using UnityEngine;
using Engine;
using Holoville.HOTween;

/// <summary>
/// The board's big-win banner: pops in with its title, shakes the screen and plays its music when it hits,
/// holds for the given time and pops out.
/// </summary>
public class BigWin : MonoBehaviour
{
	private const float PopSeconds = 0.3f;

	public tk2dTextMesh Title;
	public AudioClip Music;

	public event Action OnShakeScreen;
	public event Action<float> OnMusicPlayed;

	private Sequence BigWinSequence { get; set; }
	private Vector3 ShownScale { get; set; }

	private void Awake()
	{
		// Captured once, before any tween zeroes it; each pop-in grows to this scale and each
		// cancel restores it.
		ShownScale = transform.localScale;
	}

	public void FireBigWin(float time, BigWinType type, Action actionOnHit)
	{
		CancelBigWin();
		gameObject.SetActive(true);

		if (Title != null)
		{
			Title.text = GetTitle(type);
			Title.Commit();
		}

		transform.localScale = Vector3.zero;

		BigWinSequence = new Sequence();
		BigWinSequence.Append(HOTween.To(transform, PopSeconds, new TweenParms().Prop("localScale", ShownScale).Ease(EaseType.EaseOutBack)));
		BigWinSequence.AppendCallback(() =>
		{
			if (Music != null)
			{
				SlotsAudioManager.Instance.Play(Music, 1f, 0f, time);
				if (OnMusicPlayed != null)
				{
					OnMusicPlayed(time);
				}
			}

			if (OnShakeScreen != null)
			{
				OnShakeScreen();
			}

			if (actionOnHit != null)
			{
				actionOnHit();
			}
		});
		// The hold leaves room for both pops, so the banner lasts about time seconds: time 3 gives
		// 0.3 + 2.4 + 0.3, and any time under 0.6 holds for zero.
		BigWinSequence.AppendInterval(Mathf.Max(0f, time - 2 * PopSeconds));
		BigWinSequence.Append(HOTween.To(transform, PopSeconds, new TweenParms().Prop("localScale", Vector3.zero)));
		BigWinSequence.AppendCallback(CancelBigWin);
		BigWinSequence.Play();
	}

	public void CancelBigWin()
	{
		if (BigWinSequence != null)
		{
			BigWinSequence.Kill();
			BigWinSequence = null;
			transform.localScale = ShownScale;
		}

		gameObject.SetActive(false);
	}

	private static string GetTitle(BigWinType type)
	{
		switch (type)
		{
			case BigWinType.FiveOfAKind:
				return "FIVE OF A KIND";
			case BigWinType.MegaWin:
				return "MEGA WIN";
			case BigWinType.EpicWin:
				return "EPIC WIN";
			default:
				return "BIG WIN";
		}
	}
}
