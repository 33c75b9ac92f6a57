using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Assets.SlotMachineLogic;
using UnityEngine;

using Engine;

/// <summary>
/// Stops the reels left to right, spacing the stops and adding anticipation. It completes only once
/// every reel has reported OnReelStopped.
/// </summary>
public class StopAllReelsOperation : MachineViewOperation
{
	/// <summary>
	/// A list of all the symbols that we've moved out of the way to be highlights.
	/// We store this so we can remember to re-add these highlights when the reel
	/// stops are completed.
	/// </summary>
	public class HighlightedBonusSymbol
	{
		public SimpleSymbol Symbol { get; set; }
		public GameObject Instance { get; set; }
	}

	/// <summary>
	/// Owned here; ClearAnticipation destroys every entry and empties the list.
	/// </summary>
	protected List<GameObject> AnticipationInstances = new List<GameObject>();
	protected List<HighlightedBonusSymbol> HighlightedBonusSymbols = new List<HighlightedBonusSymbol>();

	protected List<GameObject> MissionCollectVFXs = new List<GameObject>();

	public StopAllReelsOperation( SimpleMachineView view, float secondsBetweenStops = 0.5f ) : base( view )
	{
		HighlightBonusSymbols = true;
		// Completion comes from OnAllReelsStopped calling Complete, so Process may end while reels
		// are still settling.
		AutoComplete = false;
		Skippable = false;
		StopTimeSeconds = secondsBetweenStops;
		FlushVFXHelper = new FlushVFXComponent();
	}

	// The animation curve to follow when stopping all the reels
	public AnimationCurve StopCurve { get; set; }
	protected bool HighlightBonusSymbols { get; set; }
	public Action OnReelsStopped { get; set; }
	protected float StopTimeSeconds { get; set; }
	protected bool QuickStop { get; set; }
	protected DateTime NextStopTime { get; set; }
	protected bool PlayedQuickStopSoundOnce { get; set; }
	private FlushVFXComponent FlushVFXHelper { get; set; }

	/// <summary>
	/// Never reset, so one instance handles a single stop sequence.
	/// </summary>
	private int ReelStopCount { get; set; }

