/*
 * Keeps each added item in both a HashSet and a List. Contains is answered by the set, while
 * order, index and count come from the list. Adding the same item twice stores it twice in the
 * list but once in the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.CAD
{    
    public class HashList<T>
    {
        private HashSet<T> _hash;
        private List<T> _list;

        /// <summary>
        /// These properties return the inner collections themselves, so an edit made through one of
        /// them reaches only that collection.
        /// </summary>
        public HashSet<T> hash
        {
            get
            {
                return _hash;
            }
        }

        public List<T> list
        {
            get
            {
                return _list;
            }
        }

        /// <summary>
        /// Returns a read-only view over the list, which also shows items added later.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<T> items
        {
            get
            {
                return _list.AsReadOnly();
            }
        }

        public HashList()
        {
            _hash = new HashSet<T>();
            _list = new List<T>();
        }

        public void Add(T item)
        {
            _hash.Add(item);
            _list.Add(item);
        }

        public bool Contains(T item)
        {
            return _hash.Contains(item);
        }
        
        public int count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// A linear search that returns the first position, or -1 when the item is absent.
        /// </summary>
        public int IndexOf(T item)
        {
            return _list.IndexOf(item);
        }

    }

}
