// Stand-in for the Unity engine (UnityEngine): the copy behind Object.Instantiate. As Unity's serializer does, it
// copies the serialized fields (public or [SerializeField], not [NonSerialized]; all but [NonSerialized] ones for the
// engine's own types), deep for arrays, lists and [Serializable] classes, and points references to objects inside
// the cloned hierarchy at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Cloner
	{
		const int MaxDepth = 10;
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Clones the game object, its components and its children; no message is run. Returns original -> clone.
		public static Dictionary<Object, Object> CloneHierarchy(GameObject source)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new ReferenceComparer());
			CreateClones(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					(pair.Key as ISerializationCallbackReceiver)?.OnBeforeSerialize();
					CopyFields(pair.Key, pair.Value, map, 0);
					(pair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
				}
			return map;
		}

		static GameObject CreateClones(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name, source.transform.GetType());
			map[source] = clone;
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.isStatic = source.isStatic;
			clone.hideFlags = source.hideFlags;
			clone.m_ActiveSelf = source.m_ActiveSelf;

			Transform st = source.transform, ct = clone.transform;
			map[st] = ct;
			CopyFields(st, ct, map, 0);
			ct.m_Parent = parent;
			parent?.m_Children.Add(ct);

			foreach (Component component in source.m_Components)
				if (!(component is Transform))
				{
					Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
					copy.m_GameObject = clone;
					clone.m_Components.Add(copy);
					map[component] = copy;
				}
			foreach (Transform child in st.m_Children)
				CreateClones(child.gameObject, ct, map);
			return clone;
		}

		// A copy of an object that is not in a scene (ScriptableObject, material, mesh...).
		public static Object CloneLoneObject(Object original)
		{
			Object copy = (Object)New(original.GetType());
			if (copy == null)
				throw new ArgumentException("Can't instantiate " + original.GetType());
			(original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			CopyFields(original, copy, new Dictionary<Object, Object>(new ReferenceComparer()), 0);
			(copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			copy.m_IsAsset = false;
			if (copy is ScriptableObject so)
				StandIn.PlayerLoop.StartScriptable(so);
			return copy;
		}

		// An instance built by its parameterless constructor (field initializers run), or a blank one.
		static object New(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			object blank = FormatterServices.GetUninitializedObject(type);
			(blank as Object)?.Register();
			return blank;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(InstanceFields))
				{
					if (!IsSerialized(field))
						continue;
					if (TryCloneValue(field.GetValue(source), map, depth, out object value))
						field.SetValue(target, value);
				}
		}

		// As Unity's serializer does for a new component or ScriptableObject: a serialized field left null gets an
		// empty string, array or list, or a new instance of its [Serializable] class (UnityEvent included).
		public static void FillSerializedNulls(object target, int depth = 0)
		{
			if (depth >= MaxDepth)
				return;
			for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(InstanceFields))
				{
					if (!IsSerialized(field) || field.GetValue(target) != null)
						continue;
					Type t = field.FieldType;
					object value = null;
					if (t == typeof(string))
						value = "";
					else if (t.IsArray && t.GetArrayRank() == 1)
						value = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
						value = Activator.CreateInstance(t);
					else if (t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
						&& !t.ContainsGenericParameters && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						value = Activator.CreateInstance(t, true);
						FillSerializedNulls(value, depth + 1);
					}
					if (value != null)
						field.SetValue(target, value);
				}
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
				return false;
			if (field.DeclaringType.Assembly == typeof(Object).Assembly)
				return true;
			return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
		}

		// False when the value is of a kind Unity does not serialize: the target keeps its own value.
		static bool TryCloneValue(object value, Dictionary<Object, Object> map, int depth, out object clone)
		{
			clone = value;
			if (value == null)
				return true;
			if (value is Object obj)
			{
				if (map.TryGetValue(obj, out Object mapped))
					clone = mapped;
				return true;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
				return true;
			if (depth >= MaxDepth)
				return false;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					if (TryCloneValue(array.GetValue(i), map, depth + 1, out object element))
						copy.SetValue(element, i);
				clone = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(TryCloneValue(item, map, depth + 1, out object element) ? element : null);
				clone = copy;
				return true;
			}
			if (type.Assembly == typeof(object).Assembly || !(type.IsValueType || type.IsSerializable))
				return false;
			object instance = New(type);
			CopyFields(value, instance, map, depth + 1);
			clone = instance;
			return true;
		}

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public bool Equals(Object x, Object y) => ReferenceEquals(x, y);
			public int GetHashCode(Object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
		}
	}
}
