// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour. The messages (Awake, Start,
// Update...) and coroutines are run by UnityEngine.StandIn.PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;

		public override string name
		{
			get => m_GameObject != null ? m_GameObject.name : base.name;
			set
			{
				if (m_GameObject != null)
					m_GameObject.name = value;
				else
					base.name = value;
			}
		}

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(string type) => m_GameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();

		internal override void DestroyNow() => PlayerLoop.DestroyComponent(this);
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		// Lifecycle state kept by the player loop: Awake run, OnEnable run (and no OnDisable since), Start run.
		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_Running;
		[NonSerialized] internal bool m_Started;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				PlayerLoop.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled => m_Running;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Coroutines start only from an IEnumerator in this stub; Unity's MonoBehaviour also
		/// starts one by method name and has StopCoroutine and StopAllCoroutines.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
	}
}
