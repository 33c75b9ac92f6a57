using System;
using System.Collections;
using System.Linq;
using Engine;

/// <summary>
/// Starts the reel spin sound and sets every reel spinning; reels held by a locked-reel respin stay put.
/// With an acceleration time the reels start slow and reach full speed over that time.
/// </summary>
public class SpinAllReelsOperation : MachineViewOperation
{
	private const float AccelerationStartFraction = 0.2f;

	public SpinAllReelsOperation(SimpleMachineView view, float speed, float accelerationSeconds = 0f) : base(view)
	{
		Speed = speed;
		AccelerationSeconds = accelerationSeconds;
		SpinSoundIndex = -1;
	}

	public bool DisableSound { get; set; }
	public int SpinSoundIndex { get; set; }
	public Action<SimpleReelView> OnReelSpun { get; set; }

	private float Speed { get; set; }
	private float AccelerationSeconds { get; set; }

	protected override IEnumerator Process()
	{
		if (!DisableSound)
		{
			View.Root.Sound.Play(Sound.ReelSpin, false, SpinSoundIndex);
		}

		Spin spin = View.LastSpinResult != null ? View.LastSpinResult.Spin : null;
		LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels(Config.Name, Config.MachineType);

		for (int reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++)
		{
			if (lockedReels.Any(b => b.ReelIndex == reelIndex && b.TurnsRemaining < b.TotalTurns - 1))
			{
				continue;
			}

			SimpleReelView reel = View.Reels[reelIndex];
			if (AccelerationSeconds > 0f)
			{
				reel.Spin(Speed * AccelerationStartFraction, spin);
				reel.ScaleSpeedSmooth(1f / AccelerationStartFraction, AccelerationSeconds);
			}
			else
			{
				reel.Spin(Speed, spin);
			}

			if (OnReelSpun != null)
			{
				OnReelSpun(reel);
			}
		}

		yield break;
	}
}
