/*
 * Turns an object's public instance fields and readable properties, declared on its own type, into
 * semicolon-separated CSV text. GetObjectHeader gives the column titles for a type and ParseObject
 * gives one data row for an instance. Both methods walk fields first and then properties, and both
 * skip members marked NonSerialized, so a header and the rows written for the same type line up
 * column by column. Header cells take a NameAttribute's name when one is present and the member
 * name otherwise. Data cells pass through EscapeCell.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Utils.Extensions;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public static class CSVParser
    {
        /// <summary>
        /// Appended after every cell, including the last, so each header or row ends with a
        /// trailing ";".
        /// </summary>
        private const string __SEP = ";";

        public static string GetObjectHeader(Type t)
        {
            // DeclaredOnly keeps members inherited from base types out of the columns.
            FieldInfo[] info = t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < info.Length; i++)
            {
                if (info[i].HasAttribute(typeof(NonSerializedAttribute)))
                    continue;

                // Set when a NameAttribute supplies the title, so the member name is used only as
                // a fallback.
                bool foundAttribute = false;
                if(info[i].HasAttribute(typeof(NameAttribute)))
                {
                    // The first NameAttribute found supplies the title and the loop stops there.
                    object[] attribs = info[i].GetCustomAttributes(true);
                    foreach (object obj in attribs)
                    {
                        NameAttribute myAttrib = obj as NameAttribute;
                        if (myAttrib != null)
                        {
                            sb.Append(myAttrib.name);
                            foundAttribute = true;
                            break;
                        }
                    }
                }
                if(!foundAttribute)
                    sb.Append(info[i].Name);
                sb.Append(__SEP);
            }

            // These are the same flags ParseObject uses, so the property columns match the row
            // cells.
            PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty);
            for (int i = 0; i < properties.Length; i++)
            {
				if (properties[i].HasAttribute(typeof(NonSerializedAttribute)))
                    continue;

                // GetGetMethod() with no arguments returns only a public getter. Properties
                // without one are left out here and in ParseObject, which keeps the column counts
                // equal.
                var x = properties[i].GetGetMethod();
                if (x != null)
                {
                    bool foundAttribute = false;
                    if (properties[i].HasAttribute(typeof(NameAttribute)))
                    {
						object[] attribs = properties[i].GetCustomAttributes(true);
                        foreach (object obj in attribs)
                        {
							NameAttribute myAttrib = obj as NameAttribute;
                            if (myAttrib != null)
                            {
                                sb.Append(myAttrib.name);
                                foundAttribute = true;
                                break;
                            }
                        }
                    }
                    if (!foundAttribute)
                        sb.Append(properties[i].Name);
                    sb.Append(__SEP);
                }
            }

            return sb.ToString();
        }

        public static string ParseObject(object o)
        {
            // o must not be null, because GetType is called on it.
            Type t = o.GetType();
            FieldInfo[] info = t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < info.Length; i++)
            {
				if (info[i].HasAttribute(typeof(NonSerializedAttribute)))
                    continue;

                sb.Append(EscapeCell(info[i].GetValue(o)));
                sb.Append(__SEP);
            }

            PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty);
            for (int i = 0; i < properties.Length; i++)
            {
				if (properties[i].HasAttribute(typeof(NonSerializedAttribute)))
                    continue;

                var x = properties[i].GetGetMethod();
                if (x != null)
                {
                    // Reads the property by invoking its public getter on o.
                    sb.Append(EscapeCell(x.Invoke(o, null)));
                    sb.Append(__SEP);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Makes a value safe to place in one cell. A null value or a null ToString result gives an
        /// empty cell.
        /// </summary>
        private static string EscapeCell(object value)
        {
            string s = value == null ? string.Empty : (value.ToString() ?? string.Empty);
            // Only separators and line breaks trigger quoting, and embedded quotes are then
            // doubled. For example, a"b;c is written as "a""b;c". Values without these characters
            // are written unchanged, even if they contain quotes.
            if (s.IndexOfAny(new[] { ';', '\n', '\r' }) >= 0)
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }
    }


}
