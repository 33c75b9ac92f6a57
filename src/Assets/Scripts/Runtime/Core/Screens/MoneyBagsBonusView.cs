using UnityEngine;

/// <summary>
/// Money bags: each bag opened offers a prize multiplier of the bet; the player keeps it or opens another.
/// The last bag's prize is kept.
/// </summary>
public class MoneyBagsBonusView : DealNoDealBonusView
{
	public GameObject[] Bags = new GameObject[0];

	private int m_opened;

	public int Bet { get; set; }

	public void SetOfferInfo(int numPicks)
	{
		Hook();
		m_opened = 0;
		SetText(InfoText, string.Format("Open up to {0} bags\nBet {1}", numPicks, Util.CreditFormat(Bet, false, false, Util.DecimalFormat.NoDecimals)));
		ShowButtons(true, false, false);
	}

	public void SetCurrentOffer(double amount, int prize, int remainingTries)
	{
		if (m_opened < Bags.Length && Bags[m_opened] != null)
		{
			SetText(Bags[m_opened].GetComponentInChildren<tk2dTextMesh>(), "x" + prize);
		}
		m_opened++;
		ShowOffer(Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals), remainingTries);
	}

	public override void Reset()
	{
		base.Reset();
		m_opened = 0;
		foreach (GameObject bag in Bags)
		{
			if (bag != null)
			{
				SetText(bag.GetComponentInChildren<tk2dTextMesh>(), string.Empty);
			}
		}
	}
}
