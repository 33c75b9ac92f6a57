/*
 * Waits for the player to pick up to a set number of items from a list of UI items, optionally
 * offering one energy-spend dialog to keep picking. Process subscribes a click handler to each
 * item, then loops: it waits until enough picks are made or no live items remain, optionally
 * pauses, may ask for energy, and completes unless the player is continuing. Cleanup unsubscribes
 * the remaining items and drops the list and callback.
 */
using Assets.SlotMachineLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForSelectionOperation : MachineOperation
{
	protected bool ReadyToComplete = false;
	protected bool AllowEnergySpend = false;
	protected bool AskedForEnergy = false;
	protected bool KeepGoing = false;
	protected float PostCompletionDelaySeconds = 0;

	public WaitForSelectionOperation( IEnumerable<tk2dUIItem> possible, int count, bool allowEnergySpend = false, float postCompletionDelaySeconds = 0 )
	{
		AutoComplete = false;
		Skippable = false;
		AllowEnergySpend = allowEnergySpend;
		PostCompletionDelaySeconds = postCompletionDelaySeconds;

		SelectCount = 0;
		SelectTotal = count;
		SelectableItems = new List<tk2dUIItem>( possible );
		// The target is capped at the number of items, so asking for 5 picks among 3 items needs
		// only 3.
		if ( SelectTotal > SelectableItems.Count )
			SelectTotal = SelectableItems.Count;
	}

	/// <summary>
	/// Subscribers return whether picking should continue; with several subscribers, the last one's
	/// result sets KeepGoing.
	/// </summary>
	public event Func<tk2dUIItem, bool> OnItemSelected;

	protected int SelectCount { get; set; }
	protected int SelectTotal { get; set; }
	protected List<tk2dUIItem> SelectableItems { get; set; }
	public bool LockSelection { get; set; }
	
	protected override IEnumerator Process()
	{
		// Grab our items and add a listener
		foreach ( tk2dUIItem item in SelectableItems )
		{
			item.OnDownUIItem += OnItemClicked;
		}

		while( true )
		{
			// Wait for time to finish or one of our items is chosen
			yield return new WaitUntil( () =>
			{
				// Remove destroyed objects
				SelectableItems.RemoveAll( elem => elem == null || elem.gameObject == null );
				// An empty list also ends the wait, so destroyed items cannot stall the operation.
				ReadyToComplete = ReadyToComplete || !( SelectableItems.Count > 0 );
				return ReadyToComplete;
			} );
			
			// Reset so that the next pass through the loop waits for a fresh completion signal.
			ReadyToComplete = false;

			// The energy offer is made at most once, and only while more than one item is left to
			// pick.
			if ( AllowEnergySpend && !AskedForEnergy && SelectableItems.Count > 1 )
			{
				AskedForEnergy = true;

				if ( PostCompletionDelaySeconds > 0 )
					yield return new WaitForSeconds( PostCompletionDelaySeconds );

				yield return UnityRunner.Instance.StartCoroutine( AskForEnergy() );
			}
			else if ( PostCompletionDelaySeconds > 0 )
			{
				yield return new WaitForSeconds( PostCompletionDelaySeconds );
			}

			// Complete if we're not asking for energy or the player isn't resuming
			if ( !KeepGoing || SelectableItems.Count <= 0 )
			{
				Complete();
				break;
			}
		}
	}
	
	protected override void OnSkippedOrCompleted()
	{
		foreach ( tk2dUIItem item in SelectableItems )
		{
			item.OnDownUIItem -= OnItemClicked;
		}

		SelectableItems.Clear();
		SelectableItems = null;
		OnItemSelected = null;
	}

	protected void OnItemClicked( tk2dUIItem item )
	{
		// Clicks are ignored while locked, and also after the energy offer was made until the
		// player accepts it.
		if ( LockSelection || ( AskedForEnergy && !KeepGoing ) )
			return;

		item.OnDownUIItem -= OnItemClicked;
		SelectableItems.Remove( item );

		SelectCount += 1;

		if ( OnItemSelected != null )
			KeepGoing = OnItemSelected.Invoke( item );

		if ( SelectCount >= SelectTotal )
			ReadyToComplete = true;
	}

	protected virtual IEnumerator AskForEnergy()
	{
		var ui = UnityEngine.Object.FindObjectOfType<UILogic>();
		var dialogManager = ui.DialogManager;

		Action showEnergySpendDialog = null;
		showEnergySpendDialog = () =>
		{
			var dialog = dialogManager.CreateDialog<SpendEnergyDialog>( "SpendEnergyDialog" );
			if ( dialog != null )
			{
				string id = "purchaseExtendPickBonusDialog";
				string title = "Out of Luck";
				string description = "Do you want to keep picking?";
				string spendBody = "Purchase {0} Energy to\ncontinue picking?";

				// The price is twice the current energy cost; accepting sets KeepGoing and raises
				// the cost, and the lambda passes itself as the last argument.
				dialog.Init( MissionUtil.CurrentEnergyCost * 2, id, title, description, spendBody,
				            delegate { KeepGoing = true; MissionUtil.IncrementCurrentEnergyCost(); },
				            showEnergySpendDialog );
				dialogManager.Queue( dialog );
			}
		};

		showEnergySpendDialog();

		yield return new WaitUntil( () =>
		{
			// Stops waiting once the player accepts, or when no dialogs are open or queued.
			return KeepGoing || ( dialogManager.GetCurrentDialogs().Count == 0 && dialogManager.GetQueuedDialogs().Count == 0 );
		} );
	}
}
