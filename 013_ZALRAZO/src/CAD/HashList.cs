/*
 * Stores items in a set for fast membership tests and in a list that keeps insertion order; Add
 * writes to both, and each reader uses one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ZALRAZO.CAD
{
	public class HashList<T>
	{
		private HashSet<T> _hash;
		private List<T> _list;

		public HashList()
		{
			this._hash = new HashSet<T>();
			this._list = new List<T>();
		}

		public HashSet<T> hash
		{
			get
			{
				return this._hash;
			}
		}
		public List<T> list
		{
			get
			{
				return this._list;
			}
		}
		public ReadOnlyCollection<T> items
		{
			get
			{
				return this._list.AsReadOnly();
			}
		}

		public void Add(T item)
		{
			this._hash.Add(item);
			// The set ignores a duplicate but the list appends it again, so count includes
			// repeats.
			this._list.Add(item);
		}
		public bool Contains(T item)
		{
			return this._hash.Contains(item);
		}
		public int count
		{
			get
			{
				return this._list.Count;
			}
		}
		public int IndexOf(T item)
		{
			return this._list.IndexOf(item);
		}
	}
}
