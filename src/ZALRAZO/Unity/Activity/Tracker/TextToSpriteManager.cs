/*
 * Replaces configured substrings of a text with sprite tags. The shared instance is taken from the
 * scene, or made on an empty GameObject when there is none. A created instance has no entries, so
 * texts pass through unchanged.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// Replaces words of the directions by the sprites of the text's sprite asset: each entry's
    /// text becomes "&lt;sprite name=...&gt;". Made on first use when the scene has none.
    /// </summary>
    public class TextToSpriteManager : MonoBehaviour
    {
        [Serializable]
        public class Entry
        {
            public string text;
            public string spriteName;
        }

        /// <summary>
        /// Entries are applied in array order, so a later entry can also match text produced by an
        /// earlier replacement.
        /// </summary>
        public Entry[] entries = new Entry[0];

        private static TextToSpriteManager _instance;

        public static TextToSpriteManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<TextToSpriteManager>();
                    if (_instance == null)
                    {
                        // The added component's Awake runs during AddComponent and sets _instance,
                        // which is the same object assigned here.
                        _instance = new GameObject("__DYNAMIC_TextToSpriteManager", typeof(TextToSpriteManager)).GetComponent<TextToSpriteManager>();
                    }
                }
                return _instance;
            }
        }

        void Awake()
        {
            // Only the first instance to wake registers; an existing one is not replaced.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        void OnDestroy()
        {
            // Cleared only when this is the registered one, so the next read of instance searches
            // or creates again.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public string PlaceSpritesInString(string text)
        {
            if (string.IsNullOrEmpty(text) || entries == null)
            {
                return text;
            }

            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] != null && !string.IsNullOrEmpty(entries[i].text))
                {
                    // Ordinal, case-sensitive replacement of every occurrence: with text "[A]" and
                    // spriteName "btnA", "Press [A]" becomes "Press <sprite name=btnA>".
                    text = text.Replace(entries[i].text, string.Format("<sprite name={0}>", entries[i].spriteName));
                }
            }
            return text;
        }
    }
}
