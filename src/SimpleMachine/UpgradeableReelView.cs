/*
 * Scrolls the reel's SymbolViews the way SimpleReelView does, but assigns every symbol through
 * SetUpgradedSymbol with the reel's SlotConfig so UserManager chooses the art. Update moves every
 * symbol down by velocity and wraps symbols that leave the buffered window to the far end with the
 * next symbol. While stopping, once the stop index is reached, it halts when the top symbol
 * reaches its rest position, snaps all positions and raises OnReelStopped.
 */
using UnityEngine;
using System;
using Engine;
using System.Linq;

public class UpgradeableReelView : SimpleReelView
{
	void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		if (VelocityY == 0)
		{
			// follow curve instead
			if (FollowingCurve != null)
			{
				UpdateCurve();
			}

			return;
		}
		
		// during stop phase, move less distances per iteration for more granularity
		int steps = 1;
		// The speed is scaled by 50 and by frame time, so the distance per frame follows the frame
		// rate.
		float distanceThisUpdate = VelocityY * Time.deltaTime * 50f;
		if (StopIndex != -1 && distanceThisUpdate > HalfSymbolHeight)
		{
			// For example, 130 units against a half height of 50 gives 3 substeps of about 43.3,
			// so no symbol skips past the stop check within one frame.
			steps = Math.Max(1, Mathf.CeilToInt((float)distanceThisUpdate / (float)HalfSymbolHeight));
			distanceThisUpdate = distanceThisUpdate / steps;
		}
	
		for (int j = 0; j < steps; j++)
		{
			foreach (var symbol in SymbolViews)
			{
				// update position
				var position = symbol.transform.localPosition;
				position.y -= distanceThisUpdate;
				
				// figure out where it is
				int visibleIndex = GetVisibleIndexFromPosition(position.y);
				
				// hit the top?
				if (visibleIndex >= VisibleSymbolHeight + BUFFER_SYMBOL_COUNT)
				{
					// Moves the symbol by the full strip length. With 7 views of height 100 it
					// jumps 700 units and is given a fresh symbol.
					position.y += SymbolViews.Count * SymbolHeight;
					visibleIndex = GetVisibleIndexFromPosition(position.y);
					WeightedSymbol symbolToSet = GetNextSymbol();
					symbol.SetUpgradedSymbol(symbolToSet, SlotConfig);
				}
				// hit the bottom?
				else if (visibleIndex < -BUFFER_SYMBOL_COUNT)
				{
					position.y -= SymbolViews.Count * SymbolHeight;
					visibleIndex = GetVisibleIndexFromPosition(position.y);
					WeightedSymbol symbolToSet = GetNextSymbol();
					symbol.SetUpgradedSymbol(symbolToSet, SlotConfig);
				}
				
				symbol.transform.localPosition = position;
				symbol.VisibleIndex = visibleIndex;
			}
			
			if (StopIndex != -1)
			{
				if (CurrentIndex == StopIndex)
				{
					if (StopQueue.Count == 0)
					{
						// stop if the top symbol is visible at least halfway
						float topSymbolStopPosition = GetVisibleStopPosition(0);
						// Symbols move downward, so reaching the stop position means y has fallen
						// to it or below.
						SimpleSymbol topSymbol = SymbolViews.FirstOrDefault(s => s.VisibleIndex == 0 && s.transform.localPosition.y <= topSymbolStopPosition);
						if (topSymbol != null)
						{
							VelocityY = 0;
							NextVelocity = 0;
							StopIndex = -1;

							ResetSymbolPositions();
							if (OnReelStopped != null)
							{
								OnReelStopped(this);
							}
							// Leaves any remaining substeps of this frame unrun once the reel has
							// stopped.
							break;
						}
					}
				}
			}
		}
		
		// update velocity using last known value using acceleration
		if (VelocityY != NextVelocity)
		{
			// The new velocity takes effect only from the next frame's movement.
			VelocityY = NextVelocity;
		}
	}
	
	public void UpdateSymbols()
	{
		foreach (SimpleSymbol symbol in SymbolViews)
		{
			symbol.SetUpgradedSymbol(symbol.WeightedSymbol, SlotConfig);
		}
	}
	
	public override void SetPosition(int topReelIndex)
	{
		CurrentIndex = topReelIndex;
		
		// Starts above the top row so buffer views are filled too. For example, top index 10 with
		// one buffer symbol gives view 0 the strip index 9 and visible index -1.
		int topSymbolIndex = topReelIndex - BUFFER_SYMBOL_COUNT;
		
		for (int i = 0; i < SymbolViews.Count; i++)
		{
			int visibleIndex = i - BUFFER_SYMBOL_COUNT;
			var symbol = SymbolViews[i];
			WeightedSymbol currentSymbol = GetSymbolSafely(topSymbolIndex + i);
			symbol.SetUpgradedSymbol(currentSymbol, SlotConfig);
			symbol.VisibleIndex = visibleIndex;

			var position = symbol.transform.localPosition;
			position.x = 0;
			position.y = GetVisibleStopPosition(visibleIndex);
			position.z = 0;
			symbol.transform.localPosition = position;
		}
	}

	public override void SetSymbolAtIndex(int visibleIndex, Symbol symbol)
	{
		for (int i = 0; i < SymbolViews.Count; i++)
		{
			if (SymbolViews[i].VisibleIndex == visibleIndex)
			{
				// The new WeightedSymbol has only Symbol set. Only the first view at that visible
				// index changes.
				WeightedSymbol wSymbol = new WeightedSymbol(){Symbol = symbol};
				SymbolViews[i].SetUpgradedSymbol(wSymbol, SlotConfig);
				break;
			}
		}
	}
}
