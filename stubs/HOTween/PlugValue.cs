// Stand-in for HOTween (Holoville): the plug-in used when a Prop is given a plain value. It tweens
// float, double, int, long, Vector2, Vector3, Color, Rect and Quaternion (through Euler angles)
// component by component.
using System;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	internal sealed class PlugValue : ABSTweenPlugin
	{
		double[] m_Start;
		double[] m_End;
		double[] m_Change;

		public PlugValue(object p_endVal, bool p_isRelative) : base(p_endVal, p_isRelative)
		{
		}

		protected override object startVal
		{
			get { return _startVal; }
			set
			{
				m_Start = ToComponents(value);
				if (tweenObj.isFrom && isRelative)
				{
					for (int i = 0; i < m_Start.Length; i++)
					{
						m_Start[i] += m_End[i];
					}
				}
				_startVal = value;
			}
		}

		protected override object endVal
		{
			get { return _endVal; }
			set
			{
				m_End = ToComponents(value);
				_endVal = value;
			}
		}

		protected override float GetSpeedBasedDuration(float p_speed)
		{
			double length = 0;
			foreach (double c in m_Change)
			{
				length += c * c;
			}
			return (float)(Math.Sqrt(length) / p_speed);
		}

		protected override void SetChangeVal()
		{
			m_Change = new double[m_End.Length];
			for (int i = 0; i < m_Change.Length; i++)
			{
				m_Change[i] = isRelative && !tweenObj.isFrom ? m_End[i] : m_End[i] - m_Start[i];
			}
		}

		protected override void SetIncremental(int p_diffIncr)
		{
			for (int i = 0; i < m_Start.Length; i++)
			{
				m_Start[i] += m_Change[i] * p_diffIncr;
			}
		}

		protected override void SetIncrementalRestart()
		{
			m_Start = ToComponents(GetValue());
		}

		protected override void DoUpdate(float p_totElapsed)
		{
			double f = ease(p_totElapsed, 0, 1, _duration, tweenObj.easeOvershootOrAmplitude, tweenObj.easePeriod);
			double[] v = new double[m_Start.Length];
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = m_Start[i] + m_Change[i] * f;
			}
			SetValue(FromComponents(v));
		}

		double[] ToComponents(object value)
		{
			if (value is Vector3)
			{
				Vector3 v = (Vector3)value;
				return new double[] { v.x, v.y, v.z };
			}
			if (value is Vector2)
			{
				Vector2 v = (Vector2)value;
				return ValueType == typeof(Vector3) ? new double[] { v.x, v.y, 0 } : new double[] { v.x, v.y };
			}
			if (value is Quaternion)
			{
				return ToComponents(((Quaternion)value).eulerAngles);
			}
			if (value is Color)
			{
				Color c = (Color)value;
				return new double[] { c.r, c.g, c.b, c.a };
			}
			if (value is Rect)
			{
				Rect r = (Rect)value;
				return new double[] { r.x, r.y, r.width, r.height };
			}
			return new double[] { Convert.ToDouble(value) };
		}

		object FromComponents(double[] v)
		{
			Type type = ValueType;
			if (type == typeof(Vector3))
			{
				return new Vector3((float)v[0], (float)v[1], (float)v[2]);
			}
			if (type == typeof(Vector2))
			{
				return new Vector2((float)v[0], (float)v[1]);
			}
			if (type == typeof(Quaternion))
			{
				return Quaternion.Euler((float)v[0], (float)v[1], (float)v[2]);
			}
			if (type == typeof(Color))
			{
				return new Color((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
			}
			if (type == typeof(Rect))
			{
				return new Rect((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
			}
			if (type == typeof(int) || type == typeof(long))
			{
				return Convert.ChangeType(Math.Round(v[0]), type);
			}
			return Convert.ChangeType(v[0], type);
		}
	}
}
