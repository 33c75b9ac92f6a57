// Stand-in for 2D Toolkit (tk2d): scrollable area, toggle button, text input, progress bar, mask,
// tween/sound items and sprite animator: plain holders of their values.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes
	{
		XAxis,
		YAxis,
	}

	public GameObject contentContainer;

	public Axes scrollAxes = Axes.YAxis;

	float m_Value;

	public float ContentLength { get; set; }

	public float VisibleAreaLength { get; set; }

	public float PageSize { get; set; }

	public event Action<int> OnPageLanded;

	public float Value
	{
		get { return m_Value; }
		set
		{
			m_Value = Mathf.Clamp01(value);
			if (contentContainer != null)
			{
				Vector3 position = contentContainer.transform.localPosition;
				float offset = m_Value * Mathf.Max(ContentLength - VisibleAreaLength, 0);
				if (scrollAxes == Axes.XAxis)
				{
					position.x = -offset;
				}
				else
				{
					position.y = offset;
				}
				contentContainer.transform.localPosition = position;
			}
		}
	}

	public float MeasureContentLength()
	{
		if (contentContainer == null)
		{
			return 0;
		}
		Transform content = contentContainer.transform;
		float high = 0;
		float low = 0;
		for (int i = 0; i < content.childCount; i++)
		{
			Vector3 position = content.GetChild(i).localPosition;
			float along = scrollAxes == Axes.XAxis ? position.x : position.y;
			high = Mathf.Max(high, along);
			low = Mathf.Min(low, along);
		}
		return high - low;
	}
}

public class tk2dUIToggleButton : MonoBehaviour
{
	bool m_IsOn;

	public event Action<tk2dUIToggleButton> OnToggle;

	// What the inspector wires: a press on the toggle also sends this message, with the toggle, to the target object.
	// (Properties, so that placeholder wiring leaves them empty.)
	public GameObject sendMessageTarget { get; set; }
	public string SendMessageOnToggleMethodName { get; set; }

	public bool IsOn
	{
		get { return m_IsOn; }
		set
		{
			if (m_IsOn != value)
			{
				m_IsOn = value;
				if (OnToggle != null)
				{
					OnToggle(this);
				}
			}
		}
	}

	void Awake()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if (item != null)
		{
			item.OnClick += () =>
			{
				IsOn = !IsOn;
				if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnToggleMethodName))
				{
					sendMessageTarget.SendMessage(SendMessageOnToggleMethodName, this, SendMessageOptions.RequireReceiver);
				}
			};
		}
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	public string Text { get; set; } = "";
}

public class tk2dUIProgressBar : MonoBehaviour
{
	float m_Value;

	public float Value
	{
		get { return m_Value; }
		set { m_Value = Mathf.Clamp01(value); }
	}
}

public class tk2dUIMask : MonoBehaviour
{
	public float depth = 1;

	/// <summary>
	/// Build does nothing in this stub, unlike tk2d, where it builds the mask's mesh from the
	/// mask's size and depth.
	/// </summary>
	public void Build()
	{
	}
}

public class tk2dUITweenItem : MonoBehaviour
{
}

public class tk2dUISoundItem : MonoBehaviour
{
}

public class tk2dSpriteAnimator : MonoBehaviour
{
}
