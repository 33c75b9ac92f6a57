using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// Anticipation plus/minus: the reels before the near-hit reel stop as usual; the near-hit reel and its
/// neighbours each speed up under the anticipation effect and stop with a burst, one after another.
/// </summary>
public class SimpleSuperAnticipation : SimpleHypeEffect
{
	private const float DefaultAnticipationSpeed = 1.4f;
	private const float DefaultAnticipationTime = 3f;

	protected override IEnumerator StopReels()
	{
		int lastReel = View.Reels.Count - 1;
		int center = Result.HypeHint != null && Result.HypeHint.NearHit != null ? Result.HypeHint.NearHit.ReelIndex : lastReel;
		int first = Mathf.Max(0, center - 1);
		int last = Mathf.Min(lastReel, center + 1);

		float speed = DefaultAnticipationSpeed;
		float time = DefaultAnticipationTime;
		if (View.UXData != null)
		{
			if (View.UXData.AnticipationSpeed > 0)
			{
				speed = View.UXData.AnticipationSpeed;
			}

			if (View.UXData.AnticipationTime > 0)
			{
				time = View.UXData.AnticipationTime;
			}
		}

		GameObject anticipationEffect = View.ReelAnticipationPrefab != null
			? View.ReelAnticipationPrefab
			: View.LoadAsset<GameObject>("VFX_Reel_Anticipation");

		for (int i = 0; i <= lastReel; i++)
		{
			if (i < first || i > last)
			{
				StopReel(i);
				yield return new WaitForSeconds(TimeBetweenStops);
				continue;
			}

			AttachVFXToReel(anticipationEffect, i);
			View.Reels[i].ScaleSpeed(speed);
			View.Root.Sound.Play("AnticipationBuildup");
			yield return new WaitForSeconds(time);

			StopReel(i);
			View.Root.Sound.Play(Sound.HypeBurst, true, i - first);
		}
	}
}
