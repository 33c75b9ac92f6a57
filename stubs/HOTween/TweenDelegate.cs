// Stand-in for HOTween (Holoville): the callback and ease delegates.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();

		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);

		public delegate float EaseFunc(float time, float startValue, float changeValue, float duration, float overshootOrAmplitude, float period);
	}
}
