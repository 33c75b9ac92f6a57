using System;
using System.Collections;
using Engine;

/// <summary>
/// After a base-game spin, starts a special deal that has become eligible (an offer with a SpecialDealTrigger
/// in a version the player has not had yet): its clock starts (date SpecialDealEnd), autospin stops and the
/// deal dialog opens.
/// </summary>
public class SpecialOfferOnSpinResultOperation : MachineViewOperation
{
	public SpecialOfferOnSpinResultOperation(SimpleMachineView view, User user)
		: base(view)
	{
		User = user;
	}

	private User User { get; set; }

	protected override IEnumerator Process()
	{
		if (!View.LastSpinResult.IsPrimaryMachine)
		{
			yield break;
		}

		SpecialOffer deal = SpecialOfferManager.Instance.GetActiveOffer<SpecialDealTrigger, TriggerParams>(new TriggerParams());
		if (deal == null || User.GetResource(deal.Key).Count >= deal.OfferVersion)
		{
			yield break;
		}

		User.GetResource(deal.Key).Count = deal.OfferVersion;
		User.SetDate("SpecialDealEnd", DateTime.UtcNow.AddMinutes(deal.Duration));

		View.Root.StopAutospin();
		UnityRunner.Instance.StartCoroutine(SpecialDealDialog.LoadSpecialDealDialog(deal, null, true));
	}
}
