/*
 * Runs an XR toolbox container that fans its items out around a central anchor when opened and
 * pulls them back in when closed. Trigger 1 on the box toggles between Open and Close. Both build
 * DOTween sequences from PopUp or PopDown for each item and move _state through Opening or Closing
 * to Open or Closed on completion. Add and Remove wrap each item in its own anchor under
 * mainAnchor, animate it in or out, and re-fan the rest while the box is open. Only one sequence
 * is tracked at a time; Kill stops it and snaps a transitional state to its end state. Start must
 * run first, because it creates mainAnchor.
 */
using DG.Tweening;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    using ZALRAZO.Unity;
    using ZALRAZO.Utils;
    using Utils.Log;

    /// <summary>
    /// Implementation of a XR Task, Single release availability
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Toolbox (Container) [ITargetDefault]")]
    public class Toolbox : Container, ITargetDefault, IHighlight
    {
        /// <summary>
        /// Toolbox state
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Opening and Closing last while a sequence runs; Kill or the sequence's completion
            /// turns them into Open and Closed.
            /// </summary>
            Open, Closed, Opening, Closing
        }

        [Header("Toolbox Settings")]

        [SerializeField, Tooltip("Indicates if the safety box is activated")]
        private bool _active = true;

        [Tooltip("XR Toolbox only, Open the toolbox")]
        public bool allowPicking = true;

        /// <summary>
        /// When set and the object has no collider, Start adds a BoxCollider.
        /// </summary>
        [Tooltip("Use XRToolboxItemHandler instead, except if you want to write your own code...")]
        public bool autoCollider = true;

        /// <summary>
        /// Used as the fan radius unless autoAdapt is set.
        /// </summary>
        [Tooltip("Distance from anchor to tool origin")]
        public float radius = 2f;

        /// <summary>
        /// Extra height given to the middle point of the drop path.
        /// </summary>
        [Tooltip("Height from toolbox to tool origin when dropping it")]
        public float dropHeigt = 2f;

        /// <summary>
        /// With autoAdapt, PopUp passes the current item count, minCount..maxCount and
        /// radiusMin..radiusMax to MathFuncs.Linearize to get the radius.
        /// </summary>
        [Header("Auto-radius Settings")]

        [Tooltip("Should adapt radius depending on tool's count")]
        public bool autoAdapt = false;

        [Tooltip("Should adapt radius depending on tool's count")]
        public float radiusMin = 0.1f;

        [Tooltip("Should adapt radius depending on tool's count")]
        public float radiusMax = 1f;

        [Tooltip("Should adapt radius depending on tool's count")]
        public int minCount = 1;

        [Tooltip("Should adapt radius depending on tool's count")]
        public int maxCount = 10;

        [Tooltip("Custom anchor offset relative to box")]
        public Vector3 offset = Vector3.zero;

        /// <summary>
        /// When set, Start places the anchor at the average of all renderer centers, and Update no
        /// longer resets it to offset.
        /// </summary>
        [Tooltip("Custom anchor offset relative to box")]
        public bool autoFindCenter = false;

        /// <summary>
        /// Parent of every item's own anchor; the fan rotates around it.
        /// </summary>
        GameObject mainAnchor;

        #region Log
        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logManager = Implementator.Get<ILogging>();
                    if (logManager != null)
                        _logger = logManager.Get(category: "TOOLBOX");
                }
                return _logger;
            }
        }
        [System.Diagnostics.Conditional("DEBUG_TOOLBOX")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        #endregion

        /// <summary>
        /// Starts Closed; only Open, Close, Kill and sequence completions change it.
        /// </summary>
        State _state = State.Closed;

        public State state
        {
            get
            {
                return _state;
            }
        }

        private Sequence currentSequence;

        /// <summary>
        /// Items face this user while the box is not closed. It is taken from the active user at
        /// Start, set on open and cleared on close.
        /// </summary>
        private IUser user;

        private Animation animation;

        private Animator animator;

        private void Start()
        {
            user = NotifyManager.instance.activeUser;

            animation = GetComponent<Animation>();
            animator = GetComponent<Animator>();

            if (autoCollider && gameObject.GetComponent<Collider>() == null)
                gameObject.AddComponent<BoxCollider>();

            mainAnchor = new GameObject();
            mainAnchor.name = "MainAnchor";

            mainAnchor.transform.parent = transform;
            mainAnchor.transform.localPosition = Vector3.zero + offset;

            if (autoFindCenter)
            {
                Vector3 position = Vector3.zero;

                Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
                // bounds.center is in world space, so the average sets position rather than
                // localPosition.
                foreach (Renderer renderer in renderers)
                    position += renderer.bounds.center;

                mainAnchor.transform.position = position / renderers.Length;
            }
        }

        /// <summary>
        /// Local position is reset to offset every frame, unless autoFindCenter placed the anchor.
        /// </summary>
        private void Update()
        {
            if (!autoFindCenter)
                mainAnchor.transform.localPosition = offset;
        }

        /// <summary>
        /// Each frame the items turn a deltaTime fraction of the way toward the user, about 1.7%
        /// per frame at 60 fps, an easing that never overshoots.
        /// </summary>
        private void LateUpdate()
        {
            if (user != null && _state != State.Closed)
            {
                foreach (ContainerItem item in items)
                {
                    Quaternion rotation = Quaternion.LookRotation(user.transform.position - item.gameObject.transform.position);
                    item.gameObject.transform.rotation = Quaternion.Lerp(item.gameObject.transform.rotation, rotation, Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Scales the item's anchor up to 1 in half a second, slides the item out along the
        /// anchor's local Y to the radius, and spins the anchor about Z to angle, all within one
        /// second.
        /// </summary>
        private DG.Tweening.Sequence PopUp(ContainerItem item, float angle)
        {
            GameObject obj = item.gameObject;
            GameObject anchor = obj.transform.parent.gameObject;

            float _radius = radius;

            if (autoAdapt)
                _radius = MathFuncs.Linearize(this.minCount, radiusMin, this.maxCount, radiusMax, this.items.Count);

            float animationDuration = 1f;

            Sequence sequence = DOTween.Sequence();

            sequence.Append(anchor.transform.DOScale(1, animationDuration / 2f).SetEase(Ease.OutExpo));
            sequence.Join(obj.transform.DOLocalMove(new Vector3(0, _radius, 0), animationDuration).SetEase(Ease.OutExpo));

            sequence.Join(anchor.transform.DOLocalRotate(new Vector3(0, 0, angle), animationDuration, RotateMode.FastBeyond360));

            return sequence;
        }

        /// <summary>
        /// Sends the item along a curve from where it is, through a point 80 to 100% of the way to
        /// mainAnchor raised by dropHeigt, to mainAnchor. Meanwhile its anchor unrotates and
        /// shrinks to zero.
        /// </summary>
        private DG.Tweening.Sequence PopDown(ContainerItem item)
        {
            GameObject anchor = item.gameObject.transform.parent.gameObject;

            float randomRatio = UnityEngine.Random.Range(0.8f, 1f);
            Vector3 middlePoint = Vector3.Lerp(item.gameObject.transform.position, mainAnchor.transform.position, randomRatio);
            middlePoint.y += dropHeigt;

            List<Vector3> dropPath = new List<Vector3>();

            dropPath.Add(item.gameObject.transform.position);
            dropPath.Add(middlePoint);
            dropPath.Add(mainAnchor.transform.position);

            // A quarter of the distance, clamped to 0.5..4 s: 10 units gives 2.5 s and 1 unit
            // gives 0.5 s. The item may then change it.
            float duration = Vector3.Distance(item.gameObject.transform.position, mainAnchor.transform.position) / 4;
            duration = Mathf.Clamp(duration, 0.5f, 4);

            duration = item.ComputeDurationAndResetSpeed(duration);
            
            Sequence sequence = DOTween.Sequence();

            sequence.Append(anchor.transform.DOLocalRotate(Vector3.zero, duration).SetEase(Ease.InBack));
            sequence.Join(anchor.transform.DOScale(0, duration).SetEase(Ease.InBack));
            sequence.Join(item.gameObject.transform.DOPath(dropPath.ToArray(), duration, PathType.CatmullRom).SetEase(Ease.InQuad));

            return sequence;
        }

        private void Open(bool update = false)
        {
            // The lid animation plays only when the box comes from closed or closing, so
            // re-fanning an open box does not replay it.
            if (_state == State.Closed || _state == State.Closing)
            {
                if (animation)
                    animation.CrossFade("Open");

                if (animator)
                    animator.SetTrigger("Open");
            }

            _state = State.Opening;

            // Angles run from 0 up to 160, and on a first open the main anchor turns -80, so the
            // fan spans -80..80 degrees.
            float angle = 0;

            Sequence sequence = DOTween.Sequence();

            foreach (ContainerItem item in items)
            {
                sequence.Join(PopUp(item, angle));

                // Spreads items evenly over 160 degrees: 5 items step by 40, to angles 0, 40, 80,
                // 120 and 160. With one item the step is infinite, but it is added only after that
                // item's PopUp.
                angle += (160.0f / (items.Count - 1));
            }

            // Only update rotation if first time the toolbox is opened
            if (!update)
                sequence.Join(mainAnchor.transform.DOLocalRotate(new Vector3(0, 0, -80), 1, RotateMode.FastBeyond360));

            sequence.OnComplete(delegate { _state = State.Open; });

            currentSequence = sequence;
        }

        private void Close()
        {
            if (animation)
                animation.CrossFade("Close");

            if (animator)
                animator.SetTrigger("Close");

            _state = State.Closing;

            Sequence sequence = DOTween.Sequence();

            foreach (ContainerItem item in items)
            {
                // Each prepended interval pushes everything added so far 0.02 s later, staggering
                // the items' starts.
                sequence.Join(PopDown(item));
                sequence.PrependInterval(0.02f); // Can be used to reverse the order...
            }

            // With zero duration, the main anchor snaps back to no rotation once all items are
            // down, ready for the next -80 turn.
            sequence.Append(mainAnchor.transform.DOLocalRotate(Vector3.zero, 0, RotateMode.FastBeyond360));

            sequence.OnComplete(delegate { _state = State.Closed; });

            currentSequence = sequence;
        }

        public override bool Add(ContainerItem item)
        {
            bool result = false;

            if (base.Add(item))
            {
                // Stops tweens still running on the item, such as Tool's return animation, before
                // it is reparented.
                item.gameObject.transform.DOKill(false);
                // A running close is completed, so the other items do not stop halfway down.
                Kill(_state == State.Closing);

                GameObject anchor = new GameObject();
                anchor.name = "Anchor";
                anchor.transform.parent = mainAnchor.transform;

                anchor.transform.localPosition = Vector3.zero;

                // Setting the parent keeps the world pose, so PopDown starts from where the item
                // was.
                item.gameObject.transform.parent = anchor.transform;

                Sequence sequence = PopDown(item);

                // An open box re-fans, including the new item, once that item has landed.
                if (_state == State.Open || _state == State.Opening)
                    sequence.OnComplete(delegate { Open(true); });

                // Replaces the tracked sequence, so a later Kill stops only this drop.
                currentSequence = sequence;

                result = true;
            }

            return result;
        }

        public override bool Remove(ContainerItem item)
        {
            bool result = false;

            // Only a stored item is removed (base.Remove sends "removed"); its parent is then
            // destroyed as its anchor.
            if (!base.Remove(item)) return false;
            // Sampled before Kill, which turns Closing into Closed, so a closing box still counts
            // as open here and is re-fanned.
            bool closed = _state == State.Closed;
            Kill();

            GameObject anchor = item.gameObject.transform.parent.gameObject;

            // Detaching the item first keeps it from being destroyed along with its anchor.
            item.gameObject.transform.parent = null;

            Destroy(anchor);

            // Re-fans the remaining items without the -80 turn, unless the box was closed.
            if (!closed)
                Open(true);

            result = true;

            return result;
        }

        /// <summary>
        /// Kill without completion skips OnComplete, so the transitional state is set to its target
        /// here.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
            {
                currentSequence.Kill(complete);

                switch (_state)
                {
                    case State.Opening: _state = State.Open; break;
                    case State.Closing: _state = State.Closed; break;
                }
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }

        #region IActivable

        public bool active
        {
            get
            {
                return _active;
            }

            set
            {
                _active = value;
            }
        }

        #endregion

        #region ITargetDefault

        /// <summary>
        /// Both checks always run, because |= does not short-circuit, and the box reacts if either
        /// interface validates.
        /// </summary>
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool trigger = false;

            trigger |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            trigger |= Target.ValidateInteraction(pointer, this, typeof(ITargetInteractive), userDevice);

            return trigger;
        }

        public void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_1))
                {
                    // If box is closing, open it, and inverse...
                    if (_state == State.Closing || _state == State.Closed)
                    {
                        Kill();
                        Open();
                        // Remembered so that LateUpdate turns the items toward whoever opened the
                        // box.
                        user = userDevice.activeUser;
                    }
                    else if (_state == State.Opening || _state == State.Open)
                    {
                        Kill();
                        Close();
                        user = null;
                    }
                }
            }

            // Item picking managment
            if (Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice))
            {
                if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_1))
                {
                    // Looks at what the hand on the same side holds; only a ContainerItem is
                    // released.
                    IUserDevice device = userDevice.activeUser.GetDevice(userDevice.side);

                    ContainerItem toolBoxItem = device.gameObject.GetComponent<ContainerItem>();
                    if (toolBoxItem)
                    {
                        userDevice.activeUser.Release(device.gameObject);
                    }
                }
            }
        }

        #endregion

        #region IHighlight

        /// <summary>
        /// Open or opening shows Highlight, and closed or closing shows Hover; the setter only
        /// logs.
        /// </summary>
        public Highlight.Color highlightColor
        {
            get
            {
                Highlight.Color defaultColor = Highlight.Color.Default;

                switch (_state)
                {
                    case State.Open:
                    case State.Opening:
                        defaultColor = Highlight.Color.Highlight;
                        break;
                    case State.Closed:
                    case State.Closing:
                        defaultColor = Highlight.Color.Hover;
                        break;
                }

                return defaultColor;
            }

            set
            {
                UnityEngine.Debug.Log("Not implemented");
            }
        }

        #endregion
        
    }
}
