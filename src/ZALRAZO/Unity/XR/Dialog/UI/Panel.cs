/*
 * Animates and routes a dialog panel's footer of small buttons. Hovering a button scales it up and
 * moves it toward the viewer. A click sends the button's type to a parent DialogController if one
 * was found, otherwise to the OnFooterButtonClickedEvent delegate. The footer is hidden by moving
 * it to local Y equal to the mask's height and shown by moving it back to zero. Clicks are ignored
 * while an animated slide runs.
 */
namespace ZALRAZO.Unity.XR.Dialog.UI {
    using ZALRAZO.Unity.UI;
    using ZALRAZO.Unity.XR.Dialog;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using ZALRAZO.Utils.Log;
    using ZALRAZO.Utils;

    public class Panel : MonoBehaviour {
        [Header("Visual")]
        public Image icon;
        public Image quote;

        [Tooltip("Text displayed in the NPC window.")]
        public UIGhostedText text;

        [Tooltip("Grid containing buttons used to display answers for multiple choices questions")]
        public Grid grid;

        [Header("Footer")]
        [Tooltip("Footer contains the small buttons at the bottom of the UI")]
        public RectTransform footer;

        public RectTransform mask;

        [Header("Footer Buttons")]
        public Button validate;
        public Button repeat;
        public Button previous;
        public Button cancel;

        private RectTransform rectTransform;
        private DialogController dialogController;
        private Mask maskComponent;
        /// <summary>
        /// True from the start to the end of an animated footer slide, and ButtonClick ignores
        /// clicks while it is set; the non-animated path leaves it unchanged.
        /// </summary>
        private bool _updating;

        private const float SPEED = 0.25f;

        public FooterButtonEvent OnFooterButtonClickedEvent;

        /// <summary>
        /// Skips caching when AwakeInit has already run, since rectTransform is then set.
        /// </summary>
        private void Awake() {
            if (rectTransform == null) {
                AwakeInit();
            }
        }

        /// <summary>
        /// Needs mask to carry a Mask component; the mask starts disabled, matching a visible
        /// footer.
        /// </summary>
        public void AwakeInit() {
            rectTransform = GetComponent<RectTransform>();
            maskComponent = mask.GetComponent<Mask>();
            maskComponent.enabled = false;
        }
        private void Start() {
            // Reruns StartInit when no controller is cached or this object has no Collider.
            if (dialogController == null || GetComponent<Collider>() == null) {
                StartInit();
            }
        }

        public void StartInit() {
            // Stays null when no DialogController is above this object, and ButtonClick then falls
            // back to the event.
            dialogController = GetComponentInParent<DialogController>();
        }

        public void ButtonEnter(FooterButton button) {
            Sequence t = DOTween.Sequence();
            // Scale X and Y to 1.1 and local Z to -10 run together over SPEED seconds.
            t.Append(button.transform.DOScaleX(1.1f, SPEED).SetEase(Ease.OutBack));
            t.Join(button.transform.DOScaleY(1.1f, SPEED).SetEase(Ease.OutBack));
            t.Join(button.rectTransform.DOLocalMoveZ(-10f, SPEED).SetEase(Ease.OutBack));
        }

        public void ButtonExit(FooterButton button) {
            Sequence t = DOTween.Sequence();
            t.Append(button.transform.DOScale(Vector3.one, SPEED).SetEase(Ease.OutBack));
            t.Join(button.rectTransform.DOLocalMoveZ(0, SPEED).SetEase(Ease.OutBack));
        }

        /// <summary>
        /// The controller takes precedence; the event fires only without one, and nothing happens
        /// if neither exists.
        /// </summary>
        public void ButtonClick(FooterButton button) {
            if (_updating == false) {
                if (dialogController != null) {
                    dialogController.OnFooterButtonClicked(button.type);
                }
                else if (OnFooterButtonClickedEvent != null) {
                    OnFooterButtonClickedEvent(button.type);
                }
            }
        }

        public Sequence HideFooter(bool animated = true) {
            return SetFooterVisibility(false, animated);
        }

        public Sequence ShowFooter(bool animated = true) {
            return SetFooterVisibility(true, animated);
        }

        /// <summary>
        /// For example, with a mask height of 40 a hide moves the footer to local Y 40. When
        /// animated, the mask turns on as a hide starts and off only when a show completes, so the
        /// footer is clipped throughout. When not animated, it returns null, so callers must check.
        /// </summary>
        private Sequence SetFooterVisibility(bool visible, bool animated = true) {
            float value = 0f;
            if (visible == false) {
                value = mask.sizeDelta.y;
            }

            if (animated) {
                Sequence t = DOTween.Sequence();
                t.Append(footer.transform.DOLocalMoveY(value, SPEED));
                t.OnStart(() => {
                    _updating = true;
                    if (visible == false) {
                        maskComponent.enabled = true;
                    }
                });
                t.OnComplete(() => {
                    if (visible == true) {
                        maskComponent.enabled = false;
                    }
                    _updating = false;
                });
                return t;
            }
            else {
                maskComponent.enabled = !visible;
                footer.transform.localPosition = footer.transform.localPosition.Y(value);
                return null;
            }
        }

        /// <summary>
        /// Shows the footer in OnComplete as a separate tween, so the returned sequence finishes
        /// before the footer is visible again.
        /// </summary>
        public Sequence HideShowFooter() {
            Sequence t = DOTween.Sequence();
            t.Append(HideFooter());
            t.SetDelay(0.25f);
            t.OnComplete(() => ShowFooter());
            return t;
        }

        private static ZALRAZO.Utils.Log.ILogger _logger;
        /// <summary>
        /// Stays null, and is looked up again on each access, until an ILogging implementation is
        /// available.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger {
            get {
                if (_logger == null) {
                    ILogging l = Implementator.Get<ILogging>();
                    if (l != null)
                        _logger = l.Get("UnityLogger", "UI_DIALOG");
                }

                return _logger;
            }
        }

        /// <summary>
        /// Calls are removed at compile time unless DEBUG_UI_DIALOG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_UI_DIALOG")]
        public static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        
    }

    public delegate void FooterButtonEvent(FooterButton.Type type);
}
