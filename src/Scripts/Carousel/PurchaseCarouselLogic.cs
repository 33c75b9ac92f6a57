/*
 * A lobby carousel banner that, when pressed, creates the PurchaseExecutor dialog for its package
 * and queues it.
 */
using Assets.Payments;
using UnityEngine;

/// <summary>
/// A carousel banner selling one package: pressing it starts the purchase.
/// </summary>
public class PurchaseCarouselLogic : MonoBehaviour
{
	public PurchasePackage PurchasePackage { get; set; }

	private void Start()
	{
		tk2dUIItem button = GetComponent<tk2dUIItem>();
		if (button != null)
		{
			button.OnClick += OnClick;
		}
	}

	private void OnClick()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		if (ui == null || PurchasePackage == null)
		{
			return;
		}

		// Queue without jumpQueue opens it at once only if no dialog is open; otherwise it waits
		// its turn.
		PurchaseExecutor executor = ui.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");
		if (executor == null)
		{
			return;
		}
		executor.Init(PurchasePackage, "lobbyCarousel");
		ui.DialogManager.Queue(executor);
	}
}
