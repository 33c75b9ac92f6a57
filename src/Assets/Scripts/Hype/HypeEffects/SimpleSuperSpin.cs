using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// Super spin: all reels race at double speed for a few seconds, then land one by one.
/// </summary>
public class SimpleSuperSpin : SimpleHypeEffect
{
	private const float SuperSpinSpeedFactor = 2f;
	private const float SuperSpinSeconds = 3f;
	private const int FastSoundIndex = 0;

	protected override IEnumerator StopReels()
	{
		GameObject landEffect = GetVFX("reelland");
		GameObject reelStartEffect = GetVFX("reelonstart");

		AttachMachineVFX(GetVFX("onstart"));
		View.Root.Sound.Play(Sound.HypeTease, true, FastSoundIndex);

		for (int i = 0; i < View.Reels.Count; i++)
		{
			View.Reels[i].ScaleSpeed(SuperSpinSpeedFactor);
			AttachVFXToReel(reelStartEffect, i);
		}

		yield return new WaitForSeconds(SuperSpinSeconds);

		for (int i = 0; i < View.Reels.Count; i++)
		{
			StopReel(i);
			AttachVFXToReel(landEffect, i);
			yield return new WaitForSeconds(TimeBetweenStops);
		}
	}
}
