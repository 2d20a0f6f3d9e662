/*
 * Drives the panel from three entry points: Start prepares it and picks the first conversation,
 * Update turns it and opens or closes it on range changes, and callers use
 * UpdateConversationAndShowUIDialog, ShowUIDialog or HideUIDialog. Each show rebuilds footer and
 * grid from activeConversation before the scale-up tween, then reveals them and types the text
 * when the tween completes. The _visible flag is shared between the show and hide paths, so a hide
 * whose tween ends after a newer show leaves the panel active. Panel clicks come back through
 * OnFooterButtonClicked and OnGridButtonClicked, which notify first and then run the
 * conversation's own UnityEvents.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using ZALRAZO.Unity.XR.Dialog.UI;

namespace ZALRAZO.Unity.XR.Dialog
{
    /// <summary>
    /// A dialog in the scene (a character's speech bubble): it shows the active
    /// <see cref="Conversation"/> in its <see cref="Panel"/>, opens when the active user comes
    /// within <see cref="activationRange"/> (0: only on demand) and closes when the user leaves,
    /// turns the panel towards the user, and tells NotifyManager of every click ("validate",
    /// "cancel", "previous", "repeat", "clicked|id").
    /// </summary>
    public class DialogController : MonoBehaviour
    {
        /// <summary>
        /// Conversations are looked up here by ID; while it is null, activeConversation is never
        /// replaced.
        /// </summary>
        [Header("General Settings")]
        public DialogData data;

        [Tooltip("Conversation loaded at start.")]
        public string initialConversationID;

        [Tooltip("Delay per word of the text: 0.1 = 10 words per second.")]
        public float textSpeed = 0.1f;

        [Tooltip("Distance under which the active user opens the dialog; 0 = opened only by code.")]
        public float activationRange = 2f;

        [Tooltip("Turn the panel towards the active user.")]
        public bool lookAtUser = true;

        [Tooltip("Conversation currently loaded on the panel, not necessarily displayed.")]
        public Conversation activeConversation = new Conversation();

        [Header("UI Components")]
        [Tooltip("Scaled to show and hide the panel, and turned towards the user.")]
        public Transform anchor;
        /// <summary>
        /// Used without a null check by Start and by every show, hide and click path, so it must be
        /// assigned.
        /// </summary>
        public Panel dialogPanel;

        /// <summary>
        /// Duration of both the scale-up and the scale-down tweens.
        /// </summary>
        private const float SPEED = 0.25f;
        /// <summary>
        /// Set at the start of a show or hide, not when its tween ends, so a hide's completion
        /// callback can tell that a newer show has begun.
        /// </summary>
        private bool _visible;
        /// <summary>
        /// Last range state, compared each frame so that only crossings act.
        /// </summary>
        private bool _userInRange;

        private void Start()
        {
            if (anchor == null)
                anchor = transform;

            dialogPanel.AwakeInit();
            dialogPanel.StartInit();
            if (dialogPanel.grid != null)
                dialogPanel.grid.OnGridButtonClickedEvent = OnGridButtonClicked;

            // An unknown ID keeps the serialized activeConversation.
            if (data != null && !string.IsNullOrEmpty(initialConversationID))
            {
                Conversation conversation = data.GetConversationByID(initialConversationID);
                if (conversation != null)
                    activeConversation = conversation;
            }

            // With a range, the dialog starts shrunk and inactive until the user first comes near.
            // Without one, it is visible when the panel object was left active.
            if (activationRange > 0f)
            {
                anchor.localScale = Vector3.zero;
                dialogPanel.gameObject.SetActive(false);
            }
            else
            {
                _visible = dialogPanel.gameObject.activeSelf;
            }
        }

        private void Update()
        {
            Transform head = GetUserHead();
            // Without an active user with a head, the panel neither turns nor opens or closes.
            if (head == null)
                return;

            if (lookAtUser)
            {
                Vector3 direction = anchor.position - head.position;
                // Flattening keeps the turn about the vertical axis. Example: head (0,1.7,0) and
                // anchor (1,1.5,1) give direction (1,0,1), a 45° yaw.
                direction.y = 0f;
                // A head straight above or below the anchor gives a zero vector, so the previous
                // rotation is kept.
                if (direction.sqrMagnitude > Mathf.Epsilon)
                    anchor.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }

            if (activationRange > 0f)
            {
                // The distance is in 3D and inclusive: with range 2, exactly 2 m counts as in
                // range.
                bool inRange = Vector3.Distance(head.position, anchor.position) <= activationRange;
                // Show, hide and the messages fire once per entry or exit, not every frame.
                if (inRange != _userInRange)
                {
                    _userInRange = inRange;
                    if (inRange)
                    {
                        ShowUIDialog();
                        NotifyManager.SendMessage(this, Message.USER_IN_RANGE, activeConversation);
                    }
                    else
                    {
                        HideUIDialog();
                        NotifyManager.SendMessage(this, Message.USER_OUT_OF_RANGE, activeConversation);
                    }
                }
            }
        }

        private static Transform GetUserHead()
        {
            if (!NotifyManager.isInstantiated)
                return null;
            IUser user = NotifyManager.instance.activeUser;
            // Gives null when the user is destroyed or has no head.
            if (user.IsDestroyed() || user.head == null)
                return null;
            return user.head.transform;
        }

        /// <summary>
        /// Loads the conversation with that ID (the active one is kept when there is no data or no
        /// such conversation) and shows the dialog.
        /// </summary>
        public void UpdateConversationAndShowUIDialog(string conversationID)
        {
            if (data != null)
            {
                Conversation conversation = data.GetConversationByID(conversationID);
                if (conversation != null)
                    activeConversation = conversation;
            }
            // Hiding first restarts the scale and the text. ShowUIDialog then sets _visible back
            // to true, so that hide's completion does not deactivate the panel.
            if (_visible)
                HideUIDialog();
            ShowUIDialog();
        }

        /// <summary>
        /// Opens the panel (scaling it up), sets its footer and grid for the active conversation,
        /// then types its text.
        /// </summary>
        public Sequence ShowUIDialog()
        {
            _visible = true;
            dialogPanel.gameObject.SetActive(true);
            // Cleared so the previous text is not seen while the panel grows.
            dialogPanel.text.text = string.Empty;
            bool hasFooter = UpdateFooter();
            bool hasGrid = UpdateGrid();

            Sequence sequence = DOTween.Sequence();
            // Scales from the current scale to 1, with an overshoot.
            sequence.Append(anchor.DOScale(1f, SPEED).SetEase(Ease.OutBack));
            sequence.OnComplete(() =>
            {
                if (hasFooter)
                    dialogPanel.ShowFooter(false);
                else
                    dialogPanel.HideFooter(false);
                if (dialogPanel.grid != null)
                {
                    if (hasGrid)
                        dialogPanel.grid.Show(true);
                    else
                        dialogPanel.grid.Hide(false);
                }
                // Typing starts only once the panel is open. At 0.1 per word, a 20-word text takes
                // about 2 s.
                dialogPanel.text.DisplayTextOverTime(activeConversation.dialogText, textSpeed);
            });
            return sequence;
        }

        /// <summary>
        /// Stops the text and closes the panel (scaling it down).
        /// </summary>
        public Sequence HideUIDialog()
        {
            _visible = false;
            // Typing stops at once, before the shrink starts.
            dialogPanel.text.StopDisplayText();

            Sequence sequence = DOTween.Sequence();
            sequence.Append(anchor.DOScale(0f, SPEED).SetEase(Ease.InBack));
            sequence.OnComplete(() =>
            {
                // Skipped when a show was called during the shrink, which would otherwise leave a
                // shown dialog inactive.
                if (!_visible)
                    dialogPanel.gameObject.SetActive(false);
            });
            return sequence;
        }

        public void OnFooterButtonClicked(FooterButton.Type type)
        {
            if (activeConversation == null)
                return;

            // The selected answers go with the footer message. Without a grid, an empty array is
            // sent.
            GridButtonContent[] selectedButtons = dialogPanel.grid != null
                ? activeConversation.ConvertUIButtonInButtonContent(dialogPanel.grid.GetSelectedButtons())
                : new GridButtonContent[0];

            string message = null;
            switch (type)
            {
                case FooterButton.Type.Validate:
                    message = "validate";
                    break;
                case FooterButton.Type.Cancel:
                    message = "cancel";
                    break;
                case FooterButton.Type.Previous:
                    message = "previous";
                    break;
                case FooterButton.Type.Repeat:
                    message = "repeat";
                    break;
            }
            // Types outside these four send nothing, but their OnClick below still runs.
            if (message != null)
                NotifyManager.SendMessage(this, Message.Combine(message), activeConversation, selectedButtons);

            // Repeat types the text again from the start after the notification.
            if (type == FooterButton.Type.Repeat)
                dialogPanel.text.DisplayTextOverTime(activeConversation.dialogText, textSpeed);

            // Only the first content of that type runs. A panel button with no matching content
            // only notifies.
            FooterButtonContent content = activeConversation.GetFooterButtonByType(type);
            if (content != null && content.OnClick != null)
                content.OnClick.Invoke();
        }

        public void OnGridButtonClicked(string buttonID)
        {
            if (activeConversation == null)
                return;

            // Sent even when the ID matches no content, before the content's OnClick.
            NotifyManager.SendMessage(this, Message.Combine("clicked", buttonID), activeConversation);

            GridButtonContent content = activeConversation.GetGridButtonByID(buttonID);
            if (content != null && content.OnClick != null)
                content.OnClick.Invoke();
        }

        private bool UpdateFooter()
        {
            // Distinct counts duplicate types once. Panel buttons whose type is absent are hidden.
            List<FooterButton.Type> types = activeConversation.footersButtons.Select(b => b.Type).Distinct().ToList();
            SetActive(dialogPanel.validate, types.Contains(FooterButton.Type.Validate));
            SetActive(dialogPanel.cancel, types.Contains(FooterButton.Type.Cancel));
            SetActive(dialogPanel.repeat, types.Contains(FooterButton.Type.Repeat));
            SetActive(dialogPanel.previous, types.Contains(FooterButton.Type.Previous));
            return types.Count > 0;
        }

        private static void SetActive(Component component, bool active)
        {
            if (component != null)
                component.gameObject.SetActive(active);
        }

        private bool UpdateGrid()
        {
            if (dialogPanel.grid == null)
                return false;
            // Cleared so answers of the previous conversation do not remain. The new ones are
            // added in list order.
            dialogPanel.grid.Clear();
            foreach (GridButtonContent c in activeConversation.gridButtons)
                dialogPanel.grid.Add(c.ID, c.groupID, c.buttonText, c.associatedText, c.sprite, c.color);
            // Decides whether the grid is shown or hidden when the panel finishes opening.
            return activeConversation.gridButtons.Count > 0;
        }
    }
}
