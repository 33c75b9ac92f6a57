using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// The bonus wheel: each press of Spin turns the wheel to the next result the engine drew; the results'
/// multipliers of the bet add up to the win.
/// </summary>
public class WheelBonusView : LegacyBonusView
{
	public SpinningWheel Wheel;
	public tk2dUIItem SpinButton;
	public string SpinAgainText = "SPIN AGAIN";

	private Queue<WheelResult> m_results = new Queue<WheelResult>();
	private double m_total;
	private bool m_spinning;

	public void InitSteps(Queue<WheelResult> results, List<WheelPosition> positions)
	{
		Reset();
		m_results = new Queue<WheelResult>(results);
		Wheel.PopulateWheel(positions.Select(p => new SpinningWheelSlice
		{
			Value = p.Multiplier,
			Text = p.SpinAgain && p.Multiplier == 0 ? SpinAgainText : null,
		}).ToList(), true);
		ShowSpinButton(SpinButton);
	}

	protected override bool CanSpin()
	{
		return !m_spinning && m_results.Count > 0;
	}

	protected override IEnumerator Spin()
	{
		WheelResult result = m_results.Dequeue();
		m_spinning = true;
		Wheel.SpinWheel(result.Index);
		yield return null;
		while (Wheel.IsWheelSpinning())
		{
			yield return null;
		}

		m_total += result.Winning * UserManager.Instance.User.BetAmount;
		ShowTotal(m_total);
		m_spinning = false;

		if (m_results.Count > 0)
		{
			SpinButton.gameObject.SetActive(true);
		}
		else
		{
			Complete();
		}
	}

	public override void Reset()
	{
		m_results.Clear();
		m_total = 0;
		m_spinning = false;
		SetText(TotalWinText, string.Empty);
		if (Wheel != null)
		{
			Wheel.ResetWheel();
		}
	}
}
