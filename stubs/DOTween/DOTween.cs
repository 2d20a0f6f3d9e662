// Stand-in for DOTween (DG.Tweening): DOTween and DOVirtual, the settings chained on tweens (SetEase, SetDelay,
// SetLoops, SetTarget, SetOptions, OnStart/OnUpdate/OnComplete) and their control (Kill, Complete).
using System.Text;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static TweenerCore<string> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
		{
			return new TweenerCore<string>(getter, setter, endValue, duration, (from, to, percent) => TypeText(from, to, percent, false));
		}

		public static Tweener To(CustomPlugins.PureQuaternionPlugin plugin, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
		{
			return new TweenerCore<Quaternion>(getter, setter, endValue, duration, CustomPlugins.PureQuaternionPlugin.Interpolate);
		}

		/// <summary>
		/// The text shown at a percent of a text tween: the first characters of the end text typed over the start
		/// text. With rich text, tags are copied whole and count for no character.
		/// </summary>
		internal static string TypeText(string from, string to, float percent, bool richTextEnabled)
		{
			from = from ?? "";
			to = to ?? "";
			int visible = 0;
			for (int i = 0; i < to.Length; i++)
			{
				if (richTextEnabled && to[i] == '<' && to.IndexOf('>', i) > i)
				{
					i = to.IndexOf('>', i);
					continue;
				}
				visible++;
			}
			int count = (int)System.Math.Round(visible * percent);
			StringBuilder text = new StringBuilder();
			int typed = 0;
			for (int i = 0; i < to.Length; i++)
			{
				// A tag right after the last typed character (a closing tag) is kept with it.
				if (richTextEnabled && to[i] == '<' && to.IndexOf('>', i) > i)
				{
					int end = to.IndexOf('>', i);
					text.Append(to, i, end - i + 1);
					i = end;
					continue;
				}
				if (typed == count)
				{
					break;
				}
				text.Append(to[i]);
				typed++;
			}
			if (typed < from.Length)
			{
				text.Append(from, typed, from.Length - typed);
			}
			return text.ToString();
		}
	}

	public static class DOVirtual
	{
		/// <summary>A tween of a virtual float from one value to another, given to the callback at each update.</summary>
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float value = from;
			return new TweenerCore<float>(() => value, x => { value = x; onVirtualUpdate(x); }, to, duration, (a, b, percent) => a + (b - a) * percent);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		/// <summary>Loops -1 plays forever.</summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			return t;
		}

		/// <summary>The object that DOKill on it finds this tween by; a destroyed target kills the tween.</summary>
		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			t.target = target;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onStart = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static TweenerCore<string> SetOptions(this TweenerCore<string> t, bool richTextEnabled, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
		{
			t.interpolate = (from, to, percent) => DOTween.TypeText(from, to, percent, richTextEnabled);
			return t;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>Whether the tween is alive: neither completed nor killed.</summary>
		public static bool IsActive(this Tween t)
		{
			return t.active;
		}

		/// <summary>Stops a playing tween for good; with complete, it first jumps to its end. A tween inside a sequence is left to its sequence.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (!t.active || t.sequenceParent != null)
			{
				return;
			}
			if (complete)
			{
				t.Complete();
			}
			TweenManager.Kill(t);
		}

		/// <summary>
		/// Jumps to the end, fires OnComplete and kills the tween; a tween looping forever is left playing.
		/// withCallbacks also fires the callbacks of the tweens inside a sequence.
		/// </summary>
		public static void Complete(this Tween t, bool withCallbacks = false)
		{
			if (!t.active || t.sequenceParent != null || t.loops < 0)
			{
				return;
			}
			if (t.GotoPosition(t.fullDuration, withCallbacks))
			{
				Tween.Fire(t.onComplete);
			}
			TweenManager.Kill(t);
		}
	}
}

namespace DG.Tweening.CustomPlugins
{
	/// <summary>Tweens a quaternion's four components each on its own (no slerp).</summary>
	public class PureQuaternionPlugin
	{
		static readonly PureQuaternionPlugin plugin = new PureQuaternionPlugin();

		public static PureQuaternionPlugin Plug()
		{
			return plugin;
		}

		internal static Quaternion Interpolate(Quaternion from, Quaternion to, float percent)
		{
			return new Quaternion(
				from.x + (to.x - from.x) * percent,
				from.y + (to.y - from.y) * percent,
				from.z + (to.z - from.z) * percent,
				from.w + (to.w - from.w) * percent);
		}
	}
}
