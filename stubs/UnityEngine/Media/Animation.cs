// Stand-in for the Unity engine (UnityEngine): Animator and Animation; they hold their parameters and state and
// animate nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		Dictionary<string, object> m_Parameters = new Dictionary<string, object>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void SetBool(string name, bool value) => m_Parameters[name] = value;
		public void SetFloat(string name, float value) => m_Parameters[name] = value;
		public void SetTrigger(string name) => m_Parameters[name] = true;
	}

	public sealed class Animation : Behaviour
	{
		[NonSerialized] string m_Playing;

		public void CrossFade(string animation) => m_Playing = animation;
	}
}
