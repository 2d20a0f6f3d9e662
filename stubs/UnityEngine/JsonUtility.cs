// Stand-in for the Unity engine (UnityEngine): JsonUtility, writing and reading the serialized fields as Unity's
// serializer picks them (public or [SerializeField], not [NonSerialized]); engine objects are written as their
// instance id, found again among the live objects when read back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static string ToJson(object obj) => ToJson(obj, false);

		/// <summary>
		/// prettyPrint is ignored, so the output is always compact, whereas Unity indents the JSON
		/// across lines when it is true.
		/// </summary>
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj);
			return sb.ToString();
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			int pos = 0;
			object parsed = new Parser(json).Parse(ref pos);
			// Asked for an engine object type, this returns the live object whose instance id the
			// JSON names, or null, while Unity's FromJson throws an ArgumentException for
			// MonoBehaviour and ScriptableObject types and leaves those to FromJsonOverwrite.
			return Convert(parsed, type);
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				chain.Insert(0, t);
			if (type.Assembly == typeof(Object).Assembly)
				chain.Add(type);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsNotSerialized && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						yield return f;
		}

		// ---- Writing ----

		static void WriteObject(StringBuilder sb, object obj)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				object value = f.GetValue(obj);
				if (!IsWritable(f.FieldType))
					continue;
				if (!first)
					sb.Append(',');
				first = false;
				WriteString(sb, f.Name);
				sb.Append(':');
				WriteValue(sb, value, f.FieldType);
			}
			sb.Append('}');
		}

		static bool IsWritable(Type type) =>
			type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsArray
			|| type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
			|| type.Assembly != typeof(object).Assembly && (type.IsValueType || type.IsSerializable);

		static void WriteValue(StringBuilder sb, object value, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object o = value as Object;
				sb.Append("{\"instanceID\":").Append(o == null ? 0 : o.GetInstanceID()).Append('}');
			}
			else if (value == null)
			{
				if (type == typeof(string))
					sb.Append("\"\"");
				else if (type.IsArray || type.IsGenericType)
					sb.Append("[]");
				else
					sb.Append("{}");
			}
			else if (value is string s)
				WriteString(sb, s);
			else if (value is bool b)
				sb.Append(b ? "true" : "false");
			else if (type.IsEnum)
				sb.Append(System.Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
			else if (type.IsPrimitive)
				sb.Append(System.Convert.ToString(value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : value, CultureInfo.InvariantCulture));
			else if (value is IList list)
			{
				Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					WriteValue(sb, list[i], elementType);
				}
				sb.Append(']');
			}
			else
				WriteObject(sb, value);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < 0x20)
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// ---- Reading ----

		static object Convert(object parsed, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (parsed is Dictionary<string, object> reference && reference.TryGetValue("instanceID", out object id))
				{
					int instanceId = (int)System.Convert.ToDouble(id, CultureInfo.InvariantCulture);
					foreach (Object o in Object.s_Live)
						if (o.GetInstanceID() == instanceId && type.IsInstanceOfType(o))
							return o;
				}
				return null;
			}
			if (type == typeof(string))
				return parsed as string ?? "";
			if (type.IsEnum)
				return Enum.ToObject(type, System.Convert.ToInt64(parsed ?? 0, CultureInfo.InvariantCulture));
			if (type.IsPrimitive)
				return System.Convert.ChangeType(parsed ?? 0, type, CultureInfo.InvariantCulture);
			if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				List<object> items = parsed as List<object> ?? new List<object>();
				IList result = type.IsArray ? (IList)Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++)
				{
					object element = Convert(items[i], elementType);
					if (type.IsArray)
						result[i] = element;
					else
						result.Add(element);
				}
				return result;
			}
			object instance = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: FormatterServices.GetUninitializedObject(type);
			if (parsed is Dictionary<string, object> fields)
				foreach (FieldInfo f in SerializedFields(type))
					if (fields.TryGetValue(f.Name, out object value) && IsWritable(f.FieldType))
						f.SetValue(instance, Convert(value, f.FieldType));
			return instance;
		}

		// A small JSON reader: objects as dictionaries, arrays as lists, numbers as double.
		sealed class Parser
		{
			readonly string m_Text;

			public Parser(string text) { m_Text = text; }

			public object Parse(ref int pos)
			{
				SkipSpace(ref pos);
				char c = m_Text[pos];
				if (c == '{')
				{
					Dictionary<string, object> obj = new Dictionary<string, object>();
					pos++;
					SkipSpace(ref pos);
					if (m_Text[pos] == '}')
					{
						pos++;
						return obj;
					}
					while (true)
					{
						SkipSpace(ref pos);
						string key = (string)Parse(ref pos);
						SkipSpace(ref pos);
						// The character after a key is stepped over without checking that it is a
						// colon, and below any character other than a closing brace counts as a
						// comma; Unity rejects malformed JSON with an ArgumentException, while
						// this reader may accept it or fail with an index or format exception.
						pos++;
						obj[key] = Parse(ref pos);
						SkipSpace(ref pos);
						if (m_Text[pos++] == '}')
							return obj;
					}
				}
				if (c == '[')
				{
					List<object> list = new List<object>();
					pos++;
					SkipSpace(ref pos);
					if (m_Text[pos] == ']')
					{
						pos++;
						return list;
					}
					while (true)
					{
						list.Add(Parse(ref pos));
						SkipSpace(ref pos);
						if (m_Text[pos++] == ']')
							return list;
					}
				}
				if (c == '"')
				{
					StringBuilder sb = new StringBuilder();
					pos++;
					while (m_Text[pos] != '"')
					{
						char ch = m_Text[pos++];
						if (ch != '\\')
						{
							sb.Append(ch);
							continue;
						}
						char esc = m_Text[pos++];
						switch (esc)
						{
							case 'n': sb.Append('\n'); break;
							case 'r': sb.Append('\r'); break;
							case 't': sb.Append('\t'); break;
							case 'b': sb.Append('\b'); break;
							case 'f': sb.Append('\f'); break;
							case 'u':
								sb.Append((char)int.Parse(m_Text.Substring(pos, 4), NumberStyles.HexNumber));
								pos += 4;
								break;
							default: sb.Append(esc); break;
						}
					}
					pos++;
					return sb.ToString();
				}
				int start = pos;
				while (pos < m_Text.Length && ",}] \t\r\n".IndexOf(m_Text[pos]) < 0)
					pos++;
				string word = m_Text.Substring(start, pos - start);
				if (word == "true")
					return true;
				if (word == "false")
					return false;
				if (word == "null")
					return null;
				return double.Parse(word, CultureInfo.InvariantCulture);
			}

			void SkipSpace(ref int pos)
			{
				while (pos < m_Text.Length && char.IsWhiteSpace(m_Text[pos]))
					pos++;
			}
		}
	}
}
