/*
 * Drives the deal-or-no-deal screen for the bonus states. The states call SetOfferInfo, then
 * SetCurrentOffer for each offer, then CompleteBonus. Button presses hide every button and raise
 * OnBegin, OnTakeDeal or OnPassDeal back to the states. Click handlers are wired on the first
 * SetOfferInfo or ShowOffer call.
 */
using System;

/// <summary>
/// Deal or no deal: the banker's offers come from the states; the player takes one (deal) or plays on (no deal).
/// The last offer can only be taken.
/// </summary>
public class DealNoDealBonusView : LegacyBonusView
{
	public tk2dUIItem BeginButton;
	public tk2dUIItem DealButton;
	public tk2dUIItem NoDealButton;
	public tk2dTextMesh InfoText;
	public tk2dTextMesh OfferText;
	public tk2dTextMesh RemainingText;

	private bool m_hooked;

	public event Action OnBegin;
	public event Action OnTakeDeal;
	public event Action OnPassDeal;

	/// <summary>
	/// m_hooked keeps later calls from adding duplicate handlers, which would raise each event more
	/// than once per press.
	/// </summary>
	protected void Hook()
	{
		if (m_hooked)
		{
			return;
		}
		m_hooked = true;
		if (BeginButton != null)
		{
			BeginButton.OnClick += () => Raise(OnBegin);
		}
		if (DealButton != null)
		{
			DealButton.OnClick += () => Raise(OnTakeDeal);
		}
		if (NoDealButton != null)
		{
			NoDealButton.OnClick += () => Raise(OnPassDeal);
		}
	}

	/// <summary>
	/// Every button is hidden before the event is raised, so no further choice can be clicked until
	/// the states show buttons again.
	/// </summary>
	private void Raise(Action handler)
	{
		ShowButtons(false, false, false);
		if (handler != null)
		{
			handler();
		}
	}

	public void SetOfferInfo(double minOffer, double maxOffer, int numPicks)
	{
		Hook();
		SetText(InfoText, string.Format("Offers from {0} to {1}\n{2} offers", Util.CreditFormat(minOffer, true), Util.CreditFormat(maxOffer, true), numPicks));
		ShowButtons(true, false, false);
	}

	public void SetCurrentOffer(double amount, int remainingTries)
	{
		ShowOffer(Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals), remainingTries);
	}

	protected void ShowOffer(string offer, int remainingTries)
	{
		Hook();
		SetText(OfferText, offer);
		// With two or more tries left, both Deal and No Deal show. At one try or fewer, only Deal
		// shows, so the last offer has to be taken. For example, remainingTries 3 shows "3 offers
		// left".
		SetText(RemainingText, remainingTries > 1 ? string.Format("{0} offers left", remainingTries) : "Last offer");
		ShowButtons(false, true, remainingTries > 1);
	}

	public void CompleteBonus(double amount)
	{
		ShowButtons(false, false, false);
		ShowTotal(amount);
		Complete();
	}

	public override void Reset()
	{
		ShowButtons(false, false, false);
		SetText(InfoText, string.Empty);
		SetText(OfferText, string.Empty);
		SetText(RemainingText, string.Empty);
		SetText(TotalWinText, string.Empty);
	}

	protected void ShowButtons(bool begin, bool deal, bool noDeal)
	{
		if (BeginButton != null)
		{
			BeginButton.gameObject.SetActive(begin);
		}
		if (DealButton != null)
		{
			DealButton.gameObject.SetActive(deal);
		}
		if (NoDealButton != null)
		{
			NoDealButton.gameObject.SetActive(noDeal);
		}
	}
}
