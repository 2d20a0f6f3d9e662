/*
 * Builds answer buttons from a prefab under a content transform and keeps them in a list. Their
 * toggle changes become a single choice within each group plus an ID callback. Add creates and
 * wires a button, and Clear destroys them all. Show and Hide scale the grid vertically with a
 * tween and switch its active state. Which buttons are selected lives only in the buttons'
 * toggles, which GetSelectedButtons reads back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    public delegate void GridButtonEvent(string buttonID);

    /// <summary>
    /// The answers of a dialog panel: buttons made from <see cref="buttonPrefab"/> under
    /// <see cref="content"/>. A click selects the button (deselecting the others of its group) and
    /// calls <see cref="OnGridButtonClickedEvent"/> with its ID.
    /// </summary>
    public class Grid : MonoBehaviour
    {
        public GridButton buttonPrefab;
        public RectTransform content;

        public GridButtonEvent OnGridButtonClickedEvent;

        private const float SPEED = 0.25f;
        private readonly List<GridButton> _buttons = new List<GridButton>();

        public void Add(string id, string groupID, string buttonText, string associatedText, Sprite sprite, Color color)
        {
            // Falls back to the grid's own transform when no content is set.
            Transform parent = (content != null) ? content : transform;
            GridButton button = buttonPrefab.gameObject.InstantiateTo(parent, id).GetComponent<GridButton>();
            button.Setup(id, groupID, buttonText, associatedText, sprite, color);
            if (button.toggle != null)
                button.toggle.onValueChanged.AddListener(isOn => OnButtonValueChanged(button, isOn));
            _buttons.Add(button);
        }

        public void Clear()
        {
            foreach (GridButton button in _buttons)
            {
                if (button != null)
                    Destroy(button.gameObject);
            }
            _buttons.Clear();
        }

        /// <summary>
        /// The buttons selected at the moment, in grid order.
        /// </summary>
        public List<GridButton> GetSelectedButtons()
        {
            return _buttons.FindAll(b => b != null && b.toggle != null && b.toggle.isOn);
        }

        public Tween Show(bool animated = true)
        {
            gameObject.SetActive(true);
            if (!animated)
            {
                transform.localScale = Vector3.one;
                return null;
            }
            // Starting at zero height makes each animated show grow from flat, even when the grid
            // was already visible.
            transform.localScale = new Vector3(1f, 0f, 1f);
            return transform.DOScaleY(1f, SPEED).SetEase(Ease.OutBack);
        }

        public Tween Hide(bool animated = true)
        {
            if (!animated)
            {
                gameObject.SetActive(false);
                return null;
            }
            // Deactivation waits for the tween to end so the shrink can be seen; a hide without
            // animation deactivates at once.
            return transform.DOScaleY(0f, SPEED).SetEase(Ease.InBack).OnComplete(() => gameObject.SetActive(false));
        }

        private void OnButtonValueChanged(GridButton button, bool isOn)
        {
            // Turning a grouped button on turns off the others with the same groupID, which runs
            // this handler again with isOn false and raises no event; buttons with an empty group
            // can be on together.
            if (isOn && !string.IsNullOrEmpty(button.groupID))
            {
                foreach (GridButton other in _buttons)
                {
                    if (other != button && other != null && other.groupID == button.groupID && other.toggle != null)
                        other.toggle.isOn = false;
                }
            }
            if (isOn && OnGridButtonClickedEvent != null)
                OnGridButtonClickedEvent(button.ID);
        }
    }
}
