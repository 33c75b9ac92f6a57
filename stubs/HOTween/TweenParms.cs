// Stand-in for HOTween (Holoville): the settings of a tweener (properties, ease, delay, loops, callbacks).
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	// OnComplete with a TweenEvent is declared in this base so that a parameterless `delegate { }` binds to
	// TweenParms.OnComplete(TweenCallback): C# prefers an applicable method of the most derived class.
	public abstract class ABSTweenParms
	{
		internal Delegate m_OnComplete;

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function)
		{
			m_OnComplete = p_function;
			return (TweenParms)this;
		}
	}

	public class TweenParms : ABSTweenParms
	{
		sealed class PropData
		{
			public string Name;
			public object Value;
			public bool Relative;
		}

		readonly List<PropData> m_Props = new List<PropData>();
		EaseType m_EaseType = HOTween.defEaseType;
		AnimationCurve m_EaseCurve;
		float m_Delay;
		int m_Loops = 1;
		LoopType m_LoopType;
		bool m_SpeedBased;
		Delegate m_OnUpdate;

		public TweenParms Prop(string p_propName, object p_endValOrPlugin)
		{
			return Prop(p_propName, p_endValOrPlugin, false);
		}

		public TweenParms Prop(string p_propName, object p_endValOrPlugin, bool p_isRelative)
		{
			m_Props.Add(new PropData { Name = p_propName, Value = p_endValOrPlugin, Relative = p_isRelative });
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			m_EaseType = p_easeType;
			m_EaseCurve = null;
			return this;
		}

		public TweenParms Ease(AnimationCurve p_easeAnimationCurve)
		{
			m_EaseCurve = p_easeAnimationCurve;
			return this;
		}

		public TweenParms Delay(float p_delay)
		{
			m_Delay = p_delay;
			return this;
		}

		public TweenParms Loops(int p_loops)
		{
			m_Loops = p_loops;
			return this;
		}

		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			m_Loops = p_loops;
			m_LoopType = p_loopType;
			return this;
		}

		public TweenParms SpeedBased()
		{
			m_SpeedBased = true;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
		{
			m_OnUpdate = p_function;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			m_OnComplete = p_function;
			return this;
		}

		internal void ApplyTo(Tweener p_tweener, float p_duration)
		{
			p_tweener.duration = m_SpeedBased ? 0 : p_duration;
			p_tweener.m_Speed = m_SpeedBased ? p_duration : 0;
			p_tweener.m_Delay = m_Delay;
			p_tweener.m_Loops = m_Loops;
			p_tweener.loopType = m_LoopType;
			p_tweener.m_OnUpdate = m_OnUpdate;
			p_tweener.m_OnComplete = m_OnComplete;
			foreach (PropData prop in m_Props)
			{
				ABSTweenPlugin plugin = prop.Value as ABSTweenPlugin ?? new PlugValue(prop.Value, prop.Relative);
				plugin.Init(p_tweener, prop.Name, m_EaseType, m_EaseCurve, p_duration);
				p_tweener.m_Plugins.Add(plugin);
			}
		}
	}
}
