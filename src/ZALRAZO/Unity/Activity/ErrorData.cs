/*
 * Holds serializable data for one error and defines copying, ordering by id, and equality. Equals,
 * IEquatable.Equals and != all route through ==, which compares hash codes built from the id and
 * the family's hash.
 */
using System;
using UnityEngine;

using ZALRAZO.Unity;

namespace ZALRAZO.Unity.Activity
{
	/// <summary>
	/// An error inherits data from its family. However, it also has its own data directly on the object. 
	/// The data on the error overrides the data in the family. 
	/// </summary>
	[Serializable]
	public class ErrorData : ICloneable, IComparable, IEquatable<ErrorData>
	{
		public const int __VERSION = 1;

		public int		  editorRows;
		public FamilyData familyData;
		public string     name;
		public string     description;
		/// <summary>
		/// Each new instance gets a fresh GUID string, so default-constructed errors differ until
		/// CopyFrom copies an id across.
		/// </summary>
		public string     id   = Guid.NewGuid().ToString();

		public Sprite     sprite;
		public GameObject defaultObject;
		
		public ErrorData()
		{
			
		}

		public object Clone()
		{
			// Shallow copy: the clone shares familyData, sprite and defaultObject with the
			// original.
			return MemberwiseClone();
		}
		
		public void CopyFrom(ErrorData ed)
		{
			// Unlike Clone, this builds a separate FamilyData through its constructor; editorRows
			// is not copied.
			familyData = new FamilyData(ed.familyData);
			name = ed.name;
			description = ed.description;
			id = ed.id;
			defaultObject = ed.defaultObject;
			sprite = ed.sprite;
		}


		public override bool Equals(object obj)
		{
			if (obj is null) return false;
			if (ReferenceEquals(obj, this)) return true;
			if (ReferenceEquals(obj as ErrorData, null)) return false;
			return this == obj as ErrorData;
		}


		public bool Equals(ErrorData other)
		{
			return this == other;
		}


		public override int GetHashCode()
		{
			int hash = 13;
			
			// Name and description never enter the hash, so errors that differ only there compare
			// equal.
			hash = (hash * 7) + id.GetHashCode();
			hash = (hash * 7) + familyData.hash;
			
			return hash;
		}

		
		public int CompareTo(object obj)
		{
			ErrorData other = obj as ErrorData;
			return System.String.Compare(id, other.id);
		}
		
		
		public static bool operator ==(ErrorData ed1, ErrorData ed2)
		{
			if (ReferenceEquals(ed1, ed2)) return true;
			if (ed1 is null) return false;
			if (ed2 is null) return false;
			return ed1.GetHashCode() == ed2.GetHashCode();
		}
		
		
		public static bool operator !=(ErrorData ed1, ErrorData ed2) => !(ed1 == ed2);
	}
}
