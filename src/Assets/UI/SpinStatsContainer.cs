/*
 * Shows one slot symbol's name, picture and a winnings figure that counts up over time. Increment
 * starts a HOTween sequence that drives the RollupAmount property by name, and the property setter
 * rewrites the label on every tween update.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class SpinStatsContainer : MonoBehaviour 
{
	public tk2dSprite SymbolPic;
	public tk2dTextMesh SymbolName;
	public tk2dTextMesh SymbolWinnings;

	private Sequence TweenSequence;
	/// <summary>
	/// Last value asked for, not the value now shown mid-tween.
	/// </summary>
	private double TargetAmount = 0;

	private double rollup=0;
    public double RollupAmount
    {
        get
        {
            return rollup;
        }
        set
        {
            rollup = value;
            FormatAmount(rollup);
        }
    }

	public void Init(Engine.Symbol symbol, tk2dSpriteCollectionData artset, double amount, string machineName)
	{
		if(SymbolName != null)
		{
			SymbolName.text = symbol.Name;
		}
		if(SymbolPic != null && artset != null && machineName != null)
		{
			UserManager.Instance.SetUpgradedSymbolAsset(symbol, SymbolPic, artset, machineName);
		}
		if(SymbolWinnings != null)
		{
			// Absolute amount over three seconds, counting up from the current rollup (0 for a new
			// container).
			Increment(amount, false, 3);
		}
	}

	public void Increment(double creditAmount, bool delta = false, float durationSeconds = 1.0f)
	{
		// Stops any running count, so two tweens never write the label at once.
		if (TweenSequence != null)
		{
			TweenSequence.Kill();
		}

		double targetAmount = 0;
		if(!delta)
		{
			targetAmount = creditAmount;
		}
		else
		{
			// Deltas add to the last target: with target 100 and the display at 60, Increment(50,
			// true) counts toward 150.
			targetAmount = TargetAmount + creditAmount;
		}
		TargetAmount = targetAmount;
		
        TweenSequence = new Sequence();
        TweenSequence.Append(HOTween.To(this, durationSeconds, new TweenParms().Prop("RollupAmount", new PlugDouble(TargetAmount)).Ease(EaseType.Linear)));
		TweenSequence.Play();
	}

	private void FormatAmount(double creditAmount)
	{
		if (SymbolWinnings != null)
		{
			// Casts to float and floors, so 12.7 shows as 12 credits.
			SymbolWinnings.text = Util.CreditFormat(Mathf.Floor((float)creditAmount));
		}
	}
}
