/*
 * Reflection helpers that set or read a named member by walking from the object's runtime type up
 * through its base types. At each level, the field is tried before the property, and the first
 * match wins, so a derived member hides a base one of the same name. If no level has the member,
 * they throw MissingMemberException.
 */
using System;
using System.Reflection;

namespace ZALRAZO.Tests
{
	/// <summary>
	/// Serialized members (private ones too, on the class or a base class), set as a scene file
	/// would set them, and read back.
	/// </summary>
	internal static class Members
	{
		/// <summary>
		/// DeclaredOnly limits each lookup to one type's own members. Private members of base types
		/// are not returned through the derived type, so the loop visits every level itself.
		/// </summary>
		const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static void Set(object target, string name, object value)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, Instance);
				if (field != null)
				{
					field.SetValue(target, value);
					return;
				}
				PropertyInfo property = type.GetProperty(name, Instance);
				// A property with no setter, not even a private one, is skipped and the search
				// goes on to the base type. Get accepts any property.
				if (property != null && property.GetSetMethod(true) != null)
				{
					property.SetValue(target, value);
					return;
				}
			}
			throw new MissingMemberException(target.GetType().Name, name);
		}

		public static T Get<T>(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, Instance);
				if (field != null)
					return (T)field.GetValue(target);
				PropertyInfo property = type.GetProperty(name, Instance);
				if (property != null)
					return (T)property.GetValue(target);
			}
			throw new MissingMemberException(target.GetType().Name, name);
		}
	}
}
