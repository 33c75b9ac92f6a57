/*
 * Sets up and runs a three-wheel bonus from a result the engine has already drawn. Init clears the
 * view, stores that result and the prize, and fills the wheels from the machine's
 * TripleWheelConfig. Spin stops each wheel on its slot from the result, waits until none is
 * turning, then shows the prize count and completes. CanSpin only allows a spin after Init has
 * stored a result.
 */
using System.Collections;
using System.Linq;
using Engine;

/// <summary>
/// Three wheels spun together: a prize (times the bet), its multiplier and a possible progressive jackpot.
/// </summary>
public class TripleWheelBonusView : LegacyBonusView
{
	public SpinningWheel PrizeWheel;
	public SpinningWheel MultiplierWheel;
	public SpinningWheel JackpotWheel;
	public tk2dUIItem SpinButton;
	public string NoJackpotText = "-";

	private TripleWheelResult m_result;
	private Resource m_prize;

	public void Init(TripleWheelResult result, Resource prize, double bet)
	{
		Reset();
		m_result = result;
		m_prize = prize;

		TripleWheelBonusMachine machine = Machine as TripleWheelBonusMachine;
		// Config is null when Machine is not a TripleWheelBonusMachine or its Config is not a
		// TripleWheelConfig; the wheels then keep their reset state.
		TripleWheelConfig config = machine != null ? machine.Config as TripleWheelConfig : null;
		if (config != null)
		{
			// Prize slices show the config value scaled by the bet, for example 5 × bet 2 = 10.
			PrizeWheel.PopulateWheel(config.PrizeWheel.Select(s => new SpinningWheelSlice { Value = s.Value * bet }).ToList());
			MultiplierWheel.PopulateWheel(config.MultiplierWheel.Select(s => new SpinningWheelSlice { Value = s.Value }).ToList(), true);
			JackpotWheel.PopulateWheel(config.JackpotWheel.Select(s => new SpinningWheelSlice { Text = string.IsNullOrEmpty(s.Name) ? NoJackpotText : s.Name }).ToList());
		}
		ShowSpinButton(SpinButton);
	}

	protected override bool CanSpin()
	{
		return m_result != null;
	}

	protected override IEnumerator Spin()
	{
		SpinningWheel[] wheels = { PrizeWheel, MultiplierWheel, JackpotWheel };
		// Stops map to wheels by index (prize, multiplier, jackpot); stops past the third are
		// ignored, and a negative stop leaves that wheel unspun.
		for (int i = 0; i < wheels.Length && i < m_result.Stops.Count; i++)
		{
			if (m_result.Stops[i] >= 0)
			{
				wheels[i].SpinWheel(m_result.Stops[i]);
			}
		}
		yield return null;
		while (wheels.Any(w => w.IsWheelSpinning()))
		{
			yield return null;
		}
		// The total comes from the prize resource's count, not from the stopped slices.
		ShowTotal(m_prize.Count);
		// Clearing the result makes CanSpin false, so no second spin happens until Init runs
		// again.
		m_result = null;
		Complete();
	}

	public override void Reset()
	{
		m_result = null;
		SetText(TotalWinText, string.Empty);
		foreach (SpinningWheel wheel in new[] { PrizeWheel, MultiplierWheel, JackpotWheel })
		{
			if (wheel != null)
			{
				wheel.ResetWheel();
			}
		}
	}
}
