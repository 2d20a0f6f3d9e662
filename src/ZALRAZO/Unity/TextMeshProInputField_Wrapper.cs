/*
 * Wraps a TMP_InputField on this GameObject, found or added through GetComponentOrAdd on first use
 * and cached along with the Image on its text viewport. Text reads and writes pass straight
 * through. Toggling interactable also tints that Image with the field's disabled or normal colour.
 * DOText animates the text with DOTween. The IGameObject members forward to the MonoBehaviour's
 * own transform, gameObject and enabled.
 */
using UnityEngine;
using TMPro;
using ZALRAZO.Unity.Interfaces;
using UnityEngine.UI;
using DG.Tweening;

namespace ZALRAZO.Unity
{
    public class TextMeshProInputField_Wrapper : MonoBehaviour, ITextMeshProInputField_Wrapper
    {
        /// <summary>
        /// Set only inside the instance getter, so it stays null until instance has been read at
        /// least once.
        /// </summary>
        Image _textAreaImage;
        TMP_InputField _instance;

        TMP_InputField instance
        {
            get
            {
                // Unity's overloaded == treats a destroyed component as null, so a destroyed field
                // is fetched again and the viewport Image is re-read.
                if (_instance == null)
                {
                    _instance = gameObject.GetComponentOrAdd<TMP_InputField>();
                    _textAreaImage = _instance.textViewport.GetComponent<Image>();
                }

                return _instance;
            }
        }

        public string text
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

        public bool interactable
        {
            get
            {
                return instance.interactable;
            }
            set
            {
                // Going through instance first ensures _textAreaImage has been filled before the
                // colour is changed below.
                instance.interactable = value;
                if (!value)
                    _textAreaImage.color = instance.colors.disabledColor;
                else
                    _textAreaImage.color = instance.colors.normalColor;
            }
        }

        public Tweener DOText (string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // The tween tags the input field, not this wrapper, as its target, so DOTween calls
            // keyed on that component control it.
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