	protected override IEnumerator Process()
	{
		Spin result = View.LastSpinResult.Spin;
		if ( result == null || View.Reels.Count == 0 )
		{
			Debug.LogError( "Unable to stop reels. Unknown reel or stop position" );
			yield break;
		}
		
		// Subscribe before any StopAt call so that no stop event is missed.
		SetupReelListeners();
		
		NextStopTime = DateTime.Now + TimeSpan.FromSeconds( StopTimeSeconds );
		AnticipationResults anticipation = result.Result.AnticipationResults;
		
		// These defaults apply when UXData is absent or gives a value of zero or less.
		float anticipationSpeed = 1.4f;
		float anticipationTime = 3.0f;
		if ( View.UXData != null )
		{
			if ( View.UXData.AnticipationSpeed > 0 )
				anticipationSpeed = View.UXData.AnticipationSpeed;
			if ( View.UXData.AnticipationTime > 0 )
				anticipationTime = View.UXData.AnticipationTime;
		}

		for ( int reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++ )
		{
			SimpleReelView reel = View.Reels[ reelIndex ];
			reel.StopAt( result.Result.FinalPositions[ reelIndex ] );
			if ( anticipation != null && anticipation.Reels.Count > 0 )
			{
				// Spawn anticipation prefab on the next reel when appropriate
				// ASSUMPTION: reel.StopAt will always yield a SimpleReelView.OnReelStopped event
				int nextReelIndex = reelIndex + 1;
				// Only the first entry of anticipation.Reels is read. Every reel from that index
				// to the last gets anticipation.
				if ( nextReelIndex >= anticipation.Reels[ 0 ] && nextReelIndex < View.Reels.Count )
				{
					SimpleReelView nextReel = View.Reels[ nextReelIndex ];

					// With the defaults, the next reel's StopAt comes about 0.5 + 3.0 = 3.5
					// seconds after this one, unless QuickStop cuts the waits short.
					NextStopTime = DateTime.Now + TimeSpan.FromSeconds( StopTimeSeconds );
					while ( !QuickStop && DateTime.Now < NextStopTime )
						yield return null;

					// The speed is scaled even under QuickStop; only the prefab and the sound are
					// skipped.
					nextReel.ScaleSpeed( anticipationSpeed, false );

					if ( !QuickStop )
					{
						GameObject anticipationPrefab = View.ReelAnticipationPrefab;

						if ( anticipationPrefab == null )
							anticipationPrefab = View.LoadAsset<GameObject>( "VFX_Reel_Anticipation" );

						// Once the operation is done, cleanup has already run, so a new instance
						// would never be destroyed.
						if ( anticipationPrefab != null && !IsDone )
							this.AnticipationInstances.Add( Util.InstantiateOnParent( anticipationPrefab, nextReel.transform ) );

						View.Root.Sound.Play( "AnticipationBuildup" );
						NextStopTime = DateTime.Now + TimeSpan.FromSeconds( anticipationTime );
					}
				}
			}
			
			// Wait for QuickStop or next reel stop time
			while ( !QuickStop && DateTime.Now < NextStopTime )
				yield return null;

			// This becomes the default gap after the next reel's StopAt. The anticipation block or
			// the super-symbol check below may replace it.
			NextStopTime = DateTime.Now + TimeSpan.FromSeconds( StopTimeSeconds );

			// 833156 spin flows very fast when super symbols are present.
			if( View.Machine.Config.SuperSymbols != null && View.Machine.Config.SuperSymbols.Count > 0 )
			{
				foreach( SuperSymbol superSymbol in View.Machine.Config.SuperSymbols )
				{
					// The first and last reels whose layout for this super symbol has any stops;
					// -1 means none.
					int lowestWeightedReelIndex = -1;
					int highestWeightedReelIndex = -1;
					for( int i = 0; i < superSymbol.ReelWeights.Count; ++i )
					{
						WeightedReelLayout symbolWeights = superSymbol.ReelWeights[i];
						int totalReelWeight = symbolWeights.GetTotalStops();
						if( totalReelWeight > 0 )
						{
							if( lowestWeightedReelIndex == -1 )
							{
								lowestWeightedReelIndex = i;
							}

							highestWeightedReelIndex = i;
						}
					}

					// reelIndex + 1 indexes the reel that is about to be stopped, and then calls for anticipation.
					// NextStopTime is adjusted to play anticipation behavior if this reel stop is used in evaluating the spin.
					if( lowestWeightedReelIndex != -1 && reelIndex + 1 >= lowestWeightedReelIndex && reelIndex + 1 < highestWeightedReelIndex + superSymbol.Size - 1 )
					{
						NextStopTime = DateTime.Now;
						// One matching super symbol is enough.
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Calling this twice would count each reel twice and trigger completion early. Each handler
	/// removes itself after firing once.
	/// </summary>
	public void SetupReelListeners()
	{
		for ( int reelIndex = 0; reelIndex < View.Reels.Count; ++reelIndex )
		{
			View.Reels[ reelIndex ].OnReelStopped += OnReelStopped;
		}
	}

	public override bool Skip()
	{
		QuickStop = true;
		// Returning false keeps the operation running; QuickStop only removes the waits, so the
		// reels still report their stops.
		return false; // Prevent default skip behavior
	}

	protected override void OnSkippedOrCompleted()
	{
		ClearAnticipation();
		ClearHighlightedBonusSymbols();

		// Cleared after invoking so the callback runs at most once.
		if ( OnReelsStopped != null )
		{
			OnReelsStopped.Invoke();
			OnReelsStopped = null;
		}
	}
	
	/// <summary>
	/// If any reel never raises this event, ReelStopCount never reaches the reel count and the
	/// operation never completes.
	/// </summary>
	protected virtual void OnReelStopped( SimpleReelView reelView )
	{
		// Remove ourself from the callback list
		reelView.OnReelStopped -= OnReelStopped;

		bool playedSound = PlayReelStopSound( reelView );
		// The symbol hit sounds are skipped when the anticipation hit sound played, or when a
		// quick-stop sound already played once.
		if ( !playedSound )
		{
			PlaySymbolHitSound( reelView );
		}

		Action onComplete = () => {
			// Do anything after we stop
			this.DoPostStopAnimations( reelView );

			ReelStopCount++;
			if ( ReelStopCount == View.Reels.Count )
				OnAllReelsStopped();

			return;
		};

		// Locked reels and a missing curve finish at once, without following a curve.
		if ( StopCurve == null || IsReelViewLocked( reelView ) )
		{
			onComplete.Invoke();
		}
		else if ( StopCurve != null )
		{
			reelView.FollowCurve( StopCurve, onComplete );
		}
	}

	private void PlaySymbolHitSound( SimpleReelView reelView )
	{
		// Assumes GetSymbolViews returns at least VisibleSymbolHeight entries.
		int reelViewIndex = View.Reels.IndexOf( reelView );
		List<SimpleSymbol> symbolViews = reelView.GetSymbolViews();
		for ( int i = 0; i < reelView.VisibleSymbolHeight; ++i )
		{
			if ( !string.IsNullOrEmpty( symbolViews[ i ].Symbol.HitSound ) )
			{
				// For edge symbols, only play the sound if there is a payline index at that position.
				// Otherwise, don't play the sound.
				if ( symbolViews[ i ].VisibleIndex > 0 && symbolViews[ i ].VisibleIndex < reelView.VisibleSymbolHeight )
				{
					// The disabled mask of payline 0 is consulted only when there is more than one
					// payline.
					if ( View.Machine.Config.Paylines.Count > 1 )
					{
						MachineMask disabledMask = View.Machine.Config.Paylines[ 0 ].DisabledMask;
						if ( disabledMask != null && disabledMask[ reelViewIndex ][ i ] )
						{ continue; }
					}
					
					View.PlayMachineAudio( View.Machine.Config.Name, symbolViews[ i ].Symbol.HitSound );
				}
			}
		}
	}

	
	// Perform any stop-specific animations that are required (e.g. Bonus Symbol anticipation)
	private void DoPostStopAnimations( SimpleReelView reelView )
	{
		if ( !HighlightBonusSymbols )
			return;

		// Any work done after completion would leave objects that the cleanup has already passed.
		if ( IsDone )
		{
			return;
		}

		TrySpawnSymbolsOnStop( reelView );
		
		for ( int symbolViewIndex = 0; symbolViewIndex < reelView.VisibleSymbolHeight; ++symbolViewIndex )
		{
			SimpleSymbol anticipationView = reelView.GetSymbolAtIndex( symbolViewIndex );
			Symbol symbol = anticipationView.Symbol;

			// If this symbol has an enlarge animation, then play it
			if ( !string.IsNullOrEmpty( symbol.AnticipationAnimation ) )
			{
				// Parented to the symbol's own parent so that its local position matches the
				// symbol's.
				GameObject animatedSymbol = CreateAnimatedSymbol( symbol, anticipationView.transform.parent );
				// Make sure we didn't fail to find the symbolToAdd
				if ( animatedSymbol != null )
				{
					// Take into account the weighted symbol length, we want to spawn the animation at the top of the symbol
					float yOffset = anticipationView.CalculateSymbolOffset( anticipationView.WeightedSymbol.TotalPieces, anticipationView.WeightedSymbol.SubPiecePosition );
					Vector3 newPosition = anticipationView.transform.localPosition;
					newPosition.y = newPosition.y + yOffset;
					animatedSymbol.transform.localPosition = newPosition;

					// Remove the underlying symbol
					anticipationView.gameObject.SetActive( false );

					HighlightedBonusSymbol highlight = new HighlightedBonusSymbol();
					highlight.Instance = animatedSymbol;
					highlight.Symbol = anticipationView;
					HighlightedBonusSymbols.Add( highlight );
				}
			}
		}
	}
	
	protected virtual void OnAllReelsStopped()
	{
		View.Root.Sound.Stop( Sound.ReelSpin );
		// Clearing again later is harmless because both lists are emptied here.
		ClearAnticipation();
		ClearHighlightedBonusSymbols();
		View.Machine.Config.ResetSymbolHitCounts();

		Complete();
	}

	private bool IsReelViewLocked( SimpleReelView reelView )
	{
		LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels( View.Machine.Config.Name );
		if ( lockedReels.Length == 0 )
			return false;

		int reelIndex = View.Reels.IndexOf( reelView );
		if ( reelIndex < 0 )
			return false;

		var lockedReelBuff = lockedReels.FirstOrDefault( b => b.ReelIndex == reelIndex );
		if ( lockedReelBuff == null )
			return false;

		// Example: with TotalTurns 5, TurnsRemaining 4 is not treated as locked but 3 is, so a
		// reel follows the stop curve on the first turn of a lock.
		return ( lockedReelBuff.TurnsRemaining < lockedReelBuff.TotalTurns - 1 );
	}

	private void TrySpawnSymbolsOnStop( SimpleReelView reelView )
	{
		TrySpawnAnticipationSymbols( reelView );

		FlushVFXHelper.TrySpawnFlushSymbols( View, reelView, View.FinalFlushSpawnData, View.FlushVFXInstances );

		TrySpawnMissionCollectSymbol( reelView );
	}
	
	private void TrySpawnAnticipationSymbols( SimpleReelView reelView )
	{
		int reelIndex = View.Reels.IndexOf( reelView );

		AnticipationResults anticipationResults = View.LastSpinResult.Spin.Result.AnticipationResults;
		MachineSymbols machineSymbols = View.LastSpinResult.Spin.Result.MachineSymbols;
		bool alwaysShowOnLine = false;
		List<int> finalPositions = View.LastSpinResult.Spin.Result.FinalPositions;

		int expectedIndex = View.Machine.Config.VisibleSymbolsPerReel;
		// Example: 3 visible rows give centre row 1, and 4 give row 2.
		int centerValue = expectedIndex / 2;
		
		// The machine has configured symbols to always appear when they stop in the center position, regardless of anticipation
		foreach ( NamedPrefab anticipationType in View.SymbolAnticipations )
		{
			if ( !anticipationType.AlwaysShowOnLine )
				continue;

			// This is set for any AlwaysShowOnLine entry, even one that does not match. The
			// regular anticipation below is then skipped for the whole reel.
			alwaysShowOnLine = true;

			// NOTE: This only works for specific machines. If you need to use this in a different machine type, re-evaluate this check
			Symbol symbolToAdd = machineSymbols[ reelIndex ][ centerValue ];
			if ( symbolToAdd == null || symbolToAdd.Name != anticipationType.Name )
				continue;

			SpawnAnticipationPrefab( new Point2( reelIndex, centerValue ), symbolToAdd );
		}

		// Symbols that always show on the line replace the regular anticipation symbols
		if ( alwaysShowOnLine )
			return;

		// This machine type does not have any anticipation symbols, so we have nothing to do here
		if( anticipationResults == null || machineSymbols == null || anticipationResults.Symbols == null )
			return;

		// Keep only the points on this reel, then one point per row, so that each cell gets a
		// single prefab.
		Point2[] uniqueColumnsOfInterest = (from p in anticipationResults.Symbols
                      where p.x == reelIndex
                      select p).ToArray();

		uniqueColumnsOfInterest = (from p in uniqueColumnsOfInterest
                            group p by p.y into uniqueRow
                            select uniqueRow.First()).ToArray();
        if ( uniqueColumnsOfInterest.Length == 0 )
            return;

        for( int i = 0; i < uniqueColumnsOfInterest.Length; i++ )
        {
        	Point2 point = uniqueColumnsOfInterest[ i ];
			Symbol symbolToAdd = machineSymbols[ (int)point.x ][ (int)point.y ];
        	SpawnAnticipationPrefab( point, symbolToAdd );
        }
	}

	private void SpawnAnticipationPrefab( Point2 point, Symbol symbol )
	{
		GameObject anticipationPrefab = null;

		if ( point == null || symbol == null )
			return;

		// The below code is slightly duplicated from TrySpawnSymbolAnticipation in MachineViewManager
		string anticipatingSymbolName = symbol.Name.ToLower();
		// The names are compared without case. The machine-wide "_anticipation_hit" prefab is only
		// a fallback.
		var fullMatch = View.SymbolAnticipations.FirstOrDefault( p => p.Name != null && p.Name.ToLower() == anticipatingSymbolName );
		if ( fullMatch != null )
		{
			anticipationPrefab = fullMatch.Prefab;
		}
		
		if ( anticipationPrefab == null )
		{
			anticipationPrefab = View.LoadAsset<GameObject>( "VFX_" + this.Config.Name + "_anticipation_hit" );
		}

		// If a prefab was found, spawn it over the symbol
		if ( anticipationPrefab != null )
		{
			SimpleReelView reelView = View.Reels[ (int)point.x ];
			SimpleSymbol symbolAtIndex = reelView.GetSymbolAtIndex( (int)point.y );

			GameObject go = Util.InstantiateOnParent( anticipationPrefab, reelView.transform );
			if ( go != null )
			{
				if ( symbolAtIndex != null )
				{
					// Without a symbol at that index, the instance stays at the reel's origin.
					go.transform.position = symbolAtIndex.transform.position;
				}

				AnticipationInstances.Add( go );
			}
		}
	}

	private void ClearHighlightedBonusSymbols()
	{
		// Each hidden reel symbol is shown again before its animated copy is destroyed.
		foreach ( var highlightedBonusSymbol in HighlightedBonusSymbols )
		{
			// Bring back the reel symbol
			highlightedBonusSymbol.Symbol.gameObject.SetActive( true );
			UnityEngine.Object.Destroy( highlightedBonusSymbol.Instance );
		}

		// Emptied so that a second call does nothing.
		HighlightedBonusSymbols.Clear();
	}

	
	// Spawns an animated version of a given symbol
	private GameObject CreateAnimatedSymbol( Symbol symbol, Transform transform )
	{
		// The magic naming convention for the animated symbols is "VFX_Win_" followed by the substring of the original artAsset
		string prefabToLoad = View.Root.MachineName + "Animations/" + "VFX_Win_" + symbol.ArtAsset.Replace( "symbol_", string.Empty );
		GameObject prefab = View.LoadAsset<GameObject>( prefabToLoad );

		if ( prefab == null )
		{
			UnityEngine.Debug.LogError( "Failed to find animated symbol: " + prefabToLoad );
			return null;
		}

		return Util.InstantiateOnParent( prefab, transform );
	}
	
	private void ClearAnticipation()
	{
		foreach ( GameObject instance in AnticipationInstances )
		{
			UnityEngine.Object.Destroy( instance );
		}

		AnticipationInstances.Clear();
	}
	
	/// <summary>
	/// Returns true when the caller should skip the symbol hit sounds. Under QuickStop, only the
	/// first reel to stop plays a sound.
	/// </summary>
	private bool PlayReelStopSound( SimpleReelView reelView )
	{
		if ( QuickStop )
		{
			if ( PlayedQuickStopSoundOnce ) // Don't play this multiple times when we fast-forward spins
				return true;

			PlayedQuickStopSoundOnce = true;
		}

		bool ignoredReelStopSound = false;
		// Look in any anticipation events to gather the reel hit noise data
		AnticipationResults antResults = View.LastSpinResult.Spin.Result.AnticipationResults;
		int reelVIndex = View.Reels.IndexOf( reelView );
		bool reelIsLocked = false;
		LockedReelBuff[] lockedReels = UserManager.Instance.User.BuffManager.GetLockedReels( View.Machine.Config.Name, View.Machine.Config.MachineType );
		foreach ( LockedReelBuff lockedReelBuff in lockedReels )
		{
			if ( lockedReelBuff.ReelIndex == reelVIndex )
			{
				reelIsLocked = true;
				break;
			}
		}

		// The lock state matters only when there are no anticipation symbols.
		if ( antResults != null && antResults.Symbols != null && antResults.Symbols.Count > 0 )
		{
			var symbolsInQuestion = false;
			foreach ( Point2 point in antResults.Symbols )
			{
				if ( (int)point.x == reelVIndex )
				{
					symbolsInQuestion = true;
					break;
				}
			}

			if ( symbolsInQuestion )
			{
				if ( antResults.HitSound != null && antResults.HitSound != "" )
				{
					// Play hit noise
					View.Root.Sound.Play( antResults.HitSound, true );
					ignoredReelStopSound = true;
				}
				else
				{
					// play generic reel stop sound
					View.Root.Sound.Play( Sound.ReelStop, false, reelVIndex );
				}
			}
			else
			{
				// Play regular reel stop sound
				View.Root.Sound.Play( Sound.ReelStop, false, reelVIndex );
			}
		}
		// If there is no anticipation, still complete normally, but only if we don't have any locked reels on.
		// In the event we do have locked reels, they already play their reel stopped sounds, so we don't want to play it twice.
		else if ( !reelIsLocked )
		{
			// Play regular reel stop sound
			View.Root.Sound.Play( Sound.ReelStop, false, reelVIndex );
		}

		return ignoredReelStopSound;
	}
	
	
	/// <summary>
	/// Mission check marks are spawned only while a collect-symbols mission is active.
	/// </summary>
	private void TrySpawnMissionCollectSymbol( SimpleReelView reelView )
	{
		if (MissionManager.Instance.ActiveMission is CollectSymbolsMission)
		{
			CollectSymbolsMission mission = MissionManager.Instance.ActiveMission as CollectSymbolsMission;

			List<SimpleSymbol> symbolViews = reelView.GetSymbolViews();
			int reelViewIndex = View.Reels.IndexOf( reelView );
			
			bool symbolMatchFound = false;

			if ( mission.OnlyOnWin )
			{
				List<SymbolWithPosition> winningSymbols = new List<SymbolWithPosition>();
				// Only if we landed on a winning payline
				foreach ( var winning in View.LastSpinResult.Spin.Result.Winnings )
				{
					if ( winning as WinningLine != null )
					{
						foreach ( var symbol in ( winning as WinningLine ).GetWinningPaylineSymbols() )
						{
							SymbolWithPosition symbolWithPos = symbol;
							// A symbol can lie on several winning lines, so positions are
							// deduplicated across all of them.
							if ( symbolWithPos.Symbol.Name == mission.Symbol && !winningSymbols.Exists( prev => prev.x == symbolWithPos.x && prev.y == symbolWithPos.y ) ) // and the mission symbol matches the currenly looked at symbol
							{
								winningSymbols.Add( symbolWithPos ); // don't look at the same winning symbol multiple times
								if( symbolWithPos.x == reelViewIndex ) 
								{
									symbolMatchFound = true;
									SpawnMissionCollectSymbol( reelView, reelViewIndex, symbolWithPos.y);
								}
							}
						}
					}
				}
			}
			else
			{
				for (int visibleIndex = 0; visibleIndex < View.Machine.Config.VisibleSymbolsPerReel; visibleIndex++)
				{
					if (reelView.GetSymbolAtIndex(visibleIndex).SymbolName == mission.Symbol)
					{
						MachineMask disabledMask = View.Machine.Config.Paylines[ 0 ].DisabledMask;
						// Bounds are checked so that a short mask cannot throw here.
						if ( disabledMask != null && disabledMask.Count > reelViewIndex && disabledMask[ reelViewIndex ].Count > visibleIndex && disabledMask[ reelViewIndex ][ visibleIndex ] )
						{ continue; }

						symbolMatchFound = true;
						SpawnMissionCollectSymbol( reelView, reelViewIndex, visibleIndex);
					}
				}
			}

			//play green check sound
			if ( symbolMatchFound )
			{
				View.Root.Sound.Play(Sound.Mission);
			}
						
		}
	}

	private void SpawnMissionCollectSymbol( SimpleReelView reelView, int reelIndex, int visibleIndex)
	{
		// Symbols sit at around -3 in local space. To bring forward
		// the check mark, we'll negatively offset the z value.
		const float collectSymbolZOffset = -5f;
		
		// Get the check mark prefab
		string prefabToLoad = Config.Name + "Animations/" + "VFX_Collect";
		GameObject prefab = View.LoadAsset<GameObject>(prefabToLoad);
		Transform symbolTransform = reelView.GetSymbolAtIndex(visibleIndex).gameObject.transform;
		
		// Try to load the VFX
		if ( prefab != null )
		{
			if ( View.MissionCollectVFXInstances != null )
			{
				GameObject symbolCollectVFX = Util.InstantiateOnParent(prefab, View.Reels[reelIndex].transform);
				symbolCollectVFX.transform.localPosition = new Vector3(symbolTransform.localPosition.x, 
                                   symbolTransform.localPosition.y, collectSymbolZOffset);
				View.FlushVFXInstances.Add( symbolCollectVFX );
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("Mission collect symbol detected, but VFX is not found: " + prefabToLoad);
		}
		
	}
}
