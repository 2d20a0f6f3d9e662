// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns: names, ids,
// "destroyed equals null", Destroy, Instantiate (hierarchy clone) and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	[Serializable]
	public class Object
	{
		static int s_NextInstanceID = 0;

		// Every object not yet destroyed, in creation order.
		internal static readonly List<Object> s_Live = new List<Object>();

		[NonSerialized] int m_InstanceID;
		string m_Name = "";
		[NonSerialized] internal bool m_Destroyed;
		// An asset (a prefab or a placeholder from Resources): outside every scene, no messages, not found by Find.
		[NonSerialized] internal bool m_IsAsset;

		public Object() => Register();

		// Gives an id and a place among the live objects; also called for copies made without a constructor.
		internal void Register()
		{
			m_InstanceID = --s_NextInstanceID;
			s_Live.Add(this);
		}

		public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => m_InstanceID;

		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => m_InstanceID;

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, other as Object);
		}

		// A destroyed object equals null, as in Unity.
		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null || lhs.m_Destroyed;
			bool rhsNull = (object)rhs == null || rhs.m_Destroyed;
			if (lhsNull && rhsNull)
				return true;
			if (lhsNull || rhsNull)
				return false;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
		public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
		public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

		// ---- Destruction ----

		// Destroyed at the end of the current frame (or after t seconds of game time).
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
				return;
			PlayerLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj == null)
				return;
			obj.DestroyNow();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.dontDestroyOnLoadHandle;
		}

		// Runs the destruction messages and marks the object destroyed; overridden by GameObject and Component.
		internal virtual void DestroyNow() => MarkDestroyed();

		internal void MarkDestroyed()
		{
			m_Destroyed = true;
			s_Live.Remove(this);
		}

		// ---- Instantiate ----

		public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
			(T)CloneObject(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)CloneObject(original, null, true, position, rotation);

		static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				// A lone object (asset, ScriptableObject): a copy of its fields.
				Object copy = Cloner.CloneLoneObject(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = Cloner.CloneHierarchy(sourceGo);
			GameObject cloneGo = (GameObject)map[sourceGo];
			cloneGo.name = sourceGo.name + "(Clone)";
			// The clone keeps the original's local pose under the new parent, or its world pose.
			Transform t = cloneGo.transform, source = sourceGo.transform;
			if (position.HasValue)
			{
				t.SetParentInternal(parent, false);
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent == null || worldPositionStays)
			{
				t.m_LocalPosition = source.position;
				t.m_LocalRotation = source.rotation;
				t.m_LocalScale = source.lossyScale;
				t.SetParentInternal(parent, true);
			}
			else
				t.SetParentInternal(parent, false);
			PlayerLoop.RefreshActivation(cloneGo);
			return original is GameObject ? cloneGo : map[original];
		}

		// ---- Find ----

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		// Live objects of the type; components only on active game objects.
		public static Object[] FindObjectsOfType(Type type) =>
			TypedArray(type, s_Live.Where(o => type.IsInstanceOfType(o) && !(o is GameObject go && !go.activeInHierarchy)
				&& !(o is Component c && (c.gameObject == null || !c.gameObject.activeInHierarchy))
				&& !o.m_IsAsset));

		// An array of the asked element type, so that "as T[]" works on the result, as in Unity.
		internal static Object[] TypedArray(Type type, IEnumerable<Object> objects)
		{
			Object[] found = objects.ToArray();
			Object[] result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Length);
			Array.Copy(found, result, found.Length);
			return result;
		}
	}
}
