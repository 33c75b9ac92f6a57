// Stand-in for HOTween (Holoville): what a callback with parameters receives.
namespace Holoville.HOTween
{
	public class TweenEvent
	{
	}
}
