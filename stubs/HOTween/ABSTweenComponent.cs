// Stand-in for HOTween (Holoville): what tweeners and sequences share: loops, play state, callbacks,
// and moving the play head (delay, loops Restart/Yoyo, completion).
using System;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public abstract class ABSTweenComponent
	{
		internal int m_Loops = 1;
		internal Delegate m_OnUpdate;
		internal Delegate m_OnComplete;
		internal bool m_Killed;
		internal bool m_InSequence;
		internal float m_Delay;
		float m_FullElapsed = -1;
		internal bool m_Started;

		public LoopType loopType { get; set; }

		public bool isComplete { get; private set; }

		internal bool isPaused { get; set; }

		internal float duration { get; set; }

		internal float FullDuration
		{
			get { return m_Loops < 0 ? float.PositiveInfinity : m_Delay + duration * Math.Max(m_Loops, 1); }
		}

		public void Play()
		{
			isPaused = false;
		}

		public void Kill()
		{
			if (m_Killed)
			{
				return;
			}
			m_Killed = true;
			OnKilled();
			HOTween.Remove(this);
		}

		public void Complete()
		{
			if (m_Killed || isComplete)
			{
				return;
			}
			float end = FullDuration;
			// With infinite loops this stub completes at the end of the loop under way, whereas
			// HOTween's Complete has no effect on an infinitely looping tween. For example, with a
			// 2 s duration, no delay and 5.3 s elapsed, the tween ends at 6 s.
			if (float.IsPositiveInfinity(end))
			{
				float done = Math.Max(m_FullElapsed, 0) - m_Delay;
				end = m_Delay + (duration > 0 ? ((int)(done / duration) + 1) * duration : 0);
			}
			GoTo(end, true);
		}

		internal virtual void OnKilled()
		{
		}

		internal abstract void Startup();

		internal abstract void Apply(float p_prevPosition, int p_prevLoop, float p_position, int p_loop);

		internal virtual bool TargetDestroyed
		{
			get { return false; }
		}

		internal void Advance(float p_deltaTime)
		{
			if (m_Killed || isPaused || isComplete)
			{
				return;
			}
			GoTo(Math.Max(m_FullElapsed, 0) + p_deltaTime, false);
		}

		internal void GoTo(float p_fullElapsed, bool p_forceComplete)
		{
			if (p_fullElapsed < m_Delay && !p_forceComplete)
			{
				m_FullElapsed = p_fullElapsed;
				return;
			}
			StartNow();
			float d = duration;
			float time = p_fullElapsed - m_Delay;
			bool complete = p_forceComplete || (m_Loops >= 0 && time >= d * Math.Max(m_Loops, 1));
			int loop;
			float position;
			if (complete)
			{
				loop = m_Loops >= 0 ? Math.Max(m_Loops, 1) - 1 : Math.Max((int)Math.Ceiling(d > 0 ? time / d : 0) - 1, 0);
				position = d;
			}
			else
			{
				loop = d > 0 ? (int)(time / d) : 0;
				position = time - loop * d;
			}
			float prevTime = Math.Max(m_FullElapsed - m_Delay, 0);
			int prevLoop = d > 0 ? Math.Min((int)(prevTime / d), loop) : 0;
			float prevPosition = Math.Min(prevTime - prevLoop * d, d);
			m_FullElapsed = p_fullElapsed;
			isComplete = complete;
			Apply(Yoyo(prevPosition, prevLoop), prevLoop, Yoyo(position, loop), loop);
			Invoke(m_OnUpdate);
			if (complete)
			{
				Invoke(m_OnComplete);
				if (!m_InSequence)
				{
					Kill();
				}
			}
		}

		internal void StartNow()
		{
			if (!m_Started)
			{
				m_Started = true;
				Startup();
			}
		}

		float Yoyo(float p_position, int p_loop)
		{
			return loopType == LoopType.Yoyo && p_loop % 2 == 1 ? duration - p_position : p_position;
		}

		internal void Invoke(Delegate p_callback)
		{
			TweenDelegate.TweenCallback plain = p_callback as TweenDelegate.TweenCallback;
			if (plain != null)
			{
				plain();
			}
			TweenDelegate.TweenCallbackWParms withParms = p_callback as TweenDelegate.TweenCallbackWParms;
			if (withParms != null)
			{
				// A callback with parameters gets a TweenEvent built with no arguments, so it is
				// not made from this tween or from the parameters given with the callback, as
				// HOTween's would be.
				withParms(new TweenEvent());
			}
		}
	}
}
