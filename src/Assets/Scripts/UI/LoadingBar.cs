using UnityEngine;

/// <summary>
/// A progress bar: Value (0 to 1) sets the width of the fill against the background, Text its label.
/// </summary>
public class LoadingBar : MonoBehaviour, IScreenText
{
	public tk2dSlicedSprite Fill;
	public tk2dSlicedSprite Background;
	public tk2dTextMesh Label;
	float m_Value;

	public float Value
	{
		set
		{
			m_Value = value;
			if (Fill != null && Background != null)
			{
				Fill.dimensions = new Vector2(Background.dimensions.x * Mathf.Clamp01(value), Fill.dimensions.y);
			}
		}
	}

	public string Text
	{
		set
		{
			if (Label != null)
			{
				Label.text = value;
				Label.Commit();
			}
		}
	}

	public string ScreenText
	{
		get { return Mathf.RoundToInt(m_Value * 100) + "%"; }
	}
}
