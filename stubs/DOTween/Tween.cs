// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence. A tween plays from its creation, waits its
// delay, captures its start value when it starts, and moves with the player loop's frames (see TweenManager).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public abstract class Tween
	{
		public float timeScale = 1f;

		internal float duration;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease;
		internal object target;
		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onComplete;
		internal Sequence sequenceParent;
		internal bool active = true;
		internal bool started;
		internal bool completed;
		internal float position;
		float delayElapsed;

		protected Tween()
		{
			TweenManager.Add(this);
		}

		internal float fullDuration
		{
			get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
		}

		/// <summary>One frame of a root tween: the delay first, then the timeline.</summary>
		internal void Advance(float deltaTime)
		{
			deltaTime *= timeScale;
			if (delayElapsed < delay)
			{
				delayElapsed += deltaTime;
				if (delayElapsed < delay)
				{
					return;
				}
				deltaTime = delayElapsed - delay;
			}
			if (GotoPosition(position + deltaTime, true))
			{
				Fire(onComplete);
			}
		}

		/// <summary>Moves to a position of the whole timeline (all loops); true when the end was just reached.</summary>
		internal bool GotoPosition(float to, bool callbacks)
		{
			if (!started)
			{
				started = true;
				Startup();
				if (callbacks)
				{
					Fire(onStart);
				}
			}
			position = Mathf.Clamp(to, 0f, fullDuration);
			ApplyLoopPosition(callbacks);
			if (callbacks)
			{
				Fire(onUpdate);
			}
			bool atEnd = position >= fullDuration;
			bool justCompleted = atEnd && !completed;
			completed = atEnd;
			return justCompleted;
		}

		void ApplyLoopPosition(bool callbacks)
		{
			if (duration <= 0f)
			{
				Apply(0f, 1f, callbacks);
				return;
			}
			int loop = (int)(position / duration);
			float time = position - loop * duration;
			if (position >= fullDuration)
			{
				loop = loops - 1;
				time = duration;
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
			{
				time = duration - time;
			}
			Apply(time, EaseManager.Evaluate(ease, time / duration), callbacks);
		}

		/// <summary>Sets what the tween drives for a time of one loop, with that time eased over the duration.</summary>
		internal abstract void Apply(float time, float easedPercent, bool callbacks);

		internal virtual void Startup()
		{
		}

		internal bool TargetDestroyed()
		{
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}

		/// <summary>Callbacks run as DOTween's safe mode runs them: an exception is logged and the tween goes on.</summary>
		internal static void Fire(TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
			}
		}

		internal void Deactivate()
		{
			active = false;
		}
	}

	public abstract class Tweener : Tween
	{
		protected Tweener()
		{
			ease = Ease.OutQuad;
		}
	}

	/// <summary>A tweener of one value of type T, read through a getter and written through a setter.</summary>
	public class TweenerCore<T> : Tweener
	{
		readonly DOGetter<T> getter;
		readonly DOSetter<T> setter;
		internal Func<T, T, float, T> interpolate;
		internal T startValue;
		internal T endValue;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.interpolate = interpolate;
		}

		internal override void Startup()
		{
			startValue = getter();
		}

		internal override void Apply(float time, float easedPercent, bool callbacks)
		{
			setter(interpolate(startValue, endValue, easedPercent));
		}
	}

	public sealed class Sequence : Tween
	{
		class Entry
		{
			public float at;
			public Tween tween;
		}

		readonly List<Entry> entries = new List<Entry>();
		float lastInsertTime;
		float lastTime;
		internal bool killRequested;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		public Sequence Append(Tween t)
		{
			return Insert(duration, t);
		}

		public Sequence Join(Tween t)
		{
			return Insert(lastInsertTime, t);
		}

		public Sequence Insert(float atPosition, Tween t)
		{
			// A nested tween's delay becomes a gap before it; its own infinite loops play once.
			atPosition += t.delay;
			t.delay = 0f;
			if (t.loops < 0)
			{
				t.loops = 1;
			}
			t.sequenceParent = this;
			lastInsertTime = atPosition;
			entries.Add(new Entry { at = atPosition, tween = t });
			duration = Mathf.Max(duration, atPosition + t.fullDuration);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		public Sequence PrependInterval(float interval)
		{
			foreach (Entry entry in entries)
			{
				entry.at += interval;
			}
			duration += interval;
			return this;
		}

		internal override void Startup()
		{
			List<Entry> sorted = new List<Entry>(entries);
			entries.Clear();
			// A stable sort by start time, as the order of insertion breaks ties.
			for (int i = 0; i < sorted.Count; i++)
			{
				int index = entries.Count;
				while (index > 0 && entries[index - 1].at > sorted[i].at)
				{
					index--;
				}
				entries.Insert(index, sorted[i]);
			}
		}

		internal override void Apply(float time, float easedPercent, bool callbacks)
		{
			float to = easedPercent * duration;
			bool backwards = to < lastTime;
			lastTime = to;
			for (int i = 0; i < entries.Count; i++)
			{
				Entry entry = entries[backwards ? entries.Count - 1 - i : i];
				Tween tween = entry.tween;
				float local = to - entry.at;
				if (local < 0f)
				{
					if (!tween.started)
					{
						continue;
					}
					local = 0f;
				}
				local = Mathf.Min(local, tween.fullDuration);
				if (tween.started && local == tween.position)
				{
					continue;
				}
				if (tween.TargetDestroyed())
				{
					killRequested = true;
					return;
				}
				bool justCompleted = tween.GotoPosition(local, callbacks);
				if (justCompleted && callbacks)
				{
					Fire(tween.onComplete);
				}
			}
		}

		internal void DeactivateAll()
		{
			Deactivate();
			foreach (Entry entry in entries)
			{
				Sequence nested = entry.tween as Sequence;
				if (nested != null)
				{
					nested.DeactivateAll();
				}
				else
				{
					entry.tween.Deactivate();
				}
			}
		}
	}

	/// <summary>The list of playing root tweens, moved once a frame by the player loop.</summary>
	static class TweenManager
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static bool hooked;

		internal static void Add(Tween t)
		{
			if (!hooked)
			{
				hooked = true;
				UnityEngine.StandIn.PlayerLoop.onUpdate += Update;
				UnityEngine.StandIn.PlayerLoop.onReset += Reset;
			}
			tweens.Add(t);
		}

		static void Update()
		{
			float deltaTime = Time.deltaTime;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.sequenceParent != null)
				{
					continue;
				}
				if (t.TargetDestroyed())
				{
					Kill(t);
					continue;
				}
				t.Advance(deltaTime);
				Sequence s = t as Sequence;
				if ((s != null && s.killRequested) || t.completed)
				{
					Kill(t);
				}
			}
			tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
		}

		/// <summary>A fresh world: the tweens of the previous run are dropped.</summary>
		static void Reset()
		{
			foreach (Tween t in tweens)
			{
				Kill(t);
			}
			tweens.Clear();
		}

		internal static void Kill(Tween t)
		{
			Sequence s = t as Sequence;
			if (s != null)
			{
				s.DeactivateAll();
			}
			else
			{
				t.Deactivate();
			}
		}

		internal static List<Tween> RootTweensOf(object target)
		{
			return tweens.FindAll(t => t.active && t.sequenceParent == null && t.target == target);
		}
	}
}
