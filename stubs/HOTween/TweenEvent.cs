// Stand-in for HOTween (Holoville): what a callback with parameters receives.
namespace Holoville.HOTween
{
	public class TweenEvent
	{
		internal TweenEvent(object[] p_parms)
		{
			parms = p_parms;
		}

		public object[] parms { get; private set; }
	}
}
