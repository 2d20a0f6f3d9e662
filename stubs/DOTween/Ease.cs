// Stand-in for DOTween (DG.Tweening): Ease and the other option enums, and the ease curves (Robert Penner's
// formulas, with DOTween's default overshoot 1.70158).
using System;

namespace DG.Tweening
{
	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		InElastic,
		OutElastic,
		InOutElastic,
		InBack,
		OutBack,
		InOutBack,
		InBounce,
		OutBounce,
		InOutBounce
	}

	public enum LoopType
	{
		/// <summary>
		/// LoopType here lacks DOTween's Incremental.
		/// </summary>
		Restart,
		Yoyo
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360,
		LocalAxisAdd
	}

	public enum ScrambleMode
	{
		/// <summary>
		/// In this stub ScrambleMode has only None, while DOTween also has All, Uppercase,
		/// Lowercase, Numerals and Custom.
		/// </summary>
		None
	}

	public enum PathType
	{
		Linear,
		CatmullRom
	}

	public enum PathMode
	{
		/// <summary>
		/// PathMode has only Full3D here; DOTween also has Ignore, TopDown2D and Sideways2D.
		/// </summary>
		Full3D
	}

	static class EaseManager
	{
		/// <summary>
		/// The overshoot is fixed in this stub, while DOTween uses each tween's own overshoot, set
		/// through SetEase, with this value only as its default.
		/// </summary>
		const float Overshoot = 1.70158f;
		const float HalfPi = (float)(Math.PI / 2);
		const float Pi = (float)Math.PI;

		/// <summary>The eased value (0 at the start, 1 at the end, beyond for back and elastic) of a time in 0..1.</summary>
		internal static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - Cos(t * HalfPi);
				case Ease.OutSine: return Sin(t * HalfPi);
				case Ease.InOutSine: return -0.5f * (Cos(Pi * t) - 1f);
				case Ease.InQuad: return t * t;
				case Ease.Unset:
				case Ease.OutQuad: return -t * (t - 2f);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f + Pow(t - 1f, 3);
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + Pow(2f * t - 2f, 3) / 2f;
				case Ease.InQuart: return Pow(t, 4);
				case Ease.OutQuart: return 1f - Pow(t - 1f, 4);
				case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(2f * t - 2f, 4) / 2f;
				case Ease.InQuint: return Pow(t, 5);
				case Ease.OutQuint: return 1f + Pow(t - 1f, 5);
				case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f + Pow(2f * t - 2f, 5) / 2f;
				case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1));
				case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
				case Ease.InOutExpo: return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
				case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
				case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1 - 4 * t * t)) / 2f : ((float)Math.Sqrt(1 - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
				case Ease.InElastic: return -(float)Math.Pow(2, 10 * (t - 1)) * Sin((t - 1f - 0.075f) * 2f * Pi / 0.3f);
				case Ease.OutElastic: return (float)Math.Pow(2, -10 * t) * Sin((t - 0.075f) * 2f * Pi / 0.3f) + 1f;
				case Ease.InOutElastic: return InOutElastic(t);
				case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
				case Ease.OutBack: return OutBack(t);
				case Ease.InOutBack: return InOutBack(t);
				case Ease.InBounce: return 1f - OutBounce(1f - t);
				case Ease.OutBounce: return OutBounce(t);
				case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
				default: throw new ArgumentOutOfRangeException("ease", ease, null);
			}
		}

		static float OutBack(float t)
		{
			t -= 1f;
			return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
		}

		static float InOutBack(float t)
		{
			float s = Overshoot * 1.525f;
			t *= 2f;
			if (t < 1f)
			{
				return 0.5f * (t * t * ((s + 1f) * t - s));
			}
			t -= 2f;
			return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
		}

		static float InOutElastic(float t)
		{
			const float period = 0.45f;
			const float shift = period / 4f;
			t = 2f * t - 1f;
			if (t < 0f)
			{
				return -0.5f * (float)Math.Pow(2, 10 * t) * Sin((t - shift) * 2f * Pi / period);
			}
			return (float)Math.Pow(2, -10 * t) * Sin((t - shift) * 2f * Pi / period) * 0.5f + 1f;
		}

		static float OutBounce(float t)
		{
			if (t < 1f / 2.75f)
			{
				return 7.5625f * t * t;
			}
			if (t < 2f / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}

		static float Pow(float x, int power)
		{
			return (float)Math.Pow(x, power);
		}

		static float Sin(float x)
		{
			return (float)Math.Sin(x);
		}

		static float Cos(float x)
		{
			return (float)Math.Cos(x);
		}
	}
}
