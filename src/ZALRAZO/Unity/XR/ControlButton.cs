using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Snapping.Logs;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Script handling rotation and/or position change via sequence.
    /// To be applied to any UI or gameObject in scene to give it a user 
    /// input based on a click or to react to the executed element.
    /// For example, the element could open a door
    /// </summary>
    [RequireComponent(typeof(ReplayBehaviour))]
    [DisallowMultipleComponent]
    public class ControlButton : MonoBehaviour, ITargetDefault, ISequence
    {
        public enum Type
        {
            Switch, MonoPushButton, BiPushButton, NoMovement
        }

#pragma warning disable CS0108 // Membre masque un membre hérité d'une classe de base ; le mot clé new est requis
        [SerializeField] public bool _active = true;
#pragma warning restore CS0108 // Membre masque un membre hérité d'une classe de base ; le mot clé new est requis
        public bool active { get { return _active; } set { _active = value; } }

        public bool state;
        public Type type = Type.NoMovement;

        [Range(0.05f, 5.0f)]
        public float animationDuration = 0.2f;
        public Ease ease = Ease.Linear;

        [Header("Position settings")]
        public bool positionMovement = false;
        [Range(0.0001f, 2.0f)]
        public float positionOffset = 0.05f;
        public Vector3 posDirection = Vector3.forward;

        [Header("Rotation settings")]
        public bool rotationMovement = false;
        public Vector3 onRot;
        public Vector3 offRot;

        public string[] OnClips;
        public string[] OffClips;

        public UnityEvent callback;

        public string logEventCategoryName = "Door";
        public string logEventCategoryDescription = "Door events";

        //- When we start a sequence, we make sure we can not start an other.
        private bool _isMoving = false;
        //- To check if only one sequence at a time is running.
        protected Sequence _currentSequence;

        protected virtual void Start()
        {
            SnappingOptions.instance.logEventsManager.RegisterElement(new LogEvents(logEventCategoryName, logEventCategoryDescription));
        }

		public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool success = false;

            success |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);

			return success;
		}
        
        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                // Only a trigger press in this frame toggles the button, not a held trigger.
                if (userDevice.input.buttonDown.Contains(ButtonID.trigger))
                {
                    SwitchState();
                }
            }
        }

        public void SwitchState()
        {
            SnappingOptions.LogComplexityAndEvent(LogEvents.CalculateHash(logEventCategoryName, logEventCategoryDescription), "Pressing controlButton", ComplexityType.selection, transform, 1);

            // The log is written on every press, including presses ignored while an animation is
            // running.
            if (!_isMoving)
            {
                //- Creation of a sequence
                Sequence sequence = _currentSequence = DOTween.Sequence();  

				switch (type)
				{
					// -- No displacement being made on switch state.
					case Type.NoMovement:
                        if (state)
                            SoundEntityManager.PlaySound(OffClips, transform.position);
                        else
                            SoundEntityManager.PlaySound(OnClips, transform.position);
                        if (callback != null)
                            callback.Invoke();
						// With no movement the state flips at once and _isMoving never becomes
						// true, so presses are never blocked.
						state = !state; //- We invert the state of the switch button.
                        NotifyManager.SendMessage(this, "clicked");
						break;
							
					// -- Displacement adapts to the way the button is used.
					case Type.Switch:
						// - Position movement being made.
						if(positionMovement) {
							if (state)
								sequence.Append(transform.DOLocalMove(transform.localPosition + posDirection * positionOffset, animationDuration).SetEase(ease));
							else
								sequence.Append(transform.DOLocalMove(transform.localPosition - posDirection * positionOffset, animationDuration).SetEase(ease));
						}

						// - Rotation movement being made.
						if(rotationMovement) {
							if (state)
								sequence.Join(transform.DOLocalRotate(offRot, animationDuration, RotateMode.Fast).SetEase(ease));
							else
                                sequence.Join(transform.DOLocalRotate(onRot, animationDuration, RotateMode.Fast).SetEase(ease));
						}

						//- We play a sound at the start of the movement
						sequence.OnStart(() => {
                            if(state)
                                SoundEntityManager.PlaySound(OffClips, transform.position);
							else
                                SoundEntityManager.PlaySound(OnClips, transform.position);
                        });

						//- We update the state at the end of the movement
						sequence.OnComplete(() => {
                            _isMoving = false;
                            state = !state;
                            if(state)
                                NotifyManager.SendMessage(this, "switched_on");
                            else
                                NotifyManager.SendMessage(this, "switched_off");
                            if (callback != null)
                                callback.Invoke();
                        });
						break;

					// - Mono-directional pushbutton displacement
					case Type.MonoPushButton:
						// - Position movement being made.
						if(positionMovement) {
							sequence.Append(transform.DOLocalMove(transform.localPosition + posDirection * positionOffset, animationDuration).SetEase(ease));
							// Both tweens capture localPosition when the sequence is built, so the
							// button returns exactly to its resting point.
							sequence.Append(transform.DOLocalMove(transform.localPosition, animationDuration).SetEase(ease));
						}

						// - Rotation movement being made.
						if(rotationMovement) {
							sequence.Append(transform.DOLocalRotate(onRot, animationDuration, RotateMode.Fast).SetEase(ease));
							sequence.Append(transform.DOLocalRotate(offRot, animationDuration, RotateMode.Fast).SetEase(ease));
						}

						//- We play a sound at the start of the movement
						sequence.OnStart(() => {
                            // A mono push button is on only while the animation plays; the flip
                            // here is undone in OnComplete, so state ends where it began.
                            state = !state;

                            if (state)
                            {
                                SoundEntityManager.PlaySound(OnClips, transform.position);
                                NotifyManager.SendMessage(this, "switched_on");
                            }
                            else
                            {
                                SoundEntityManager.PlaySound(OffClips, transform.position);
                                NotifyManager.SendMessage(this, "switched_off");
                            }
                            if (callback != null)
                                callback.Invoke();
                        });

						//- We restore the state at the end of the movement
						sequence.OnComplete(() => {
                            _isMoving = false;
							state = !state;
						});
						break;

					// - Bi-directional pushbutton displacement
					case Type.BiPushButton:
						// - Position movement being made.
						if(positionMovement) {
							sequence.Append(transform.DOLocalMove(transform.localPosition + posDirection * positionOffset, animationDuration).SetEase(ease));
							sequence.Append(transform.DOLocalMove(transform.localPosition, animationDuration).SetEase(ease));
						}

						// - Rotation movement being made.
						if(rotationMovement) {
							sequence.Append(transform.DOLocalRotate(onRot, animationDuration, RotateMode.Fast).SetEase(ease));
							sequence.Append(transform.DOLocalRotate(offRot, animationDuration, RotateMode.Fast).SetEase(ease));
						}

						//- We play a sound at the start of the movement
						sequence.OnStart(() => {
                            if (state)
                                SoundEntityManager.PlaySound(OffClips, transform.position);
                            else
                                SoundEntityManager.PlaySound(OnClips, transform.position);
                        });

						//- We update the state at the end of the movement
						sequence.OnComplete(() => {
							_isMoving = false;
                            state = !state;
                            if(state)
                                NotifyManager.SendMessage(this, "switched_on");
                            else
                                NotifyManager.SendMessage(this, "switched_off");
                            if (callback != null)
                                callback.Invoke();
                        });
						break;
				}

                //- If there is a movement
				if (type != Type.NoMovement)
				{
					_isMoving = true;
				}
			}
        }

        /// <summary>
        /// Both only act on _currentSequence and reset it to null so a second call does nothing.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
                _isMoving = false;
            }
        }
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
                _currentSequence = null;
                _isMoving = false;
            }
        }

        #region IGameObject
        Transform IGameObject.transform { get { return transform; } }
        GameObject IGameObject.gameObject { get { return gameObject; } }
        bool IGameObject.enabled { get { return this.enabled; } set { this.enabled = value; } }
        #endregion
    }
}
