using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

/// <summary>
/// The HUD experience bar: the level reached with Exp and the part of the way to the next level.
/// </summary>
public class LevelUI : MonoBehaviour
{
	private const float AnimationSeconds = 1f;

	public tk2dTextMesh LevelText;
	public tk2dSlicedSprite FillSlice;
	public tk2dSlicedSprite BackgroundSlice;
	public GameObject Diamonds;

	private double exp;
	private Tweener ExpTween { get; set; }

	public double Exp
	{
		get { return exp; }
		set
		{
			exp = value;
			ShowExp(exp);
		}
	}

	/// <summary>
	/// Rolls the bar up to the new experience after the delay.
	/// </summary>
	public void StartAnimation(double value, float delay)
	{
		ClearAnimations();
		ExpTween = HOTween.To(this, AnimationSeconds, new TweenParms()
			.Prop("Exp", new PlugDouble(value))
			.Delay(delay)
			.OnComplete(() => ExpTween = null));
	}

	public void ClearAnimations()
	{
		if (ExpTween != null)
		{
			ExpTween.Kill();
			ExpTween = null;
		}
	}

	private void ShowExp(double value)
	{
		LevelWithPercentage level = GameConfig.Instance.CalculateLevelForExp(value);

		if (LevelText != null)
		{
			LevelText.text = level.Level.LevelNum.ToString();
			LevelText.Commit();
		}

		if (FillSlice != null && BackgroundSlice != null)
		{
			FillSlice.dimensions = new Vector2(BackgroundSlice.dimensions.x * level.Percent, FillSlice.dimensions.y);
		}
	}
}
