/*
 * Drives a scrollable strip of category buttons on a tablet. Init gathers the buttons, including
 * any moved in from an optional outside container. It wires hover to a name panel and clicks to
 * selection, and the default button uses index -1 with a fixed label. Selecting a category moves a
 * marker transform onto the chosen button and raises OnCategoryChanged. While the up or down arrow
 * is hovered, holding grip on the tablet-side controller scrolls the strip. Update reads the
 * tablet device only while an arrow is hovered, and both that device and the hover handlers are
 * set up in Init.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.UI;


namespace ZALRAZO.Unity.XR.Tablet
{
    public class ApplicationCategoryData : MonoBehaviour
    {
        public EmptyEvent OnCategoryChanged;

        [Validator.Required]
        public UIAdvancedButton defaultCategory;

        [Validator.Required, SerializeField]
        private Transform _categoryContent;

        [Validator.Optional, SerializeField]
        private Transform outsidePrefabContent;

        [Validator.Required, SerializeField]
        private Scrollbar _categoryScrollBar;

        [Validator.Required, SerializeField]
        private GameObject _categoryNamePanel;

        [Validator.Required, SerializeField]
        private Text _categoryNameText;

        [Validator.Required, SerializeField]
        private UIAdvancedButton _upButton;

        [Validator.Required, SerializeField]
        private UIAdvancedButton _downButton;

        [Validator.Required, SerializeField]
        private Transform _selectedCategoryTransform;

        private bool _upHighlighted;

        private bool _downHighlighted;

        private UIAdvancedButton _currentCategory;

        private DeviceTablet _tabletDevice;

        public UIAdvancedButton currentCategory
        {
            get
            {
                return _currentCategory;
            }

            // The marker is reparented under the new button and snapped to its position, so it
            // moves with that button when the strip scrolls; assigning the current button again
            // does nothing.
            set
            {
                if (_currentCategory != value)
                {
                    _selectedCategoryTransform.SetParent(value.transform);
                    _selectedCategoryTransform.position = value.transform.position;
                    _currentCategory = value;
                }
            }
        }
        public UIAdvancedButton[] categories { get; private set; }

        public void Init()
        {
            _tabletDevice = GetComponentInParent<DeviceTablet>();

            // Outside buttons are moved under the category content with their local transform
            // reset before the collection below, so they are included in categories and indexed
            // like the rest.
            if (outsidePrefabContent != null)
            {
                UIAdvancedButton[] button = outsidePrefabContent.GetComponentsInChildren<UIAdvancedButton>(true);
                for (int i = 0; i < button.Length; i++)
                {
                    button[i].transform.SetParent(_categoryContent);
                    button[i].transform.localScale = Vector3.one;
                    button[i].transform.localPosition = Vector3.zero;
                    button[i].transform.localRotation = Quaternion.identity;
                }
            }

            categories = _categoryContent.GetComponentsInChildren<UIAdvancedButton>(true);
            for (int i = 0; i < categories.Length; i++)
            {
                // Copying i gives each lambda its own index; capturing the loop variable directly
                // would make every handler see the final value of i.
                int j = i;
                categories[i].OnEnter += (() => OnCategoryEnter(j));
                categories[i].OnExit += OnCategoryExit;
                categories[i].GetComponent<Button>().onClick.AddListener(() => OnClickCategory(j));
            }

            // The default button is placed last among its siblings and uses index -1, which the
            // enter and click handlers treat as the default category.
            defaultCategory.transform.SetAsLastSibling();
            defaultCategory.OnEnter += () => OnCategoryEnter(-1);
            defaultCategory.OnExit += OnCategoryExit;
            defaultCategory.GetComponent<Button>().onClick.AddListener(() => OnClickCategory(-1));

            _categoryNamePanel.SetActive(false);

            _upButton.OnEnter += () => _upHighlighted = true;
            _upButton.OnExit += () => _upHighlighted = false;
            _downButton.OnEnter += () => _downHighlighted = true;
            _downButton.OnExit += () => _downHighlighted = false;
        }

        private void Update()
        {
            if (_upHighlighted || _downHighlighted)
            {
                IControllerInput input;
                // Input comes from the active user's device on the same side as the tablet.
                if (_tabletDevice.side == Side.Right)
                {
                    input = NotifyManager.instance.activeUser.rightDevice.input;
                }
                else
                {
                    input = NotifyManager.instance.activeUser.leftDevice.input;
                }

                // Scrolling repeats every frame the grip is held while an arrow is hovered; if
                // both flags are set, the two steps cancel out.
                if (input.buttonPressed.Contains(ButtonID.GripButton))
                {
                    if (_upHighlighted)
                    {
                        ButtonUp();
                    }

                    if (_downHighlighted)
                    {
                        ButtonDown();
                    }
                }
            }
        }

        private void OnCategoryEnter(int index)
        {
            // The default label is shown even when the default category is already selected, while
            // a regular category shows its highlightText only when it is not the current one.
            if (index == -1)
            {
                _categoryNamePanel.SetActive(true);
                _categoryNameText.text = "Autres objets";
            }
            else
            {
                if (currentCategory != categories[index])
                {
                    _categoryNamePanel.SetActive(true);
                    _categoryNameText.text = categories[index].highlightText;
                }
            }
        }

        private void OnCategoryExit()
        {
            _categoryNamePanel.SetActive(false);
        }

        private void OnClickCategory(int index)
        {
            OnCategoryExit();
            // Clicking the default always raises OnCategoryChanged, whereas a regular category
            // raises it only when the selection actually changes.
            if (index == -1)
            {
                currentCategory = defaultCategory;
                if (OnCategoryChanged != null)
                {
                    OnCategoryChanged();
                }
            }
            else
            {
                if (currentCategory != categories[index])
                {
                    currentCategory = categories[index];
                    if (OnCategoryChanged != null)
                    {
                        OnCategoryChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the scrollbar by the frame time, so holding for about one second covers the whole
        /// 0-1 range, which Scrollbar clamps.
        /// </summary>
        public void ButtonDown()
        {
            _categoryScrollBar.value -= Time.deltaTime;
        }

        public void ButtonUp()
        {
            _categoryScrollBar.value += Time.deltaTime;
        }
    }
}
