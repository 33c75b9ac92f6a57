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
	private bool m_hooked;

	public void Init(int pick, Resource result, List<double> payouts, double bet)
	{
		if (!m_hooked)
		{
			m_hooked = true;
			SpinButton.OnClick += SpinButton_OnClick;
		}
		Reset();
		m_pick = pick;
		m_result = result;
		Wheel.PopulateWheel(payouts.Select(p => new SpinningWheelSlice { Value = p, Text = p > 0 ? null : JackpotText }).ToList());
		SpinButton.gameObject.SetActive(true);
	}

	private void SpinButton_OnClick()
	{
		if (m_result == null)
		{
			return;
		}
		SpinButton.gameObject.SetActive(false);
		UnityRunner.Instance.StartCoroutine(Spin());
	}

	private IEnumerator Spin()
	{
		Wheel.SpinWheel(m_pick);
		yield return null;
		while (Wheel.IsWheelSpinning())
		{
			yield return null;
		}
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
