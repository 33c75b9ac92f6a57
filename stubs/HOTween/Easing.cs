// Stand-in for HOTween (Holoville): Robert Penner's ease equations for the ease types the game uses.
using System;
using UnityEngine;

namespace Holoville.HOTween.Core.Easing
{
	internal static class EaseFunctions
	{
		public static TweenDelegate.EaseFunc Get(EaseType type)
		{
			switch (type)
			{
				case EaseType.Linear: return Linear;
				case EaseType.EaseInSine: return InSine;
				case EaseType.EaseOutSine: return OutSine;
				case EaseType.EaseInOutSine: return InOutSine;
				case EaseType.EaseInQuad: return InQuad;
				case EaseType.EaseOutQuad: return OutQuad;
				case EaseType.EaseInOutCubic: return InOutCubic;
				case EaseType.EaseOutExpo: return OutExpo;
				case EaseType.EaseInOutCirc: return InOutCirc;
				case EaseType.EaseOutElastic: return OutElastic;
				case EaseType.EaseInBack: return InBack;
				case EaseType.EaseOutBack: return OutBack;
				case EaseType.EaseInOutBack: return InOutBack;
				case EaseType.EaseOutBounce: return OutBounce;
			}
			// Any other ease type throws here, whereas HOTween supports every EaseType value.
			throw new ArgumentOutOfRangeException("type");
		}

		public static TweenDelegate.EaseFunc FromCurve(AnimationCurve curve)
		{
			return (t, b, c, d, a, p) => d <= 0 ? b + c : b + c * curve.Evaluate(t / d);
		}

		static float Linear(float t, float b, float c, float d, float a, float p)
		{
			// A zero or negative duration gives the end value b + c here, as in every function
			// below; Penner's equations as HOTween has them divide by d without a check.
			return d <= 0 ? b + c : c * t / d + b;
		}

		static float InSine(float t, float b, float c, float d, float a, float p)
		{
			return d <= 0 ? b + c : -c * (float)Math.Cos(t / d * (Math.PI / 2)) + c + b;
		}

		static float OutSine(float t, float b, float c, float d, float a, float p)
		{
			return d <= 0 ? b + c : c * (float)Math.Sin(t / d * (Math.PI / 2)) + b;
		}

		static float InOutSine(float t, float b, float c, float d, float a, float p)
		{
			return d <= 0 ? b + c : -c / 2 * ((float)Math.Cos(Math.PI * t / d) - 1) + b;
		}

		static float InQuad(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t /= d;
			return c * t * t + b;
		}

		static float OutQuad(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t /= d;
			return -c * t * (t - 2) + b;
		}

		static float InOutCubic(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t /= d / 2;
			if (t < 1)
			{
				return c / 2 * t * t * t + b;
			}
			t -= 2;
			return c / 2 * (t * t * t + 2) + b;
		}

		static float OutExpo(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0 || t >= d)
			{
				return b + c;
			}
			return c * (-(float)Math.Pow(2, -10 * t / d) + 1) + b;
		}

		static float InOutCirc(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t /= d / 2;
			if (t < 1)
			{
				return -c / 2 * ((float)Math.Sqrt(1 - t * t) - 1) + b;
			}
			t -= 2;
			return c / 2 * ((float)Math.Sqrt(1 - t * t) + 1) + b;
		}

		static float OutElastic(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			if (t == 0)
			{
				return b;
			}
			t /= d;
			if (t >= 1)
			{
				return b + c;
			}
			if (p == 0)
			{
				p = d * 0.3f;
			}
			float s;
			if (a == 0 || (c > 0 && a < c) || (c < 0 && a < -c))
			{
				a = c;
				s = p / 4;
			}
			else
			{
				s = p / (float)(2 * Math.PI) * (float)Math.Asin(c / a);
			}
			return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - s) * (2 * Math.PI) / p) + c + b;
		}

		static float InBack(float t, float b, float c, float d, float s, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t /= d;
			return c * t * t * ((s + 1) * t - s) + b;
		}

		static float OutBack(float t, float b, float c, float d, float s, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t = t / d - 1;
			return c * (t * t * ((s + 1) * t + s) + 1) + b;
		}

		static float InOutBack(float t, float b, float c, float d, float s, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			s *= 1.525f;
			t /= d / 2;
			if (t < 1)
			{
				return c / 2 * (t * t * ((s + 1) * t - s)) + b;
			}
			t -= 2;
			return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
		}

		static float OutBounce(float t, float b, float c, float d, float a, float p)
		{
			if (d <= 0)
			{
				return b + c;
			}
			t /= d;
			if (t < 1 / 2.75f)
			{
				return c * (7.5625f * t * t) + b;
			}
			if (t < 2 / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return c * (7.5625f * t * t + 0.75f) + b;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return c * (7.5625f * t * t + 0.9375f) + b;
			}
			t -= 2.625f / 2.75f;
			return c * (7.5625f * t * t + 0.984375f) + b;
		}
	}
}
