/*
 * Panel of toggles that reports what the user selected. Init wires hover text for the advanced
 * toggles, unchecks them and hides the panel. Show activates it, tweens its scale to one and
 * unchecks the simple toggles. OnClickValidate collects checked toggles from both lists and raises
 * OnClickValidateObjects for each non-empty list. It then raises OnClickValidateInts once with all
 * indices and hides.
 */
using ZALRAZO.Unity;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Validator = ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIMultipleSelector : MonoBehaviour, IInitable
    {
        [SerializeField, Validator.Required]
        public Text _highlightText;
        [SerializeField, Validator.Required, Reorderable(false)]
        private List<UIAdvancedToggle> _advancedToggles;
        [SerializeField, Validator.Required, Reorderable(false)]
        private List<Toggle> _simpleToggles;

        public ObjectEvent OnClickValidateInts;
        public ObjectEvent OnClickValidateObjects;

        public void Init()
        {
            if (_advancedToggles != null && _advancedToggles.Count > 0)
            {
                for (int i = 0; i < _advancedToggles.Count; i++)
                {
                    // The text is copied into a local for each pass, so each delegate captures its
                    // own value rather than the shared loop index.
                    var name = _advancedToggles[i].highlightText;

                    // OnEnter and OnExit are assigned, not added, so a repeated Init replaces the
                    // handlers instead of stacking them.
                    _advancedToggles[i].OnEnter = delegate
                    {
                        _highlightText.text = name;
                    };

                    _advancedToggles[i].OnExit = delegate
                    {
                        _highlightText.text = string.Empty;
                    };

                    _advancedToggles[i].toggle.isOn = false;
                }
            }

            // Init always ends with the panel hidden and scaled towards zero.
            Hide();
        }

        public void Show()
        {
            gameObject.SetActive(true);
            transform.DOScale(Vector3.one, 1.5f).SetEase(Ease.OutExpo);

            if (_simpleToggles != null && _simpleToggles.Count > 0)
            {                
                for (int i = 0; i < _simpleToggles.Count; i++)
                {
                    _simpleToggles[i].isOn = false;
                }
            }
        }

        public void Hide()
        {            
            // The scale tween to zero starts just before the object is deactivated; Show tweens it
            // back to one over 1.5 seconds.
            transform.DOScale(Vector3.zero, 1.5f).SetEase(Ease.OutExpo);
            gameObject.SetActive(false);
        }

        public void OnClickValidate()
        {
            // Indices from both lists share one list, each relative to its own list: advanced 0
            // and 2 plus simple 1 checked gives [0, 2, 1].
            var selecteds = new List<int>();

            if (_advancedToggles != null && _advancedToggles.Count > 0)
            {
                var objectSelecteds = new List<UIAdvancedToggle>(_advancedToggles.Count);

                for (int i = 0; i < _advancedToggles.Count; i++)
                {
                    if (_advancedToggles[i].toggle.isOn)
                    {
                        selecteds.Add(i);

                        objectSelecteds.Add(_advancedToggles[i]);
                    }
                }

                // Raised even when nothing is checked, with an empty list; with both lists filled
                // it fires twice, first with UIAdvancedToggle items, then with Toggle items.
                if (OnClickValidateObjects != null)
                {
                    OnClickValidateObjects(objectSelecteds);
                }
            }

            if (_simpleToggles != null && _simpleToggles.Count > 0)
            {
                var objectSelecteds = new List<Toggle>(_simpleToggles.Count);

                for (int i = 0; i < _simpleToggles.Count; i++)
                {
                    if (_simpleToggles[i].isOn)
                    {
                        selecteds.Add(i);

                        objectSelecteds.Add(_simpleToggles[i]);
                    }
                }

                if (OnClickValidateObjects != null)
                {
                    OnClickValidateObjects(objectSelecteds);
                }
            }

            // Raised once per validation, even when the list is empty.
            if (OnClickValidateInts != null)
            {
                OnClickValidateInts(selecteds);
            }

            Hide();
        }
    }
}
