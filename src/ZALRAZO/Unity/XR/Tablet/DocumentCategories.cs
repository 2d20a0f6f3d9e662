/*
 * Keeps a lookup from integer category keys to DocumentCategoryData, built from three built-in
 * categories followed by the serialized _currentData entries. Each key is the entry's id times 7
 * plus the hash of its name. _hashes and categoryNames hold the keys and names in the same order,
 * so one index matches across both. The name and foldable lookups and GetHashFromIndex build the
 * tables on demand, UpdateCategories builds them explicitly, and GetHashIndex reads only what
 * already exists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Unity.XR.Tablet
{
    [Serializable]
    public class DocumentCategories : MonoBehaviour
    {
        /// <summary>
        /// Serialized so the keys last computed for the built-in categories persist;
        /// CreateCategoriesFromData overwrites them when it builds from _currentData.
        /// </summary>
        [SerializeField]
        private int                     _noneKey;
        [SerializeField]
        private int                     _unknownKey;
        [SerializeField]
        private int                     _imagesKey;

        [SerializeField]
        private DocumentCategoryData[]  _currentData;

        public int                      noneKey { get { return _noneKey; } }
        public int                      unknownKey { get { return _unknownKey; } }
        public int                      imagesKey { get { return _imagesKey; } }

        public string[]                 categoryNames { get; private set; }

        private Dictionary<int, DocumentCategoryData>   _categories;
        private int[]                                   _hashes;

        /// <summary>
        /// Built-in categories with negative ids; once built they occupy indexes 0 to 2, with
        /// "none" first.
        /// </summary>
        private DocumentCategoryData[]  _defaultData = new DocumentCategoryData[]
        {
            new DocumentCategoryData("none", -1, false),
            new DocumentCategoryData("unknown", -2, false),
            new DocumentCategoryData("images", -3, false)
        };

        /// <summary>
        /// Linear search for the position of a key; returns 0 when the key is absent or nothing has
        /// been built yet, which is also the index of the built-in "none" entry.
        /// </summary>
        public int GetHashIndex(int hash)
        {
            int result = 0;

            if(_hashes != null)
            {
                for (int i = 0; i < _hashes.Length; i++)
                {
                    if (_hashes[i] == hash)
                    {
                        result = i;
                        break;
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Builds the tables if needed, then indexes directly, so an index outside the built range
        /// throws.
        /// </summary>
        public int GetHashFromIndex(int index)
        {
            if(_hashes == null || _hashes.Length == 0)
            {
                CreateCategoriesFromData();
            }

            return _hashes[index];
        }

        /// <summary>
        /// Returns the placeholder "Catégorie" for an unknown key, otherwise the stored name passed
        /// through UITablet.GetFormattedString.
        /// </summary>
        public string GetFormattedCategoryName(int hash)
        {
            string result = "Catégorie";
            if(_categories == null)
            {
                CreateCategoriesFromData();
            }

            if(_categories.ContainsKey(hash))
            {
                result = UITablet.GetFormattedString(_categories[hash].name);
            }

            return result;
        }

        /// <summary>
        /// Unknown keys count as not foldable.
        /// </summary>
        public bool isFoldable(int hash)
        {
            if(_categories == null)
            {
                CreateCategoriesFromData();
            }

            if (_categories.ContainsKey(hash))
            {
                return _categories[hash].foldable;
            }
            else
            {
                return false;
            }
        }

        public bool isFoldable(DocumentCategoryRef documentCategoryRef)
        {
            return isFoldable(documentCategoryRef.categoryHash);
        }

        public void UpdateCategories()
        {
            CreateCategoriesFromData();
        }

        /// <summary>
        /// Rebuilds every table from scratch. Dictionary.Add throws if two entries yield the same
        /// key, for instance two entries sharing both id and name, and that stops the rebuild.
        /// </summary>
        private void CreateCategoriesFromData()
        {
            if(_currentData != null)
            {
                _categories = new Dictionary<int, DocumentCategoryData>(_currentData.Length + _defaultData.Length, new IntComparer());
                _hashes = new int[_currentData.Length + _defaultData.Length];
                categoryNames = new string[_currentData.Length + _defaultData.Length];
                int key = 0;
                for (int i = 0; i < _defaultData.Length; i++)
                {
                    key = _defaultData[i].id;
                    // For the first built-in entry, id -1 gives a key of -7 plus the hash of
                    // "none".
                    key = key * 7 + _defaultData[i].name.GetHashCode();
                    if (_defaultData[i].name == "none")
                    {
                        _noneKey = key;
                    }
                    if (_defaultData[i].name == "unknown")
                    {
                        _unknownKey = key;
                    }
                    if (_defaultData[i].name == "images")
                    {
                        _imagesKey = key;
                    }
                    _categories.Add(key, _defaultData[i]);
                    categoryNames[i] = _defaultData[i].name;
                    _hashes[i] = key;
                }

                // Configured entries follow the three built-ins, so entry i lands at index i + 3.
                for (int i = 0; i < _currentData.Length; i++)
                {
                    key = _currentData[i].id;
                    key = key * 7 + _currentData[i].name.GetHashCode();
                    _categories.Add(key, _currentData[i]);
                    categoryNames[i + _defaultData.Length] = _currentData[i].name;
                    _hashes[i + _defaultData.Length] = key;
                }
            }
            else
            {
                // Without configured data, only the built-ins are registered and the three stored
                // keys keep their serialized values.
                _categories = new Dictionary<int, DocumentCategoryData>(_defaultData.Length, new IntComparer());
                _hashes = new int[_defaultData.Length];
                categoryNames = new string[_defaultData.Length];
                int key = 0;
                for (int i = 0; i < _defaultData.Length; i++)
                {
                    key = _defaultData[i].id;
                    key = key * 7 + _defaultData[i].name.GetHashCode();
                    _categories.Add(key, _defaultData[i]);
                    categoryNames[i] = _defaultData[i].name;
                    _hashes[i] = key;
                }
            }
        }
    }

    [Serializable]
    public struct DocumentCategoryData : IEquatable<DocumentCategoryData>
    {
        public DocumentCategoryData(string name, int id, bool foldable)
        {
            this.name = name;
            this.id = id;
            this.foldable = foldable;
        }

        public string name;
        public int id;
        public bool foldable;

        public override bool Equals(object obj)
        {
            DocumentCategoryData data = (DocumentCategoryData)obj;

            return (data.name == this.name && data.id == this.id && data.foldable == this.foldable);
        }

        public bool Equals(DocumentCategoryData dcd)
        {
            return (dcd.name == this.name && dcd.id == this.id && dcd.foldable ==  this.foldable);
        }

        /// <summary>
        /// Combines all three fields that Equals compares, so equal values produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            hash = hash * 23 + name.GetHashCode();
            hash = hash * 23 + id.GetHashCode();
            hash = hash * 23 + foldable.GetHashCode();

            return hash;
        }
    }
}
