/*
 * Applies one tint color to reel symbols as a view operation that finishes at once, without
 * waiting a frame.
 */
using System.Collections;
using UnityEngine;

using Engine;

public class TintReelsOperation : MachineViewOperation
{
	public TintReelsOperation(SimpleMachineView view, Color color) : base(view)
	{
		TintColor = color;
	}

	public MachineMask Mask { get; set; }
	private Color TintColor { get; set; }

	protected override IEnumerator Process()
	{
		// With a mask only the masked symbols are tinted; without one, every reel's symbols take
		// the tint.
		if ( Mask != null )
		{
			View.MaskSymbols( Mask, s => s.SetTint( TintColor ) );
		}
		else
		{
			for ( int reelIndex = 0; reelIndex < View.Reels.Count; ++reelIndex )
			{
				View.Reels[ reelIndex ].SetSymbolTint( TintColor );
			}
		}

		yield break;
	}
}
