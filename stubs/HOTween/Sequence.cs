// Stand-in for HOTween (Holoville): a timeline of tweens, intervals and callbacks. A new sequence waits
// for Play().
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class Sequence : ABSTweenComponent
	{
		sealed class Item
		{
			public float Start;
			public ABSTweenComponent Tween;
			public TweenDelegate.TweenCallback Callback;
			public bool Fired;
		}

		readonly List<Item> m_Items = new List<Item>();

		public Sequence() : this(null)
		{
		}

		public Sequence(SequenceParms p_parms)
		{
			isPaused = true;
			if (p_parms != null)
			{
				p_parms.ApplyTo(this);
			}
			HOTween.Add(this);
		}

		public void Append(ABSTweenComponent p_twMember)
		{
			Insert(duration, p_twMember);
		}

		public void AppendInterval(float p_duration)
		{
			duration += p_duration;
		}

		public void AppendCallback(TweenDelegate.TweenCallback p_callback)
		{
			m_Items.Add(new Item { Start = duration, Callback = p_callback });
		}

		public void Insert(float p_time, ABSTweenComponent p_twMember)
		{
			p_twMember.m_InSequence = true;
			HOTween.Remove(p_twMember);
			Tweener tweener = p_twMember as Tweener;
			if (tweener != null && tweener.m_Speed > 0)
			{
				tweener.StartPlugins(true);
			}
			m_Items.Add(new Item { Start = p_time, Tween = p_twMember });
			duration = Math.Max(duration, p_time + p_twMember.FullDuration);
		}

		internal IEnumerable<ABSTweenComponent> Children
		{
			get
			{
				foreach (Item item in m_Items)
				{
					if (item.Tween != null && !item.Tween.m_Killed)
					{
						yield return item.Tween;
					}
				}
			}
		}

		public void Clear()
		{
			OnKilled();
			m_Items.Clear();
			duration = 0;
		}

		internal override void OnKilled()
		{
			foreach (Item item in m_Items)
			{
				if (item.Tween != null)
				{
					item.Tween.Kill();
				}
			}
		}

		internal override void Startup()
		{
		}

		internal override void Apply(float p_prevPosition, int p_prevLoop, float p_position, int p_loop)
		{
			if (p_loop != p_prevLoop)
			{
				bool yoyo = loopType == LoopType.Yoyo;
				MoveTo(p_prevPosition, yoyo && p_prevLoop % 2 == 1 ? 0 : duration);
				if (!yoyo)
				{
					for (int i = m_Items.Count - 1; i >= 0; i--)
					{
						m_Items[i].Fired = false;
						ABSTweenComponent tween = m_Items[i].Tween;
						if (tween != null && tween.m_Started && !tween.m_Killed && !tween.TargetDestroyed)
						{
							tween.GoTo(tween.m_Delay, false);
						}
					}
				}
				p_prevPosition = yoyo && p_prevLoop % 2 == 0 ? duration : 0;
			}
			MoveTo(p_prevPosition, p_position);
		}

		void MoveTo(float p_from, float p_to)
		{
			foreach (Item item in m_Items.ToArray())
			{
				if (item.Callback != null)
				{
					if (!item.Fired && item.Start <= p_to && p_to >= p_from)
					{
						item.Fired = true;
						item.Callback();
					}
					continue;
				}
				ABSTweenComponent tween = item.Tween;
				float local = p_to - item.Start;
				if (tween.m_Killed || tween.TargetDestroyed || local < 0 && p_from <= item.Start)
				{
					continue;
				}
				if (tween.isComplete && local >= tween.FullDuration)
				{
					continue;
				}
				tween.GoTo(Math.Max(local, 0), false);
			}
		}
	}
}
