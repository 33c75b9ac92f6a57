// Stand-in for HOTween (Holoville): ease and loop kinds, with the easings the game names.
namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInSine,
		EaseOutSine,
		EaseInOutSine,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutCubic,
		EaseOutExpo,
		EaseInOutCirc,
		EaseOutElastic,
		EaseInBack,
		EaseOutBack,
		EaseInOutBack,
		EaseOutBounce,
	}

	public enum LoopType
	{
		Restart,
		Yoyo,
	}
}
