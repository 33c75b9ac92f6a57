/*
 * Plays the one-spin mega wheel. Init fills the wheel from payouts, where a payout of zero or less
 * shows JackpotText, and shows the spin button. A press spins the wheel to the engine's pick. When
 * the wheel stops, the result's count is shown and the bonus completes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// The progressive mega wheel: one spin lands on the slice the engine picked; jackpot slices show their tier.
/// </summary>
public class MegaWheelBonusView : LegacyBonusView
{
	public SpinningWheel Wheel;
	public tk2dUIItem SpinButton;
	public string JackpotText = "JACKPOT";

	private int m_pick;
	private Resource m_result;

	public void Init(int pick, Resource result, List<double> payouts, double bet)
	{
		Reset();
		m_pick = pick;
		m_result = result;
		Wheel.PopulateWheel(payouts.Select(p => new SpinningWheelSlice { Value = p, Text = p > 0 ? null : JackpotText }).ToList());
		ShowSpinButton(SpinButton);
	}

	protected override bool CanSpin()
	{
		return m_result != null;
	}

	protected override IEnumerator Spin()
	{
		Wheel.SpinWheel(m_pick);
		yield return null;
		while (Wheel.IsWheelSpinning())
		{
			yield return null;
		}
		// m_result is cleared once it has been shown, which makes CanSpin false so the button
		// cannot start a second spin.
		ShowTotal(m_result.Count);
		m_result = null;
		Complete();
	}

	public override void Reset()
	{
		m_result = null;
		SetText(TotalWinText, string.Empty);
		if (Wheel != null)
		{
			Wheel.ResetWheel();
		}
	}
}
