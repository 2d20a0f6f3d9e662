/*
 * Base for interactive objects that open and close. It keeps an open/close state whose setter
 * plays sound clips, toggles an occlusion portal and raises events on each change. It also builds
 * DOTween sequences that drive other movers into required states. Subclasses supply the actual
 * motion through the abstract ManualOpen, ManualClose, SetAsOpen, SetAsClosed and OnInteract, and
 * may extend Open and Close. Locking makes the active and grabbable flags read false, and the Log
 * helpers write to a lazily fetched logger only in builds that define DEBUG_MOVER.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Utils;
using ZALRAZO.Unity;
using ZALRAZO.Utils.Log;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Implementator = ZALRAZO.Utils.Implementator;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using Object = UnityEngine.Object;


namespace ZALRAZO.Unity.XR
{
    public abstract class MoverBase : MonoBehaviour, ITargetDefault, ISequence, ILockable
    {
        /// <summary>
        /// Raw flags; the public active and grabbable properties also report false while the mover
        /// is locked.
        /// </summary>
        [SerializeField] private bool _active = true;
        [SerializeField] private bool _grabbable = true;

        /// <summary>
        /// Public, so it is serialized and can be written directly, which skips the clips that Lock
        /// and Unlock play.
        /// </summary>
        public bool _locked;
        public Init onStart;

        [Validator.Optional] public OcclusionPortal portal;
        /// <summary>
        /// Starts as Unknown unless serialized otherwise. Write it through state so that the side
        /// effects run.
        /// </summary>
        [SerializeField] private State _state;
        public StateEvent OnEvent;
        public Spring spring;

        [Validator.Optional] public AudioClip openedClip;
        [Validator.Optional] public AudioClip openingClip;
        [Validator.Optional] public AudioClip closedClip;
        [Validator.Optional] public AudioClip closingClip;
        [Validator.Optional] public AudioClip lockedClip;
        [Validator.Optional] public AudioClip unlockedClip;

        public UnityEvent OnOpening;
        public UnityEvent OnOpened;
        public UnityEvent OnClosing;
        public UnityEvent OnClosed;

        /// <summary>
        /// Sequence run by the subclass. Kill and Complete act on it and do nothing while it is
        /// null.
        /// </summary>
        protected Sequence _currentSequence;

        /// <summary>
        /// Setting the current value does nothing; a new value triggers sound, then portal, then
        /// events and notification. Inside the first switch, state still returns the old value, so
        /// the opening clip plays only when coming from Closed and the closing clip only when
        /// coming from Opened. The opened and closed clips play from any state. Unknown and Moving
        /// get no clip and no named event.
        /// </summary>
        public State state
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    // Without an AudioManager no clip plays, but the portal and events still run.
                    if (AudioManager.instance)
                    {
                        switch (value)
                        {
                            case State.Opening:
                                if (openingClip && state == State.Closed)
                                {
                                    AudioManager.instance.PlayOneShot(openingClip, transform.position,
                                        AudioManager.AudioGroup.SFX);
                                }

                                break;
                            case State.Opened:
                                if (openedClip)
                                {
                                    AudioManager.instance.PlayOneShot(openedClip, transform.position,
                                        AudioManager.AudioGroup.SFX);
                                }

                                break;
                            case State.Closing:
                                if (closingClip && state == State.Opened)
                                {
                                    AudioManager.instance.PlayOneShot(closingClip, transform.position,
                                        AudioManager.AudioGroup.SFX);
                                }

                                break;
                            case State.Closed:
                                if (closedClip)
                                {
                                    AudioManager.instance.PlayOneShot(closedClip, transform.position,
                                        AudioManager.AudioGroup.SFX);
                                }

                                break;
                        }
                    }

                    // Stored before the portal and events run, so handlers that read state see the
                    // new value.
                    _state = value;

                    // The portal opens as soon as the mover leaves Closed, but only closes once fully
                    // Closed. That keeps it open for the whole time the mover is partly open.
                    if (portal)
                    {
                        switch (_state)
                        {
                            case State.Opening:
                            case State.Opened:
                            case State.Closing:
                            case State.Moving:
                                portal.open = true;
                                break;
                            case State.Closed:
                                portal.open = false;
                                break;
                        }
                    }

                    // The UnityEvents fire and the message is sent on every change; without a
                    // NotifyManager, SendMessage drops the message.
                    switch (_state)
                    {
                        case State.Opening:
                            if (OnOpening != null)
                            {
                                OnOpening.Invoke();
                            }

                            NotifyManager.SendMessage(this, "opening");
                            break;
                        case State.Opened:
                            if (OnOpened != null)
                            {
                                OnOpened.Invoke();
                            }

                            NotifyManager.SendMessage(this, "opened");
                            break;
                        case State.Closing:
                            if (OnClosing != null)
                            {
                                OnClosing.Invoke();
                            }

                            NotifyManager.SendMessage(this, "closing");
                            break;
                        case State.Closed:
                            if (OnClosed != null)
                            {
                                OnClosed.Invoke();
                            }

                            NotifyManager.SendMessage(this, "closed");
                            break;
                    }

                    // OnEvent receives the new state on every change, including Unknown and
                    // Moving.
                    if (OnEvent != null)
                    {
                        OnEvent.Invoke(state);
                    }
                }
            }
        }

        /// <summary>
        /// Choice held in onStart; this class itself never reads it.
        /// </summary>
        public enum Init
        {
            DoNothing,

            AnimateClose,
            ImmediateClose,

            AnimateOpen,
            ImmediateOpen
        }

        /// <summary>
        /// Unknown is the first value, so it is the default of an unset State.
        /// </summary>
        public enum State
        {
            Unknown,
            Opened,
            Opening,
            Closed,
            Closing,
            Moving
        }

        /// <summary>
        /// Passed to Open and Close. The base implementations ignore it, and movers driven by
        /// constraints always receive None.
        /// </summary>
        public enum Spring
        {
            None,
            Open,
            Close
        }

        #region ISequence
        public float openingSpeed = 1f;
        public Ease openingEase = Ease.OutExpo;

        public float closingSpeed = 1f;
        public Ease closingEase = Ease.OutExpo;
        
        [Tooltip("Control how fast the mover will reach your hand")]
        public float speed = 2f;

        /// <summary>
        /// Other movers to drive into a given state when this one opens, closes or is grabbed,
        /// respectively.
        /// </summary>
        public List<Constraint> openConstraints = new List<Constraint>();

        public List<Constraint> closeConstraints = new List<Constraint>();

        public List<Constraint> moveConstraints = new List<Constraint>();

        /// <summary>
        /// Returns a sequence holding only the tweens from openConstraints, or null when none was
        /// counted. Overrides can add their own motion.
        /// </summary>
        public virtual Sequence Open(Spring spring)
        {
            Sequence seq = DOTween.Sequence();

            bool appliedConstraints = ResolveConstraints(openConstraints, seq);

            if (!appliedConstraints)
            {
                seq = null;
            }

            return seq;
        }


        /// <summary>
        /// Same as Open, but resolves closeConstraints.
        /// </summary>
        public virtual Sequence Close(Spring spring)
        {
            Sequence seq = DOTween.Sequence();

            bool appliedConstraints = ResolveConstraints(closeConstraints, seq);

            if (!appliedConstraints)
            {
                seq = null;
            }

            return seq;
        }
        /// <summary>
        /// Switches to Moving on the first grab; further grabs while already Moving change nothing.
        /// </summary>
        protected virtual void GrabMover(IUserDevice userDevice)
        {
            if (state != State.Moving)
            {
                Sequence seq = DOTween.Sequence();

                bool appliedConstraints = ResolveConstraints(moveConstraints, seq);

                state = State.Moving;
            }
        }

        /// <summary>
        /// For each entry with a mover, asks that mover for an Open or Close sequence, unless it is
        /// already in or heading to that state. The result is added to seq by Join or Append; a
        /// None combo drops it. Append always counts, but Join counts only once something has
        /// already counted. So [Append, Join] gives 2, [Join, Append] gives 1, and [Join] alone
        /// gives 0 and returns false, even though the joined tween stays in seq.
        /// </summary>
        private bool ResolveConstraints(List<Constraint> constraints, Sequence seq)
        {
            int appliedConstraints = 0;

            foreach (Constraint constraint in constraints)
            {
                // Unity's object check also skips a mover whose object has been destroyed.
                if (constraint != null && constraint.mover)
                {
                    Sequence constraintSeq = null;

                    switch (constraint.state)
                    {
                        case Constraint.State.Closed:
                            if (constraint.mover.state != State.Closed && constraint.mover.state != State.Closing)
                            {
                                constraintSeq = constraint.mover.Close(Spring.None);
                            }

                            break;
                        case Constraint.State.Opened:
                            if (constraint.mover.state != State.Opened && constraint.mover.state != State.Opening)
                            {
                                constraintSeq = constraint.mover.Open(Spring.None);
                            }

                            break;
                    }

                    if (constraintSeq != null)
                    {
                        switch (constraint.combo)
                        {
                            case Constraint.Combo.None:
                                break;
                            case Constraint.Combo.Join:
                                seq.Join(constraintSeq);
                                if (appliedConstraints > 0)
                                {
                                    appliedConstraints++;
                                }

                                break;
                            case Constraint.Combo.Append:
                                seq.Append(constraintSeq);
                                appliedConstraints++;
                                break;
                        }
                    }
                }
            }

            return appliedConstraints > 0;
        }

        public abstract void ManualOpen();
        public abstract void ManualClose();
        public abstract void SetAsOpen();
        public abstract void SetAsClosed();

        /// <summary>
        /// Stops the current sequence, first jumping to its end when complete is true, and sets the
        /// state to Moving in both cases.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                state = State.Moving;
            }
        }

        /// <summary>
        /// Jumps the current sequence to its end; withCallbacks is passed through to DOTween.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
            }
        }

        [Serializable]
        public class Constraint
        {
            public enum State
            {
                Opened,
                Closed
            }

            public enum Combo
            {
                None,
                Join,
                Append
            }

            public MoverBase mover;
            /// <summary>
            /// Defaults to Closed, both here and in the constructor.
            /// </summary>
            public State state = State.Closed;
            public Combo combo;

            public Constraint()
            {
                state = State.Closed;
            }
        }

        /// <summary>
        /// A concrete subclass of the generic UnityEvent, which Unity needs in order to serialize
        /// it and show it in the Inspector.
        /// </summary>
        [Serializable]
        public class StateEvent : UnityEvent<State>
        {
        }

        #endregion

        #region ILockable
        /// <summary>
        /// Only Lock and Unlock change the value through this property.
        /// </summary>
        public bool locked
        {
            get => _locked;
            private set => _locked = value;
        }

        /// <summary>
        /// Locks the mover and plays the locked clip, but only when it is not already locked.
        /// </summary>
        public void Lock()
        {
            if (!locked)
            {
                if (lockedClip && AudioManager.instance)
                {
                    AudioManager.instance.PlayOneShot(lockedClip, transform.position, AudioManager.AudioGroup.SFX);
                }

                locked = true;
            }
        }

        /// <summary>
        /// Mirror of Lock: acts only when locked, playing the unlocked clip if one is set.
        /// </summary>
        public void Unlock()
        {
            if (locked)
            {
                if (unlockedClip && AudioManager.instance)
                {
                    AudioManager.instance.PlayOneShot(unlockedClip, transform.position, AudioManager.AudioGroup.SFX);
                }

                locked = false;
            }
        }
        #endregion
        
        #region ITargetDefault
        /// <summary>
        /// Reads false while locked. The setter stores the raw flag, so unlocking restores the
        /// earlier value.
        /// </summary>
        public bool active
        {
            get => _active && !locked;
            set => _active = value;
        }

        /// <summary>
        /// Same rule as active: false while locked, raw flag kept for after unlocking.
        /// </summary>
        public bool grabbable
        {
            get => _grabbable && !locked;
            set => _grabbable = value;
        }

        /// <summary>
        /// Valid only when Target.ValidateInteraction accepts this mover as an ITargetDefault for
        /// the given pointer and device.
        /// </summary>
        public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool valid = false;

            valid |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);

            return valid;
        }

        public abstract void OnInteract(IUserDevice userDevice);

        #endregion

        #region Troubleshoot
        private static ILogger _logger;
        public static ILogger logger
        {
            // Fetched and cached on first use. If no ILogging is registered, the result is null
            // and the lookup is tried again next time.
            get => _logger ?? (_logger = Implementator.Get<ILogging>()?.Get("UnityLogger", "MOVER"));
        }

        /// <summary>
        /// Calls to Log and LogWarning are removed at compile time unless DEBUG_MOVER is defined.
        /// </summary>
        [Conditional("DEBUG_MOVER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_MOVER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        #endregion
    }
}
