/*
 * Keeps a bool and copies it into an Animator bool parameter, named by variable, whenever it is
 * set through value.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// bool value stored in animator
    /// </summary>
    [AddComponentMenu("ZALRAZO/Animation Toggle (animator variable)")]
    public class AnimationToggle : MonoBehaviour
    {
        public Animator animator;
        /// <summary>
        /// Writing this field directly stores the bool without updating the animator.
        /// </summary>
        public bool _value;
        public string variable = "isActive";

        public bool value
        {
            get => _value;
            set
            {
                _value = value;
                // With no animator assigned, the bool is still stored.
                if (animator)
                    animator.SetBool(variable, value);
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor.
        /// </summary>
        void Reset() => animator = GetComponent<Animator>();
        public void Toggle() => value = !value;
        public void Set(bool newValue) => value = newValue;
    }
}
