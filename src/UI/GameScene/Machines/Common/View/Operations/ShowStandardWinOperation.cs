using System.Collections;
using Engine;
using UnityEngine;

/// <summary>
/// A credit win shown without the big-win animation: plays the config win sound matching the win in bets
/// and lasts as long as the win meter's rollup.
/// </summary>
public class ShowStandardWinOperation : MachineViewOperation
{
	private const float DefaultDuration = 1f;

	public ShowStandardWinOperation(SimpleMachineView view, WinningProgressiveJackpot jackpotWin)
		: base(view)
	{
		Skippable = true;

		Spin spin = View.LastSpinResult.Spin;
		double credits = spin.GetCreditsAwarded() - (jackpotWin != null ? jackpotWin.Payout.Amount : 0.0);
		if (Config == null || spin.BetAmount <= 0.0 || credits <= 0.0)
		{
			return;
		}

		ShouldShow = true;
		WinRatio = credits / spin.BetAmount;

		float rollupSeconds = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, Config);
		DurationSeconds = rollupSeconds > 0f ? rollupSeconds : DefaultDuration;
	}

	public bool ShouldShow { get; private set; }
	public float DurationSeconds { get; private set; }

	private double WinRatio { get; set; }

	protected override IEnumerator Process()
	{
		if (!ShouldShow)
		{
			yield break;
		}

		if (Config.WinSounds != null)
		{
			foreach (WinSound winSound in Config.WinSounds)
			{
				if (WinRatio >= winSound.MinWin && WinRatio < winSound.MaxWin)
				{
					View.Root.Sound.Play(winSound.SoundName, true, false);
					break;
				}
			}
		}

		yield return new WaitForSeconds(DurationSeconds);
	}
}
