/*
 * Deletes its GameObject after the trigger is held for GRAB_TIME seconds while the pointer stays
 * on it. OnPointer validates each event. Stay runs a per-device hold timer in _grabEvents and
 * drives the ClickDelay progress display. When the hold finishes, DeleteAnimation shrinks the
 * object, fires OnDelete, unregisters it from ReplayManager and destroys it. It registers with
 * ReplayManager under replayId at start, but records and loads no replay data.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace ZALRAZO.Unity.XR.Snapping
{
    public class DeletableElement : MonoBehaviour, ITargetDefault, IReplayable
    {
        private const float GRAB_TIME = 1f;
        /// <summary>
        /// A sentinel meaning no hold in progress. Time.time never goes negative, so it cannot
        /// match a real deadline.
        /// </summary>
        private const float CLICK_NULL = -1f;

		public TransformEvent OnDelete;

        [SerializeField, Validator.Optional] private ContextualProps _linkedContext = null;
        private Collider _collider;
        private bool _deleting = false;
        public string _replayId = null;

        /// <summary>
        /// Hold deadlines in Time.time seconds, one per controller input, read and written through
        /// the GetClickEventTime and SetClickEventTime helpers.
        /// </summary>
        protected Dictionary<IControllerInput, ClickEventData> _grabEvents = new Dictionary<IControllerInput, ClickEventData>();

        [SerializeField] private bool _active = true;
        public bool active
        {
            get { return _active; }
            set
            {
                // While a linked context exists and is inactive, the setter is ignored. Otherwise
                // it also enables or disables the collider, which decides whether raycasts can hit
                // the element.
                if (_linkedContext == null || _linkedContext.active)
                {
                    _active = value;
                    SetActive(value);
                }
            }
        }

        private void Start()
        {
            if (_collider == null)
                _collider = GetComponent<Collider>();

            //Register into replay manager
            if (replayId == null)
                replayId = string.Format("@_{0}", ReplayManager.GenerateReplayId());

            // An id is generated only when none is already set, for example by Reset, and the
            // element is then registered under it.
            ReplayManager.GetOrCreateInstance().Register(this);
        }

		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool success = false;

            success |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);

			if (success)
			{
				if (pointer == PointerEvent.Enter)
				{
					// Entering clears any old deadline, so a hold always starts fresh on this
					// element.
					_grabEvents.SetClickEventTime(userDevice, CLICK_NULL);
				}
				else if (pointer == PointerEvent.Stay)
				{
					OnInteractionStay(userDevice);
				}
				else if (pointer == PointerEvent.Exit)
				{
					_grabEvents.SetClickEventTime(userDevice, CLICK_NULL);
					// Leaving cancels the hold and hides the progress display.
					ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(false, ClickDelay.DisplayType.LeftToRightHalf);
				}
			}

            return success;
		}
            
		private bool OnInteractionStay(IUserDevice userDevice = null)
		{
			if (userDevice.input.buttonPressed.Contains(ButtonID.trigger))
			{
				if (_grabEvents.GetClickEventTime(userDevice) == CLICK_NULL)
				{
					// The first held frame stores the deadline, one GRAB_TIME after now.
					_grabEvents.SetClickEventTime(userDevice, Time.time + GRAB_TIME);
					ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(true, ClickDelay.DisplayType.LeftToRight);

				}
				else if (Time.time >= _grabEvents.GetClickEventTime(userDevice))
				{
					ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetProgress(1, null);

					DeleteAnimation();

					return true;
				}
				else
				{
					// Progress is elapsed time over GRAB_TIME. For example, a hold started at 10s
					// stores a deadline of 11. At 10.4s this gives (10.4 - (11 - 1)) / 1 = 0.4.
					float percentage = (Time.time - (_grabEvents.GetClickEventTime(userDevice) - GRAB_TIME)) / GRAB_TIME;
					ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetProgress(percentage, userDevice.activeHit.point);
				}
			}
			else
			{
				// Releasing the trigger before the deadline cancels the hold and hides the
				// display.
				ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(false, ClickDelay.DisplayType.LeftToRightHalf);
				_grabEvents.SetClickEventTime(userDevice, CLICK_NULL);
			}

			return true;
		}

		public virtual void OnInteract(IUserDevice userDevice)
        {
        }
				
        /// <summary>
        /// The collider is fetched lazily, because the active setter can run before Start. The
        /// object needs a Collider component.
        /// </summary>
        private void SetActive(bool state)
        {
            if (_collider == null)
                _collider = GetComponent<Collider>();

            _collider.enabled = state;
        }

        private void DeleteAnimation()
        {
            // _deleting makes sure later Stay frames that reach the deadline do not start a second
            // animation or a second destroy.
            if (_deleting)
                return;
            _deleting = true;

            active = false;

            Sequence sequence = DOTween.Sequence();

            // The scale-down lasts 1.5 seconds. OnDelete, unregistering and Destroy run only once
            // it completes.
            sequence.Append(transform.DOScale(Vector3.zero, 1.5f));

            sequence.OnComplete(() =>
            {
                if (OnDelete != null)
                    OnDelete.Invoke(this.transform);

                ReplayManager.instance.Unregister(this);
                Destroy(this.gameObject);
            });
        }

		private void Reset()
		{
			// Unity calls Reset when the component is added or reset in the editor, so each
			// instance gets its own id.
			replayId = string.Format("@_{0}", ReplayManager.GenerateReplayId());
		}

		#region IReplayable
		public void ReplayAwake()
		{
		}
		
		public void ReplayPreUpdate()
		{
		}
		
		public void ReplayUpdateRecording()
		{
		}
		
		public void ReplayUpdateReplaying()
		{
		}
		
		public void ReplayUpdate()
		{
		}
		
		public void ReplayPostUpdate()
		{
		}
		
		public void SaveData(long tick, long subtick)
		{
		}
		
		public void LoadData(long tick, long subtick, float ratio)
		{
		}
		
		/// <summary>
		/// No replay data is kept, and the replay hooks above are empty. The element only takes
		/// part in replay through its id.
		/// </summary>
		public IReplayData replayData { get { return null; } set { } }
		public string replayId { get { return _replayId; } set { _replayId = value; } }
		#endregion

		#region IGameObject
		Transform IGameObject.transform { get { return transform; } }
		GameObject IGameObject.gameObject { get { return gameObject; } }
		bool IGameObject.enabled { get { return this.enabled; } set { this.enabled = value; } }
		#endregion
    }
}
