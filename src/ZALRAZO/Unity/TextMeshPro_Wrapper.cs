/*
 * Exposes a world-space TextMeshPro on this GameObject through ITextMeshPro_Wrapper, fetching or
 * adding it lazily and caching the reference. Colour, text and font size pass straight through.
 * The font is accepted as a ScriptableObject and must be a TMP_FontAsset. The component's
 * MeshRenderer is also available. The IGameObject members return this MonoBehaviour's transform,
 * gameObject and enabled flag.
 */
using UnityEngine;
using TMPro;
using System;
using ZALRAZO.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    public class TextMeshPro_Wrapper : MonoBehaviour, ITextMeshPro_Wrapper
    {
        TextMeshPro _instance;

        TextMeshPro instance
        {
            get
            {
                if (_instance == null)
                {
                    // Also reached after the component is destroyed, since Unity's == reports
                    // destroyed objects as null.
                    _instance = gameObject.GetComponentOrAdd<TextMeshPro>();
                }
                return _instance;
            }
        }

        public Color color
        {
            get
            {
                return instance.color;
            }
            set
            {
                instance.color = value;
            }
        }

        public new string text
        {
            get
            {
                return instance.text;
            }
            set
            {
                instance.text = value;
            }
        }

        public float fontSize
        {
            get
            {
                return instance.fontSize;
            }
            set
            {
                instance.fontSize = value;
            }
        }

        public MeshRenderer meshRenderer
        {
            get
            {
                // Not cached: each read runs a fresh GetComponent on the text's GameObject and may
                // return null if no MeshRenderer is present.
                return instance.GetComponent<MeshRenderer>();
            }
        }

        public new ScriptableObject font
        {
            get
            {
                return instance.font;
            }
            set
            {
                // Null fails the is-check too, so font can never be cleared through this setter;
                // any non-font asset or null throws ArgumentException.
                if (value is TMP_FontAsset)
                {
                    instance.font = value as TMP_FontAsset;
                }
                else
                {
                    throw new ArgumentException("Value type must inherit from TMPro.TMP_FontAsset");
                }
            }
        }

        //IGameObject
        Transform IGameObject.transform
        {
            get
            {
                return transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }
        //END IGameObject
    }
}
