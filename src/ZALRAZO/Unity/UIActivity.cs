/*
 * Drives one activity selection screen. Start builds the star slots, shows the last score, saves
 * the highlight's default look, sets the lock state from another activity's best score, and then
 * plays a power-on animation. Pointer enter and exit expand and collapse the screen with DOTween
 * sequences, gated by the State field. Each new animation replaces currentSequence after killing
 * or completing the previous one. UIActivityButton children forward their events here; Play on an
 * unlocked non-Demonstration screen disables every registered screen, powers the others off,
 * shrinks them all and then invokes OnPlayButtonClick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.EventSystems;

using ID = ZALRAZO.Unity.Activity.ID;

namespace ZALRAZO.Unity
{
    public class UIActivity : MonoBehaviour, ISequence, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Header("Activity Settings")]
        [Tooltip("Activity linked with this screen")]
        public ID id;

        [Header("Unlock Conditions")]
        [Tooltip("Activity that need to be evaluated to unlock this one")]
        public ID activityNeeded;
        [Tooltip("The number of stars needed in the activity above to unlock this screen")]
        public int scoreNeeded;

        [Header("UI Settings")]
        public Canvas canvas;
        public CanvasGroup background;
        public Image lockScreen;
        public RectTransform scoreContainer;
        public GameObject scorePrefab;
        public Header header;
        public Body description;

        [Tooltip("Add here the actions you want to associate with the PlayButton clicked event.")]
        public UnityEvent OnPlayButtonClick;

        [System.NonSerialized]
        static List<UIActivity> instances = new List<UIActivity>();

        [Tooltip("If true, the screen can not be selected.")]
        public bool locked = true;
        [SerializeField,Tooltip("If true, the screen can not be selected, even if the locked boolean is false")]
        internal bool forceLock = true;
        [Tooltip("Maximal score of the activity linked with this activity")]
        public int maxScore = 5;

        //Internal parameters ----------------------------
        Image highlight;
        /// <summary>
        /// Saved in Start before the highlight is blanked, so PowerOn can animate back to the real
        /// colour and size.
        /// </summary>
        Color hightlightDefaultColor;
        Vector2 hightlightDefaultSize;
        /// <summary>
        /// Latest animation handle; Kill and Complete act only on this one, so each new animation
        /// must be stored here.
        /// </summary>
        Sequence currentSequence;
        bool powered;

        ActivityLauncher activityLauncher;
        TransformData parentTransformData;

        /// <summary>
        /// Set true when Enter's expand finishes and false when Exit's collapse finishes;
        /// ButtonEnter delays its scale while this is false.
        /// </summary>
        bool open;

        /// <summary>
        /// Base time for the Enter and Exit tweens. ButtonClick lowers it to 0.1 and never sets it
        /// back.
        /// </summary>
        private float duration = 2;
        /// <summary>
        /// Enter and Exit only run in On; the two Powering states are transitions in which hover is
        /// ignored.
        /// </summary>
        State state = State.Off;
        List<UIStarSlot> scoreList = new List<UIStarSlot>();
        const float SCORE_SCALING_TIME = 1;

        private int _score;
        const float SPEED = 0.25f;
        private static ZALRAZO.Utils.Log.ILogger _logger;

        public string customName = string.Empty;

        private void Start()
        {
            parentTransformData = new TransformData();
            parentTransformData.CopyFrom(transform.parent);
            activityLauncher = GetComponentInParent<ActivityLauncher>();

            // Prefab copies without a UIStarSlot are created but not added to scoreList, which
            // shortens the list used by the score setter.
            for (int i = 0; i < maxScore; i++)
            {
                var obj = scorePrefab.InstantiateTo(scoreContainer, (i + 1).ToString(), true, true, true);
                var script = obj.GetComponent<UIStarSlot>();
                if (script)
                    scoreList.Add(script);
            }

            // The score must be set after scoreList is built, because the setter indexes into it.
            // The value is floored, so a last score of 3.7 shows three stars.
            if (ActivityData.instance.GetLast(id) != null)
            {
                score = Mathf.FloorToInt(ActivityData.instance.GetLast(id).score);
            }
            else
            {
                score = 0;
            }

            instances.Add(this);

            // The canvas's own Image acts as the highlight. It is blanked to white at zero size,
            // so PowerOn grows it back from nothing.
            highlight = canvas.GetComponent<Image>();
            hightlightDefaultColor = highlight.color;
            hightlightDefaultSize = highlight.rectTransform.sizeDelta;
            highlight.color = Color.white;
            highlight.rectTransform.sizeDelta = Vector2.zero;
            background.alpha = 0;
            UpdateLockState();


            // Demonstration screens are not powered on here, so after Start their state stays Off
            // and Enter and Exit do nothing.
            if (this.id != ID.Demonstration)
                PowerOn();


            // Because of the break, only the first activity returned for this id is used; its
            // description replaces the help text only when it is not empty.
            if (ActivityManager.instance != null && description.help != null)
            {
                foreach (var act in ActivityManager.instance.GetActivitiesByID(id))
                {
                    if ((act as ActivityBase).activityDescription != string.Empty)
                        description.help.text = (act as ActivityBase).activityDescription;
                    break;
                }
            }
        }

        void OnDestroy()
        {
            instances.Remove(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Enter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Exit();
        }

        /// <summary>
        /// A click on the screen itself does nothing; launching goes through UIActivityButton to
        /// ButtonClick.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            return;
        }

        #region GameObject Editor
        /// <summary>
        /// Editor-time sync. It shows the header text for Demonstration, or otherwise the numbered
        /// circle showing id's byte value. It renames the parent after id and clamps the score
        /// fields against the parent launcher.
        /// </summary>
        void OnValidate()
        {
            if (this.gameObject.activeInHierarchy)
            {
                if (this.id == ID.Demonstration)
                {
                    this.header.circle.gameObject.SetActive(false);
                    this.header.text.gameObject.SetActive(true);
                }
                else
                {
                    this.header.circle.gameObject.SetActive(true);
                    this.header.text.gameObject.SetActive(false);

                    if (this.id != ID.Demonstration)
                        this.header.number.text = ((byte)id).ToString();
                }

                if (this.transform.parent.gameObject.scene.name != null)
                    this.transform.parent.name = id.ToString();

                ActivityLauncher al = GetComponentInParent<ActivityLauncher>();

                if (al)
                {
                    // For example, with a launcher maxScore of 3, a maxScore of 5 becomes 3 and -1
                    // becomes 0.
                    maxScore = Mathf.Min(maxScore, al.maxScore);
                    maxScore = Mathf.Max(maxScore, 0);

                    scoreNeeded = Mathf.Min(scoreNeeded, al.maxScore);
                    scoreNeeded = Mathf.Max(scoreNeeded, 0);
                }
            }
        }
        #endregion

        void Enter()
        {
            if (locked == false && this.id != ID.Demonstration && state == State.On)
            {
                // Kill without completing, so a running Exit stops where it is and the new tweens
                // start from the current values.
                Kill();
                Sequence sequence = DOTween.Sequence();
                sequence.Append(description.text.DOFade(0, 0.2f).SetEase(Ease.OutExpo));
                sequence.Join(background.DOFade(1, 0.5f).SetEase(Ease.OutExpo));
                sequence.Join(header.container.DOAnchorPosY(header.container.sizeDelta.y, duration / 2).SetEase(Ease.OutExpo));

                // This local shadows the open field, which is why the callback writes this.open.
                Sequence open = DOTween.Sequence();
                open.Join(description.container.DOSizeDelta(new Vector2(description.container.sizeDelta.x, 90), duration / 4).SetEase(Ease.OutExpo));
                open.Join(description.text.DOFade(1, duration / 4).SetEase(Ease.InOutExpo));
                open.OnComplete(() =>
                {
                    this.open = true;
                    activityLauncher.ShowInformationPanel(this);
                });

                // Both parts are joined so they start together. Only the outer sequence is kept in
                // currentSequence, so a later Kill stops the whole expand.
                Sequence all = DOTween.Sequence();
                all.Join(sequence);
                all.Join(open);
                currentSequence = all;
            }
        }

        /// <summary>
        /// Collapses the screen: the header returns to y 0, the background fades out, the
        /// description grows back to 400 high, and open clears when done. Unlike Enter, this also
        /// runs when the screen is locked.
        /// </summary>
        void Exit()
        {
            if (state == State.On)
            {
                Kill();
                Sequence sequence = DOTween.Sequence();
                sequence.Append(header.container.DOAnchorPosY(0, duration / 2).SetEase(Ease.OutExpo));
                sequence.Join(background.DOFade(0, 0.2f).SetEase(Ease.OutExpo));
                sequence.Join(description.container.DOSizeDelta(new Vector2(description.container.sizeDelta.x, 400), duration / 2).SetEase(Ease.OutExpo));
                sequence.Join(description.text.DOFade(1, duration).SetEase(Ease.InOutExpo));
                sequence.OnComplete(() => this.open = false);
                currentSequence = sequence;
            }
        }

        /// <summary>
        /// When either lock flag is set, the screen is locked first and then unlocked if the best
        /// score for activityNeeded reaches scoreNeeded. For example, with a need of 3, a best of 3
        /// unlocks and a best of 2 stays locked; no recorded best also stays locked. With neither
        /// flag set, the screen always unlocks.
        /// </summary>
        public void UpdateLockState()
        {
            if (this.locked == true || forceLock == true)
            {
                Lock(true);

                if (ActivityData.instance.GetBestScore(activityNeeded) != null &&
                    ActivityData.instance.GetBestScore(activityNeeded).score >= scoreNeeded
                    )
                {
                    Unlock(true);
                }
            }
            else
            {
                Unlock(true);
            }
        }

        /// <summary>
        /// Shows the lock overlay by scaling it to 1 (Unlock scales it to 0). The scale tween is
        /// not added to the returned sequence, which stays empty.
        /// </summary>
        public Sequence Lock(bool animated = true)
        {
            this.locked = true;
            Sequence sequence = DOTween.Sequence();

            if (animated == true)
            {
                lockScreen.transform.DOScale(Vector3.one, 0.5f);
            }
            else
            {
                lockScreen.transform.localScale = Vector3.one;
            }

            return sequence;
        }

        public Sequence Unlock(bool animated = true)
        {
            this.locked = false;
            Sequence sequence = DOTween.Sequence();

            if (animated == true)
            {
                lockScreen.transform.DOScale(Vector3.zero, 0.5f);
            }
            else
            {
                lockScreen.transform.localScale = Vector3.zero;
            }

            return sequence;
        }

        public Sequence PowerOn()
        {
            // Complete first, so a running animation jumps to its end and fires its callbacks
            // before state is overwritten.
            Complete();
            SetChildrenState(false);
            state = State.PoweringOn;

            Sequence sequence = DOTween.Sequence();

            // The highlight flashes black, then turns white while it grows to its saved size over
            // a random 1 to 2 s, then eases to its saved colour. The children stay hidden until
            // the end.
            sequence.Append(highlight.DOColor(Color.black, 0.2f).SetEase(Ease.OutExpo));
            sequence.Append(highlight.DOColor(Color.white, 0.8f).SetEase(Ease.OutExpo));
            sequence.Join(highlight.rectTransform.DOSizeDelta(hightlightDefaultSize, UnityEngine.Random.Range(1f, 2f)).SetEase(Ease.OutExpo));
            sequence.Append(highlight.DOColor(hightlightDefaultColor, 0.6f).SetEase(Ease.OutExpo));
            sequence.OnComplete(() =>
            {
                SetChildrenState(true);
                state = State.On;
            });


            currentSequence = sequence;
            return sequence;
        }

        /// <summary>
        /// Children are hidden at once, and state only reaches Off after the collapse finishes.
        /// </summary>
        public Sequence PowerOff()
        {
            Complete();
            state = State.PoweringOff;
            highlight.color = Color.white;
            SetChildrenState(false);

            Sequence sequence = DOTween.Sequence();
            // The highlight shrinks to half its width and 1/100 of its height, then to zero, each
            // step with a random duration; for example, 400×300 goes to 200×3 and then to 0×0.
            sequence.Append(highlight.rectTransform.DOSizeDelta(new Vector2(highlight.rectTransform.sizeDelta.x / 2, highlight.rectTransform.sizeDelta.y / 100), UnityEngine.Random.Range(0.2f, 0.8f)).SetEase(Ease.OutExpo));
            sequence.Append(highlight.rectTransform.DOSizeDelta(new Vector2(0, 0), UnityEngine.Random.Range(0.6f, 1.2f)).SetEase(Ease.OutExpo));
            sequence.OnComplete(() => state = State.Off);

            currentSequence = sequence;
            return sequence;
        }

        /// <summary>
        /// Only direct children of the canvas are toggled; the canvas and its highlight Image stay
        /// visible.
        /// </summary>
        void SetChildrenState(bool value)
        {
            foreach (Transform t in this.canvas.GetComponent<Transform>())
            {
                t.gameObject.SetActive(value);
            }
        }

        public int score
        {
            get { return _score; }
            // Slots below score-1 are shown instantly and the rest are hidden instantly, then the
            // slot at score-1 scales in over the full time. For example, score 3 with 5 slots
            // shows slots 0 to 1, hides 2 to 4, then animates slot 2. The score must not exceed
            // scoreList.Count; zero or less hides every slot.
            set
            {
                _score = value;

                for (int i = 0; i < scoreList.Count; i++)
                {
                    if (i < _score - 1)
                        scoreList[i].Show(SCORE_SCALING_TIME / 2).Complete();
                    else
                        scoreList[i].Hide(SCORE_SCALING_TIME / 2).Complete();
                }

                if (_score > 0)
                    scoreList[_score - 1].Show(SCORE_SCALING_TIME);
            }
        }

        public UIStarSlot[] starSlots
        {
            // Returns a new array on each call, so callers cannot add or remove slots.
            get { return scoreList.ToArray(); }
        }

        #region Button Reaction

        [System.Serializable]
        public class Header
        {
            public RectTransform container;
            public Image background;
            public Text text;
            public Image circle;
            public Text number;
        }

        [System.Serializable]
        public class Body
        {
            public RectTransform container;
            public Image background;
            public Text text;

            private ITextMeshProUGUI_Wrapper _help;
            /// <summary>
            /// Lazily finds the first direct child of container that has an
            /// ITextMeshProUGUI_Wrapper and caches it; if none is found, it searches again on the
            /// next access.
            /// </summary>
            public ITextMeshProUGUI_Wrapper help
            {
                get
                {
                    if (_help == null)
                    {

                        foreach (Transform child in this.container.transform)
                        {
                            _help = child.GetComponent<ITextMeshProUGUI_Wrapper>();

                            if (_help != null)
                                break;
                        }
                    }
                    return _help;
                }

            }
        }

        public Sequence ButtonEnter(UIActivityButton button)
        {
            Sequence sequence = DOTween.Sequence();

            // Before the screen has opened, the scale-up waits duration/4, which is 0.5 s with the
            // default duration of 2.
            if (this.open == false)
                sequence.SetDelay(duration / 4);

            sequence.Append(button.transform.DOScaleX(1.1f, SPEED).SetEase(Ease.OutBack));
            sequence.Join(button.transform.DOScaleY(1.1f, SPEED).SetEase(Ease.OutBack));

            return sequence;
        }

        public Sequence ButtonExit(UIActivityButton button)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(button.transform.DOScale(Vector3.one, SPEED).SetEase(Ease.OutBack));
            return sequence;
        }

        /// <summary>
        /// The launcher hears about every click, whatever the lock state; only Play on an unlocked
        /// non-Demonstration screen starts the launch.
        /// </summary>
        public void ButtonClick(UIActivityButton button)
        {
            if (activityLauncher)
            {
                activityLauncher.Click(this, button.type);
            }
            if (button.type == UIActivityButton.Type.Play && locked == false && this.id != ID.Demonstration)
            {
                // Disables every screen, this one included, along with each screen's IActivable,
                // which every screen must have or GetComponent returns null here.
                foreach (var activity in instances)
                {
                    activity.enabled = false;
                    activity.GetComponent<IActivable>().active = false;
                }
                base.transform.parent.DOLocalMoveZ(0.2f, 2f).SetEase(Ease.InOutBack);
                // With 0.1, the following Exit collapses in 0.05 to 0.1 s; the value stays changed
                // afterwards.
                duration = 0.1f;
                Exit();

                // After a 2 s pause, the other screens shrink one after another for 0.2 s each,
                // then this one shrinks over 1 s, and only then does OnPlayButtonClick fire. For
                // example, with 4 screens this takes 2 + 3×0.2 + 1 = 3.6 s.
                Sequence desactivateElements = DOTween.Sequence();
                desactivateElements.PrependInterval(2f);

                foreach (var uiactivity in instances)
                {
                    if (uiactivity != this)
                    {
                        uiactivity.PowerOff();
                        desactivateElements.Append(uiactivity.transform.parent.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InOutQuad));
                    }
                }

                desactivateElements.Append(base.transform.parent.DOScale(Vector3.zero, 1f).SetEase(Ease.InOutQuad));
                desactivateElements.OnComplete(() =>
                {
                    this.OnPlayButtonClick.Invoke();
                });
            }
        }

        #endregion

        /// <summary>
        /// Restores the parent pose saved in Start, so Start must have run first.
        /// </summary>
        public void RestoreParentTransform()
        {
            parentTransformData.Restore();
        }

        /// <summary>
        /// Stops currentSequence, and when complete is true it first jumps the sequence to its end.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        /// <summary>
        /// Jumps currentSequence to its end, by default running its callbacks, so state and open
        /// get their final values.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }

        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // Built on first use from the registered ILogging module; it stays null when none
                // is registered and is looked up again on the next access.
                if (_logger == null)
                {
                    ZALRAZO.Utils.Log.ILogging loggingModule = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
                    if (loggingModule != null)
                        _logger = loggingModule.Get("UnityLogger", "ACTIVITY");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Logging statement
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="paramList">Parameter list.</param>
        [System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
        public static void Log(string format, params System.Object[] paramList)
        {
            // These calls are compiled only when DEBUG_ACTIVITY is defined, and they need a
            // registered logging module.
            logger.Info(format, paramList);
        }

        /// <summary>
        /// Warning statement
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="paramList">Parameter list.</param>
        [System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
        public static void LogWarning(string format, params System.Object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        /// <summary>
        /// Error statement
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="paramList">Parameter list.</param>
        [System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
        public static void LogError(string format, params System.Object[] paramList)
        {
            logger.Error(format, paramList);
        }

        private enum State
        {
            On,
            PoweringOn,
            Off,
            PoweringOff
        }
    }
}
