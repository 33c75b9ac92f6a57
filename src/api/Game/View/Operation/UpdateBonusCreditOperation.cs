/*
 * Writes a rounded scatter value into an optional bonus text mesh, then yields one frame before
 * the operation ends; it can be skipped.
 */
using System;
using System.Collections;

public class UpdateBonusCreditOperation : MachineViewOperation
{
	public UpdateBonusCreditOperation( SimpleMachineView view, double scatterValue, tk2dTextMesh bonusText ) : base( view )
	{
		Skippable = true;
		BonusText = bonusText;
		ScatterValue = scatterValue;
	}
	
	private tk2dTextMesh BonusText { get; set; }
	private double ScatterValue { get; set; }

	protected override IEnumerator Process()
	{
		if ( BonusText != null )
		{
			// Math.Round defaults to banker's rounding, so 2.5 shows as 2 and 3.5 as 4.
			BonusText.text = Math.Round( ScatterValue ).ToString();
		}
		yield return null;
	}
}
