// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on Unity objects (Transform, RectTransform, Material,
// CanvasGroup, UI Graphic) and on tweens, each a tween of one property with its object as target.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
		static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
		static Color Lerp(Color a, Color b, float t) { return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t)); }

		static TweenerCore<T> Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, System.Func<T, T, float, T> interpolate)
		{
			return new TweenerCore<T>(getter, setter, endValue, duration, interpolate).SetTarget(target);
		}

		// Transform

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return Make(target, () => target.position, x => target.position = x, endValue, duration, Lerp);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			return Make(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, Lerp);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return Make(target, () => target.localPosition.y, x => { Vector3 p = target.localPosition; p.y = x; target.localPosition = p; }, endValue, duration, Lerp);
		}

		public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
		{
			return Make(target, () => target.localPosition.z, x => { Vector3 p = target.localPosition; p.z = x; target.localPosition = p; }, endValue, duration, Lerp);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Make(target, () => target.localScale, x => target.localScale = x, endValue, duration, Lerp);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration)
		{
			return Make(target, () => target.localScale.x, x => { Vector3 s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration, Lerp);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return Make(target, () => target.localScale.y, x => { Vector3 s = target.localScale; s.y = x; target.localScale = s; }, endValue, duration, Lerp);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			if (mode == RotateMode.LocalAxisAdd)
			{
				return Make(target, () => target.rotation, x => target.rotation = x, Quaternion.identity, duration, (from, to, t) => from * Quaternion.Euler(endValue * t));
			}
			return Make(target, () => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration, EulerInterpolation(mode));
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			if (mode == RotateMode.LocalAxisAdd)
			{
				return Make(target, () => target.localRotation, x => target.localRotation = x, Quaternion.identity, duration, (from, to, t) => from * Quaternion.Euler(endValue * t));
			}
			return Make(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration, EulerInterpolation(mode));
		}

		/// <summary>Fast turns each axis the short way (less than 180 degrees); FastBeyond360 goes straight from the start angles to the end angles.</summary>
		static System.Func<Vector3, Vector3, float, Vector3> EulerInterpolation(RotateMode mode)
		{
			if (mode == RotateMode.FastBeyond360)
			{
				return Lerp;
			}
			return (from, to, t) => new Vector3(
				from.x + Mathf.DeltaAngle(from.x, to.x) * t,
				from.y + Mathf.DeltaAngle(from.y, to.y) * t,
				from.z + Mathf.DeltaAngle(from.z, to.z) * t);
		}

		/// <summary>Moves along the waypoints, starting from where the transform is when the tween starts.</summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			// pathMode and resolution are ignored in this stub, unlike DOTween, which uses
			// resolution to subdivide curved paths and pathMode to orient a target that looks
			// along the path. Each frame rebuilds the path from the start position captured at
			// startup, so the Vector3.zero end value is never used. Progress is shared out by
			// straight-line segment lengths, so a CatmullRom path does not move at DOTween's
			// constant speed along the curve.
			return Make(target, () => target.position, x => target.position = x, Vector3.zero, duration, (from, to, t) => PathPoint(from, path, pathType, t));
		}

		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return Make(target, () => target.localPosition, x => target.localPosition = x, Vector3.zero, duration, (from, to, t) => PathPoint(from, path, pathType, t));
		}

		/// <summary>The point at a percent of the path start, waypoints..., spread over the segments by their lengths.</summary>
		static Vector3 PathPoint(Vector3 start, Vector3[] waypoints, PathType pathType, float percent)
		{
			List<Vector3> points = new List<Vector3>();
			points.Add(start);
			points.AddRange(waypoints);
			if (points.Count == 1)
			{
				return start;
			}
			float total = 0f;
			for (int i = 1; i < points.Count; i++)
			{
				total += Vector3.Distance(points[i - 1], points[i]);
			}
			float distance = Mathf.Clamp01(percent) * total;
			int segment = 0;
			float segmentLength = Vector3.Distance(points[0], points[1]);
			while (segment < points.Count - 2 && distance > segmentLength)
			{
				distance -= segmentLength;
				segment++;
				segmentLength = Vector3.Distance(points[segment], points[segment + 1]);
			}
			float u = segmentLength > 0f ? Mathf.Clamp01(distance / segmentLength) : 1f;
			Vector3 p1 = points[segment];
			Vector3 p2 = points[segment + 1];
			if (pathType == PathType.Linear)
			{
				return Lerp(p1, p2, u);
			}
			Vector3 p0 = segment > 0 ? points[segment - 1] : p1;
			Vector3 p3 = segment + 2 < points.Count ? points[segment + 2] : p2;
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
		}

		// RectTransform

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			return Make(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, Lerp);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			return Make(target, () => target.anchoredPosition.y, x => { Vector2 p = target.anchoredPosition; p.y = x; target.anchoredPosition = p; }, endValue, duration, Lerp);
		}

		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
		{
			return Make(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, Lerp);
		}

		// Material

		public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
		{
			return Make(target, () => target.GetColor(property), x => target.SetColor(property, x), endValue, duration, Lerp);
		}

		public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
		{
			return Make(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, Lerp);
		}

		// UI

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return Make(target, () => target.alpha, x => target.alpha = x, endValue, duration, Lerp);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return Make(target, () => target.color, x => target.color = x, endValue, duration, Lerp);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return Make(target, () => target.color.a, x => { Color c = target.color; c.a = x; target.color = c; }, endValue, duration, Lerp);
		}

		// Tweens

		public static Tweener DOTimeScale(this Tween target, float endValue, float duration)
		{
			return Make(target, () => target.timeScale, x => target.timeScale = x, endValue, duration, Lerp);
		}

		// Kill by target

		/// <summary>Kills the playing tweens whose target is this object (not those inside a sequence).</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return KillTweensOf(target, complete);
		}

		public static int DOKill(this Material target, bool complete = false)
		{
			return KillTweensOf(target, complete);
		}

		static int KillTweensOf(object target, bool complete)
		{
			List<Tween> tweens = TweenManager.RootTweensOf(target);
			foreach (Tween t in tweens)
			{
				t.Kill(complete);
			}
			return tweens.Count;
		}
	}
}
