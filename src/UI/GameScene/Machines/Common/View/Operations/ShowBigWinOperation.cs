/*
 * Computes a win-to-bet ratio that leaves out any progressive jackpot payout, then picks the win
 * tier and duration in the constructor. Process plays a sound, shows the machine's prefab or the
 * board banner, and waits until EndTime. Skip only pulls EndTime closer. OnSkippedOrCompleted
 * removes whichever display was shown.
 */
using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// Shows the big, mega or ultra win animation when the spin's win (besides a progressive jackpot) reaches the
/// config thresholds in bets; the machine's win animation prefab if it has one, else the board BigWin banner.
/// Pressing spin cuts the animation to its last second.
/// </summary>
public class ShowBigWinOperation : MachineViewOperation
{
	private const float DefaultDuration = 4f;
	private const float SkipToEndSeconds = 1f;

	public ShowBigWinOperation(SimpleMachineView view, WinningProgressiveJackpot jackpotWin)
		: base(view)
	{
		Skippable = false;
		SkipBlock = true;
		AutoComplete = false;

		Spin spin = View.LastSpinResult.Spin;
		// Example: 500 credits awarded including a 300 jackpot payout, at a bet of 10, gives a
		// ratio of 20.
		double credits = spin.GetCreditsAwarded() - (jackpotWin != null ? jackpotWin.Payout.Amount : 0.0);
		// With no config, no bet or no non-jackpot win, ShouldShow stays false, so Process
		// completes at once.
		if (Config == null || spin.BetAmount <= 0.0 || credits <= 0.0)
		{
			return;
		}

		double winRatio = credits / spin.BetAmount;
		if (winRatio < Config.BigWinThreshold)
		{
			return;
		}

		ShouldShow = true;
		// Tiers are tested from the highest down, so a ratio at or above every threshold gets the
		// ultra animation.
		if (winRatio >= Config.UltraWinThreshold)
		{
			WinType = BigWinType.EpicWin;
			AnimationToUse = View.Root.UltraWinAnimation;
		}
		else if (winRatio >= Config.MegaWinThreshold)
		{
			WinType = BigWinType.MegaWin;
			AnimationToUse = View.Root.MegaWinAnimation;
		}
		else
		{
			WinType = BigWinType.BigWin;
			AnimationToUse = View.Root.BigWinAnimation;
		}

		float rollupSeconds = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(winRatio, Config);
		if (rollupSeconds > 0f)
		{
			// The animation runs one second longer than the rollup for this ratio.
			AnimationDuration = rollupSeconds + 1f;
		}
		else if (AnimationToUse != null && AnimationToUse.Duration > 0f)
		{
			AnimationDuration = AnimationToUse.Duration;
		}
		else
		{
			AnimationDuration = DefaultDuration;
		}

		if (View.UXData != null && View.UXData.BigWinMaxDuration > 0f)
		{
			// The UX maximum caps every source of duration; for example, 9 seconds with a maximum
			// of 6 becomes 6.
			AnimationDuration = Mathf.Min(AnimationDuration, View.UXData.BigWinMaxDuration);
		}
	}

	public bool ShouldShow { get; private set; }
	public float AnimationDuration { get; private set; }
	public SimpleMachineRoot.WinAnimation AnimationToUse { get; private set; }

	private BigWinType WinType { get; set; }
	private GameObject AnimationInstance { get; set; }
	private bool ShowingBoardBigWin { get; set; }
	private float EndTime { get; set; }

	protected override IEnumerator Process()
	{
		if (!ShouldShow)
		{
			Complete();
			yield break;
		}

		View.Root.Sound.Play(Sound.SymbolHighPay);

		if (AnimationToUse != null && AnimationToUse.Prefab != null)
		{
			AnimationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);
		}
		else
		{
			View.Root.UI.ShowBoardBigWin(AnimationDuration, WinType, null);
			ShowingBoardBigWin = true;
		}

		// EndTime is kept as a property so that Skip can shorten this wait.
		EndTime = Time.time + AnimationDuration;
		while (Time.time < EndTime)
		{
			yield return null;
		}

		Complete();
	}

	public override bool Skip()
	{
		if (!IsDone && (AnimationInstance != null || ShowingBoardBigWin))
		{
			// Min means repeated presses never extend the wait: with 3 seconds left, it drops to
			// 1.
			EndTime = Mathf.Min(EndTime, Time.time + SkipToEndSeconds);
		}

		// The wait loop in Process, not this method, completes the operation.
		return false;
	}

	protected override void OnSkippedOrCompleted()
	{
		if (AnimationInstance != null)
		{
			Object.Destroy(AnimationInstance);
			AnimationInstance = null;
		}

		if (ShowingBoardBigWin)
		{
			View.Root.UI.CancelBigWin();
			ShowingBoardBigWin = false;
		}
	}
}
