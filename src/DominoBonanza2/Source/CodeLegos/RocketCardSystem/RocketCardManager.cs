/*
 * Runs the rocket card feature for one user. Albums are registered by name, and grants from the
 * FTUE, level-ups, spins and purchased resources all pass through ProcessAndShowRocketCardGrant.
 * That method draws distinct random cards, records them for the user, queues a grant dialog and
 * then pays out any newly completed collection or album bonus. Init must supply the user and
 * UILogic first, because the feature gate reads the user's level and every dialog is queued on
 * UI.DialogManager. Methods given no album name use the first album in the dictionary's
 * enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using MiniJSON;

public class RocketCardManager
{
	private const string EXPERIMENT 			= "RocketCardsToggle";
	private const string INITIAL_DROP_KEY		= "InitialRocketCardPackGranted";
	
	private static RocketCardManager instance;
	
	private Engine.User User { get; set; }
	private UILogic UI { get; set; }
	
	public Dictionary<string, RocketCardAlbum> Albums { get; private set; }
    public static RocketCardManager Instance
    {
        get { return instance ?? (instance = new RocketCardManager()); }
    }
	
	public void Init(Engine.User user, UILogic ui)
	{		
		this.User = user;
		this.UI = ui;
	}
	
	public void ResetAlbum()
	{
		this.Albums = null;
	}
	
	/// <summary>
	/// Registering a second album with the same Name replaces the first.
	/// </summary>
	public void RegisterAlbum(RocketCardAlbum album)
	{
		if (this.Albums == null)
		{
			this.Albums = new Dictionary<string, RocketCardAlbum>();
		}
		this.Albums[album.Name] = album;
	}
	
	/// <summary>
	/// Gated on the RocketCardsToggle experiment being above zero and the user being at level 8 or
	/// higher.
	/// </summary>
	public bool IsFeatureEnabled()
	{
		return UserManager.Instance.GetExperiment(EXPERIMENT) > 0 && 
				User.Level.LevelNum >= 8;
	}
	
	public void ShowFTUE(bool grantInitialPack = false)
	{
		if (IsFeatureEnabled())
		{
			var dialog = UI.DialogManager.CreateDialog<RocketCardFTUEDialog>("RocketCard_FTUE");
			dialog.Init(grantInitialPack);

			
			// The initial pack is granted, and the flag recorded, only when the FTUE dialog
			// closes.
			if (grantInitialPack)
			{
				dialog.OnDialogClosed += () => {
					ProcessAndShowRocketCardGrant("ftue", RocketCardDropType.REGULAR); 
					User.SetFlag(INITIAL_DROP_KEY);
				};
			}
			
			UI.DialogManager.Queue(dialog);
		}
	}
	
	public void ShowAlbum(string albumName = null, string collection = null)
	{
		if (IsFeatureEnabled())
		{
			var album = albumName != null ? Albums[albumName] : Albums.Values.ToList()[0];
			if (UI != null)
			{
				var dialog = UI.DialogManager.CreateDialog<RocketCardAlbumDialog>("RocketCard_Album");
				dialog.Init(User, album);
				
				if (collection != null)
				{
					dialog.JumpToCollection(collection);
				}
				
				UI.DialogManager.Queue(dialog);
			}
		}
	}
	
	public void ShowGrant(List<RocketCardModel> cards, RocketCardDropType dropType, bool multipleDrop = false)
	{
		if (IsFeatureEnabled() && UI != null)
		{
			var dialog = UI.DialogManager.CreateDialog<RocketCardGrantDialog>("RocketCard_GrantCards");
			dialog.Init(cards, dropType, multipleDrop);
			UI.DialogManager.Queue(dialog);
		}
	}

	public bool ProcessRocketCardFromResourceGrant(Engine.Resource grant)
	{
		if (IsFeatureEnabled())
		{
			if (grant.Name.Contains("RocketCard"))
			{
				// Grants one pack per unit of Count, and every pack but the last is marked
				// multipleDrop, so a Count of 3 gives true, true, false.
				for (int i = 0; i < grant.Count; i++)
				{
					ProcessAndShowRocketCardGrant("resource_grant", 
						RocketCardDropType.FromString(grant.Name), 
						grant.Count > 1 && i < grant.Count - 1); 
				}
				return true;
			}
			
			return false;
		}
		else
		{
			return false;
		}
	}
	
	public void GrantInitialRocketCards()
	{
		if (IsFeatureEnabled() && !User.HasFlag(INITIAL_DROP_KEY))
		{
			ShowFTUE(true);
		}
	}
	
	public void GrantLevelUpRocketCards()
	{
		// RocketCardGrant on the level maps to a drop type through FromInt; zero means no grant.
		if (IsFeatureEnabled() && User.Level.RocketCardGrant > 0)
		{
			var dropType = RocketCardDropType.FromInt(User.Level.RocketCardGrant);
			ProcessAndShowRocketCardGrant("level_up", dropType);	
		}
	}
	
	public void GrantSpinRocketCards(int bet, string albumName = null)
	{
		if (IsFeatureEnabled())
		{
			var grants = new List<RocketCardModel>();
			var album = albumName != null ? Albums[albumName] : Albums.Values.ToList()[0];
			if (album.CanDropRocketCardForBet(bet))
			{
				ProcessAndShowRocketCardGrant("spin", RocketCardDropType.REGULAR, false, album.Name);
			}
		}
	}

	public string GetRewardStringForPackage(PurchasePackage package, bool onlyNumber = false)
	{
		var allGrants = package.CalculateAllResourcesGranted();
	    foreach (var resGrant in allGrants)
	    {
			if(resGrant.Name.Contains("RocketCard"))
			{
				// Uses the first resource whose name contains RocketCard. A Count of 2 gives "+2
				// Fortune Packs!", or "+2 Packs!" with onlyNumber.
				string num = "+" + resGrant.Count;
				return (onlyNumber ? (num + " Packs!") : (num + " Fortune Packs!"));
			}
	    }

	    return null;
	}

	private List<RocketCardModel> ProcessAndShowRocketCardGrant(string source, RocketCardDropType dropType = null, 
			bool multipleDrop = false, string albumName = null)
	{
		if (dropType == null)
		{
			dropType = RocketCardDropType.INDIVIDUAL;
		}
		
		var grants = new List<RocketCardModel>();
		var album = albumName != null ? Albums[albumName] : Albums.Values.ToList()[0];
		// Draws until dropType.Value distinct non-null cards are in the pack. A null or repeated
		// draw undoes the step with i--, so the album must be able to produce that many different
		// cards for the loop to finish.
		for (int i = 0; i < dropType.Value; i++)
		{
			var card = RandomlySelectRocketCard(album.Name);
			if (card != null && !grants.Contains(card))
			{
				card.UserCollect(User);
				grants.Add(card);
			}
			else
			{
				i--;
			}
		}
		
		// The grant dialog is queued before any completion dialogs raised by the inspection below.
		ShowGrant(grants, dropType, multipleDrop);
		
		// check if user collected all of the Rocket Cards from this collection
		// that they should receive the bonus
		InspectAlbumForCompletion(album);

		StatsManager.Instance.LogEvent("RocketCardPackGrant", 
				new Dictionary<string, object>() 
				{ 
					{"Source", source},
			   		{"GrantType", dropType.Name}
				}
		);
		
		return grants;
	}
	
	private void ProcessAndShowCollectionReward(RocketCardCollection collection)
	{
		// A bonus is paid and shown only if HasUserCollectedReward reports it has not been
		// collected yet.
		if (!collection.HasUserCollectedReward(User))
		{
			collection.CollectReward(User);
			ShowCompletion(collection.CompletionBonus);
		}
	}
	
	private void ProcessAndShowAlbumReward(RocketCardAlbum album)
	{
		if (!album.HasUserCollectedReward(User))
		{
			album.CollectReward(User);
			ShowCompletion(album.CompletionBonus);
		}
	}
	
	private void ShowCompletion(long amount)
	{
		if (UI != null)
		{
			var dialog = UI.DialogManager.CreateDialog<RocketCardCompletionDialog>("RocketCard_Complete");
			dialog.Init(amount);
			UI.DialogManager.Queue(dialog);
		}
	}
	
	private RocketCardModel RandomlySelectRocketCard(string albumName = null)
	{
		if (albumName != null)
		{
			return Albums[albumName].RandomlySelectRocketCard();	
		}
		else
		{
			return Albums.Values.ToList()[0].RandomlySelectRocketCard();	
		}
	}
	
	private void InspectAlbumForCompletion(RocketCardAlbum album)
	{
		var completedCollections = new List<RocketCardCollection>();
		foreach(var collection in album.Collections)
		{
			if (collection.HasUserCollected(User))
			{
				completedCollections.Add(collection);
				ProcessAndShowCollectionReward(collection);
			}
		}
		
		// The album bonus requires every collection to be completed, checked against the count
		// gathered above.
		if (completedCollections.Count == album.Collections.Count)
		{
			ProcessAndShowAlbumReward(album);
		}
	}
}
