// Stand-in for HOTween (Holoville): creates tweens and runs them. A hidden object kept across scene
// loads advances every tween by Time.deltaTime in each Update of the player loop; tweens whose target
// was destroyed are killed.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		public static EaseType defEaseType = EaseType.EaseOutQuad;

		static readonly List<ABSTweenComponent> s_Tweens = new List<ABSTweenComponent>();
		static HOTweenRunner s_Runner;

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms, false);
			Add(tweener);
			return tweener;
		}

		public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal)
		{
			return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));
		}

		public static Tweener From(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms, true);
			tweener.StartNow();
			tweener.Apply(0, 0, 0, 0);
			Add(tweener);
			return tweener;
		}

		public static int Kill()
		{
			return Kill(null, true);
		}

		public static int Kill(object p_target)
		{
			ABSTweenComponent tween = p_target as ABSTweenComponent;
			if (tween != null)
			{
				tween.Kill();
				return 1;
			}
			return Kill(p_target, false);
		}

		static int Kill(object p_target, bool p_all)
		{
			int count = 0;
			foreach (ABSTweenComponent tween in s_Tweens.ToArray())
			{
				Tweener tweener = tween as Tweener;
				if (p_all || (tweener != null && ReferenceEquals(tweener.target, p_target)))
				{
					tween.Kill();
					count++;
				}
			}
			return count;
		}

		public static List<Tweener> GetTweenersByTarget(object p_target, bool p_includeNestedTweens)
		{
			List<Tweener> found = new List<Tweener>();
			foreach (ABSTweenComponent tween in s_Tweens)
			{
				Collect(tween, p_target, p_includeNestedTweens, found);
			}
			return found;
		}

		static void Collect(ABSTweenComponent p_tween, object p_target, bool p_nested, List<Tweener> p_found)
		{
			Tweener tweener = p_tween as Tweener;
			if (tweener != null)
			{
				if (!tweener.m_Killed && ReferenceEquals(tweener.target, p_target))
				{
					p_found.Add(tweener);
				}
				return;
			}
			if (p_nested)
			{
				foreach (ABSTweenComponent child in ((Sequence)p_tween).Children)
				{
					Collect(child, p_target, true, p_found);
				}
			}
		}

		internal static void Add(ABSTweenComponent p_tween)
		{
			if (s_Runner == null)
			{
				GameObject go = new GameObject("HOTween");
				Object.DontDestroyOnLoad(go);
				s_Runner = go.AddComponent<HOTweenRunner>();
			}
			s_Tweens.Add(p_tween);
		}

		internal static void Remove(ABSTweenComponent p_tween)
		{
			s_Tweens.Remove(p_tween);
		}

		internal static void Update(float p_deltaTime)
		{
			foreach (ABSTweenComponent tween in s_Tweens.ToArray())
			{
				if (tween.TargetDestroyed)
				{
					tween.Kill();
				}
				else
				{
					tween.Advance(p_deltaTime);
				}
			}
		}
	}

	internal sealed class HOTweenRunner : MonoBehaviour
	{
		void Update()
		{
			// Every tween advances in Update by scaled Time.deltaTime; HOTween also lets each
			// tween run in LateUpdate, in FixedUpdate or independent of the time scale.
			HOTween.Update(Time.deltaTime);
		}
	}
}
