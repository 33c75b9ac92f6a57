/*
 * Flips a card face up or face down and sets its value and suit sprites. An animated flip runs one
 * HOTween sequence: it lifts the card 5 units down the z axis while rotating it, swaps assets,
 * drops it back and then runs the caller's callback. An instant flip sets the rotation and assets
 * directly and calls back at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// basic playing card operations
public class SimplePlayingCard : MonoBehaviour
{
	/// <summary>
	/// Every non-null sprite in each list gets the same sprite name in SetCard.
	/// </summary>
	public List<tk2dBaseSprite> Values;
	public List<tk2dBaseSprite> Suits;

	public bool FaceUp = true;

	/// <summary>
	/// Face up is 0 degrees of y rotation and face down is 180. In the animated path the drop back
	/// lasts speed * 0.01, so with the default 0.7 it takes 0.007 seconds.
	/// </summary>
	public void FlipTo(bool faceup, Action callback, bool instant = false, float speed = 0.7f)
	{
		if (!instant)
		{
			//store the original z posn in order to make a nice "pop" as we flip
			float zPos = transform.position.z;
			Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence();

			//spring up
			seq.Insert(0f, Holoville.HOTween.HOTween.To(this.transform, speed,
				new Holoville.HOTween.TweenParms()
				.Prop("position", new Vector3(transform.position.x, transform.position.y, zPos - 5.0f))
				.Ease(Holoville.HOTween.EaseType.EaseInOutCubic)));
			seq.Insert(0f, Holoville.HOTween.HOTween.To(this.transform, speed,
				new Holoville.HOTween.TweenParms()
				.Prop("localRotation", new Vector3(0.0f, faceup ? 0 : 180, 0.0f))
				.Ease(Holoville.HOTween.EaseType.EaseInOutCubic)));

			// This runs after both opening tweens end, which is when the card is edge-on at the
			// top of the lift.
			seq.AppendCallback(() => { ToggleAssets(faceup);});

			//..and spring back down with a nice "click"
			seq.Append(Holoville.HOTween.HOTween.To(this.transform, speed * 0.01f,
				new Holoville.HOTween.TweenParms()
				.Prop("position", new Vector3(transform.position.x, transform.position.y, zPos))
				.Ease(Holoville.HOTween.EaseType.Linear)));

			//Run User callback
			seq.AppendCallback(
				() =>
				{
					if (callback != null) callback.Invoke();
				});

			seq.Play();
			SlotsAudioManager.Instance.PlaySound("CardFlip", SlotLoader.LatestMachine);

		}
		else
		{
			transform.localRotation = Quaternion.Euler(0.0f, faceup ? 0 : 180, 0.0f);
			ToggleAssets(faceup);

			if (callback != null) callback.Invoke();

		}

		// This is set as soon as the flip starts, even though the animated path finishes later.
		FaceUp = faceup;
	}

	public void ToggleAssets(bool faceup)
	{
	}

	/// <summary>
	/// The sprite name is the prefix plus the number or the suit enum's name. For example, value 7
	/// gives "HL_7".
	/// </summary>
	public void SetCard(int value, CardSuit suit)
	{
		string prefix = "HL_";
		foreach (var v in Values)
			if (v != null)
				v.SetSprite(prefix + value);
		foreach (var s in Suits)
			if (s != null)
				s.SetSprite(prefix + suit.ToString());
	}
}
