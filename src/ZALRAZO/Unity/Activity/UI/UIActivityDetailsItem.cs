/*
 * Represents one foldable activity block on the details screen: a fixed-height header row plus a
 * sub-content panel that is shown or hidden by toggling the fold state. Each toggle activates or
 * deactivates the sub-content and then resizes this block's own RectTransform height to match. The
 * text fields are internal so the details screen can fill them directly.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils.IO;

namespace ZALRAZO.Unity.Activity.UI
{
    /// <summary>
    /// Bloc activité dans l'ecran UIActivityDetails
    /// </summary>
    public class UIActivityDetailsItem : MonoBehaviour
    {
        /// <summary>
        /// Height in UI units of the header row; it is also the whole block height while folded.
        /// </summary>
        private const float __SIZE_OF_MAIN = 32;
        /// <summary>
        /// Height added for each child of the sub-content while unfolded.
        /// </summary>
        private const float __SIZE_OF_SUB = 32;

        [SerializeField, Validator.Required]
        internal Text _activityName;

        [SerializeField, Validator.Required]
        internal Text _activitySettingsName;

        [SerializeField, Validator.Required]
        internal Text _settingsPath;

        [SerializeField, Validator.Required]
        internal Text _settingsDate;

        [SerializeField, Validator.Required]
        internal Text _settingsAuthor;

        [SerializeField, Validator.Required]
        private RectTransform _subContent;

        /// <summary>
        /// Valeur du foldout
        /// </summary>
        private bool _foldoutState = false;


        /// <summary>
        /// Valeur du foldout
        /// </summary>
        public bool foldoutState
        {
            get { return _foldoutState; }
        }


        /// <summary>
        /// The details screen calls a layout refresh right after this, so sibling blocks move to
        /// fit the new height.
        /// </summary>
        public void SwitchFoldoutState()
        {
            _foldoutState = !_foldoutState;
            if (_foldoutState)
            {
                _subContent.gameObject.SetActive(true);
            }
            else
            {
                _subContent.gameObject.SetActive(false);
            }
            UpdateComponentHeight();
        }

        /// <summary>
        /// Mise a jour de la hauteur du bloc divers
        /// </summary>
        public void UpdateComponentHeight()
        {
            (transform as RectTransform).sizeDelta = new Vector2((transform as RectTransform).sizeDelta.x, GetTotalHeight());
        }

        /// <summary>
        /// Retourne la hauteur totale des éléments
        /// </summary>
        /// <returns></returns>
        private float GetTotalHeight()
        {
            if (_foldoutState)
            {
                // Example: unfolded with 3 children gives 32 + 3 × 32 = 128; folded it is 32
                // whatever the child count. childCount counts inactive children too.
                return __SIZE_OF_MAIN + _subContent.childCount * __SIZE_OF_SUB;
            }

            return __SIZE_OF_MAIN;
        }
    }
}
