// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and UnityAction, a plain list of runtime listeners.
// The listeners are not copied by Instantiate (as Unity copies only the persistent ones, which this stand-in has none of).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] List<Delegate> m_Listeners = new List<Delegate>();

		List<Delegate> Listeners => m_Listeners ?? (m_Listeners = new List<Delegate>());

		protected void Add(Delegate listener) => Listeners.Add(listener);

		protected void Remove(Delegate listener)
		{
			int index = Listeners.LastIndexOf(listener);
			if (index >= 0)
				Listeners.RemoveAt(index);
		}

		public void RemoveAllListeners() => Listeners.Clear();

		// A copy, so that a listener may add or remove listeners while the event runs.
		protected Delegate[] Snapshot() => Listeners.ToArray();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);

		public void Invoke()
		{
			foreach (Delegate listener in Snapshot())
				((UnityAction)listener)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (Delegate listener in Snapshot())
				((UnityAction<T0>)listener)(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate listener in Snapshot())
				((UnityAction<T0, T1>)listener)(arg0, arg1);
		}
	}
}
