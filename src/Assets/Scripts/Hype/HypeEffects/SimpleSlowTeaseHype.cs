using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// Slow tease: every other reel stops and locks, then the teased reel (the near-hit reel, else the last reel
/// for a line payout, else a random one) crawls for a few seconds before it stops.
/// </summary>
public class SimpleSlowTeaseHype : SimpleHypeEffect
{
	private const float SlowSpeedFraction = 0.25f;
	private const int SlowMotionSoundIndex = 1;

	protected override IEnumerator StopReels()
	{
		GameObject lockEffect = GetVFX("lock");
		GameObject unlockedEffect = GetVFX("unlocked");
		int teaseReel = GetTeaseReel();

		for (int i = 0; i < View.Reels.Count; i++)
		{
			if (i == teaseReel)
			{
				continue;
			}

			StopReel(i);
			AttachVFXToReel(lockEffect, i);
			yield return new WaitForSeconds(TimeBetweenStops);
		}

		AttachVFXToReel(unlockedEffect, teaseReel);
		View.Reels[teaseReel].ScaleSpeed(SlowSpeedFraction);
		View.Root.Sound.Play(Sound.HypeTease, true, SlowMotionSoundIndex);

		yield return new WaitForSeconds(2f + Rand.Next(5));

		StopReel(teaseReel);
	}

	private int GetTeaseReel()
	{
		HypeHint hint = Result.HypeHint;
		if (hint != null && hint.NearHit != null)
		{
			return hint.NearHit.ReelIndex;
		}

		if (hint != null && hint.Payout is OrderedLinePayout)
		{
			return View.Reels.Count - 1;
		}

		return Rand.Next(View.Reels.Count);
	}
}
