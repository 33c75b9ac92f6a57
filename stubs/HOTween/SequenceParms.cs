// Stand-in for HOTween (Holoville): the settings of a sequence (loops, completion callback).
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class SequenceParms
	{
		int m_Loops = 1;
		TweenDelegate.TweenCallback m_OnComplete;

		public SequenceParms Loops(int p_loops)
		{
			m_Loops = p_loops;
			return this;
		}

		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			m_OnComplete = p_function;
			return this;
		}

		internal void ApplyTo(Sequence p_sequence)
		{
			p_sequence.m_Loops = m_Loops;
			p_sequence.m_OnComplete = m_OnComplete;
		}
	}
}
