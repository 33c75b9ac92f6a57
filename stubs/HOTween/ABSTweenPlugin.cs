// Stand-in for HOTween (Holoville): the base of the property plug-ins. A plug-in reads and writes one
// field or property of the target by reflection; the project's own PlugDouble derives from it.
using System;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Easing;
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		protected object _startVal;
		protected object _endVal;
		protected float _duration;
		protected bool isRelative;
		protected Tweener tweenObj;
		protected TweenDelegate.EaseFunc ease;

		EaseType? m_EaseType;
		AnimationCurve m_EaseCurve;
		object m_Target;
		PropertyInfo m_Property;
		FieldInfo m_Field;
		bool m_Started;

		protected ABSTweenPlugin(object p_endVal, bool p_isRelative)
		{
			_endVal = p_endVal;
			isRelative = p_isRelative;
		}

		protected ABSTweenPlugin(object p_endVal, EaseType p_easeType, bool p_isRelative) : this(p_endVal, p_isRelative)
		{
			m_EaseType = p_easeType;
		}

		protected ABSTweenPlugin(object p_endVal, AnimationCurve p_easeAnimCurve, bool p_isRelative) : this(p_endVal, p_isRelative)
		{
			m_EaseCurve = p_easeAnimCurve;
		}

		protected abstract object startVal { get; set; }

		protected abstract object endVal { get; set; }

		protected abstract float GetSpeedBasedDuration(float p_speed);

		protected abstract void SetChangeVal();

		protected abstract void SetIncremental(int p_diffIncr);

		protected abstract void SetIncrementalRestart();

		protected abstract void DoUpdate(float p_totElapsed);

		internal Type ValueType
		{
			get { return m_Property != null ? m_Property.PropertyType : m_Field.FieldType; }
		}

		protected object GetValue()
		{
			return m_Property != null ? m_Property.GetValue(m_Target, null) : m_Field.GetValue(m_Target);
		}

		protected void SetValue(object p_value)
		{
			Type type = ValueType;
			if (p_value != null && p_value.GetType() != type && p_value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
			{
				p_value = Convert.ChangeType(p_value, type);
			}
			if (m_Property != null)
			{
				m_Property.SetValue(m_Target, p_value, null);
			}
			else
			{
				m_Field.SetValue(m_Target, p_value);
			}
		}

		internal void Init(Tweener p_tweenObj, string p_propName, EaseType p_easeType, AnimationCurve p_easeCurve, float p_duration)
		{
			tweenObj = p_tweenObj;
			m_Target = p_tweenObj.target;
			_duration = p_duration;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = m_Target.GetType(); t != null && m_Property == null && m_Field == null; t = t.BaseType)
			{
				m_Property = t.GetProperty(p_propName, flags);
				m_Field = m_Property == null ? t.GetField(p_propName, flags) : null;
			}
			if (m_Property == null && m_Field == null)
			{
				throw new ArgumentException("HOTween: " + m_Target.GetType().Name + " has no field or property named \"" + p_propName + "\"");
			}
			if (m_EaseCurve == null && m_EaseType == null)
			{
				m_EaseCurve = p_easeCurve;
				m_EaseType = p_easeType;
			}
			ease = m_EaseCurve != null ? EaseFunctions.FromCurve(m_EaseCurve) : EaseFunctions.Get(m_EaseType.Value);
		}

		internal void Startup(float p_speed, bool p_onlyCalcSpeedBasedDur)
		{
			if (m_Started)
			{
				return;
			}
			m_Started = !p_onlyCalcSpeedBasedDur;
			if (tweenObj.isFrom)
			{
				object to = _endVal;
				endVal = GetValue();
				startVal = to;
			}
			else
			{
				endVal = _endVal;
				startVal = GetValue();
			}
			SetChangeVal();
			if (p_speed > 0)
			{
				_duration = GetSpeedBasedDuration(p_speed);
			}
		}

		internal float Duration
		{
			get { return _duration; }
		}

		internal void Update(float p_totElapsed)
		{
			DoUpdate(p_totElapsed > _duration ? _duration : p_totElapsed);
		}
	}
}
