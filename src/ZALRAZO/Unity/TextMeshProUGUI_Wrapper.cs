/*
 * Exposes a TextMeshProUGUI on this GameObject through ITextMeshProUGUI_Wrapper, fetching or
 * adding it on first access and caching it. Colour, text, auto-sizing, font size and word spacing
 * pass straight to the component. Sprite and font assets are typed as ScriptableObject and
 * converted to TextMeshPro asset types on assignment. DOText tweens the text with DOTween. The
 * IGameObject members forward to the MonoBehaviour itself.
 */
using UnityEngine;
using TMPro;
using ZALRAZO.Unity.Interfaces;
using DG.Tweening;
using System;

namespace ZALRAZO.Unity
{
    public class TextMeshProUGUI_Wrapper : MonoBehaviour, ITextMeshProUGUI_Wrapper
    {
        TextMeshProUGUI _instance;

        TextMeshProUGUI instance
        {
            get
            {
                // Runs again whenever the cached reference is null or, by Unity's == rule,
                // destroyed.
                if (_instance == null)
                {
                    _instance = gameObject.GetComponentOrAdd<TextMeshProUGUI>();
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

        public bool autoSize
        {
            get
            {
                // The wrapper's autoSize maps onto TextMeshPro's enableAutoSizing flag.
                return instance.enableAutoSizing;
            }
            set
            {
                instance.enableAutoSizing = value;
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

        public float wordSpacing
        {
            get
            {
                return instance.wordSpacing;
            }

            set
            {
                instance.wordSpacing = value;
            }
        }

        public new ScriptableObject spriteAsset
        {
            get
            {
                return instance.spriteAsset;
            }
            set
            {
                // A hard cast: null is accepted and clears the asset, while any non-null
                // ScriptableObject that is not a TMP_SpriteAsset throws InvalidCastException.
                instance.spriteAsset = (TMP_SpriteAsset)value;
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
                // Unlike spriteAsset, null fails this is-check, so assigning null throws
                // ArgumentException instead of clearing the font.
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

        public Tweener DOText(string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // The getter and setter lambdas go through the lazy property, so the component is
            // resolved when the tween runs. The target is the TextMeshProUGUI, so DOTween calls by
            // target must use that component.
            return DOTween.To(() => { return instance.text; }, x => instance.text = x, endValue, duration).SetOptions(richTextEnabled, scrambleMode, scrambleChars).SetTarget(instance);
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
