// Stand-in for HOTween (Holoville): a tween of one target's fields/properties, made by HOTween.To/From.
using System.Collections.Generic;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween
{
	public class Tweener : ABSTweenComponent
	{
		internal readonly List<ABSTweenPlugin> m_Plugins = new List<ABSTweenPlugin>();
		internal float m_Speed;

		internal Tweener(object p_target, float p_duration, TweenParms p_parms, bool p_isFrom)
		{
			target = p_target;
			isFrom = p_isFrom;
			easeOvershootOrAmplitude = 1.70158f;
			p_parms.ApplyTo(this, p_duration);
		}

		internal object target { get; private set; }

		public bool isFrom { get; private set; }

		public float easeOvershootOrAmplitude { get; private set; }

		public float easePeriod { get; private set; }

		internal override bool TargetDestroyed
		{
			get
			{
				UnityEngine.Object unityTarget = target as UnityEngine.Object;
				return !ReferenceEquals(unityTarget, null) && unityTarget == null;
			}
		}

		internal override void Startup()
		{
			StartPlugins(false);
		}

		internal void StartPlugins(bool p_onlyCalcSpeedBasedDur)
		{
			foreach (ABSTweenPlugin plugin in m_Plugins)
			{
				plugin.Startup(m_Speed, p_onlyCalcSpeedBasedDur);
			}
			if (m_Speed > 0)
			{
				float longest = 0;
				foreach (ABSTweenPlugin plugin in m_Plugins)
				{
					if (plugin.Duration > longest)
					{
						longest = plugin.Duration;
					}
				}
				duration = longest;
			}
		}

		internal override void Apply(float p_prevPosition, int p_prevLoop, float p_position, int p_loop)
		{
			if (TargetDestroyed)
			{
				return;
			}
			foreach (ABSTweenPlugin plugin in m_Plugins)
			{
				plugin.Update(p_position);
			}
		}
	}
}
