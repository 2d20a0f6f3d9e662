using UnityEngine;
using System;
using System.Collections.Generic;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.Highlight;
using Color = ZALRAZO.Unity.XR.Highlight.Color;


namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// implementation of XR device to pick a color of a scene element
	/// component is at the hand controller and activated via button
	/// </summary>
	public class DeviceColorPicker : DeviceBase, IReplayable, IGameObject
	{
		/// <summary>
		/// color picker panel, used to choose the color
		/// </summary>
		public TabletColorPickerPopup colorPanel;
		/// <summary>
		/// ui top panel, will show color picker
		/// </summary>
		public UITopUIs uiTopUIs;

		/// <summary>
		/// private highlighted target
		/// </summary>
		private IColorable _highlightedTarget = null;
		/// <summary>
		/// private selected target
		/// </summary>
		private IColorable _selectedTarget = null;
		/// <summary>
		/// private interactive canvas
		/// </summary>
		private InteractiveCanvas _interactiveCanvas = null;
		/// <summary>
		/// private door interaction checker
		/// </summary>
		private GenericInteractionChecker _doorInteractionChecker;

		/// <summary>
		/// cached data for the replay
		/// </summary>
		private FrameData _frameDataCache = null;


		#region TargetDevice
		/// <summary>
		/// container for the current scene transform data
		/// </summary>
		public TransformData transformData { get; private set; }

		/// <summary>
		/// private highlight color
		/// </summary>
		private Color _highlightColor = Color.colorPicker;
		/// <summary>
		/// list of types which are supported by device
		/// </summary>
		public override List<Type> targetTypes
		{
			// Built lazily once; every later call returns the same list instance.
			get
			{
				if (_targetTypes == null)
				{
					_targetTypes = new List<Type>();
					_targetTypes.Add(typeof(ITargetDefault));
					_targetTypes.Add(typeof(IColorable));
				}

				return _targetTypes;
			}
		}

		/// <summary>
		/// clear target forces a release and clear
		/// </summary>
		protected override void ClearTargets()
		{
			interactiveCanvas = null;
			highlightedTarget = null;
			// Throws if called before Start creates the checker.
			_doorInteractionChecker.target = null;
		}

		public override Color highlightColor
		{
			get
			{
				return _highlightColor;
			}
			set
			{
				_highlightColor = value;
			}
		}
		#endregion

		#region Targets
		/// <summary>
		/// private highlighted target
		/// </summary>
		public IColorable highlightedTarget
		{
			get { return _highlightedTarget; }
			set
			{
				// a new target is highlighted
				if (_highlightedTarget != value)
				{
					// reset old target
					if (!IGameObjectHelper.IsDestroyed(_highlightedTarget))
					{
						activeTargets.Remove(_highlightedTarget);
						// Removal and highlight-off run only while the old target still exists, so
						// a destroyed target is dropped without being touched.
						NotifyManager.highlight.Off(_highlightedTarget.gameObject);
					}

					// set new target
					_highlightedTarget = value;

					// highlight new target
					if (!IGameObjectHelper.IsDestroyed(_highlightedTarget))
					{
						activeTargets.Add(_highlightedTarget);
						NotifyManager.highlight.On(_highlightedTarget.gameObject, _highlightColor, true, true);
					}
				}
				// check interact state if target is the same
				else if (!IGameObjectHelper.IsDestroyed(_highlightedTarget))
				{
					// use trigger as primary interaction
					if (_highlightedTarget.OnPointer(PointerEvent.Trigger, this))
					{
					}
				}
			}
		}

		/// <summary>
		/// private selected target
		/// </summary>
		public IColorable selectedTarget
		{
			get { return _selectedTarget; }
			set
			{
				// a new target gets selected
				if (_selectedTarget != value)
				{
					// reset old target
					if (!IGameObjectHelper.IsDestroyed(_selectedTarget))
					{
						NotifyManager.highlight.Off(_selectedTarget.gameObject);
					}

					// set new
					_selectedTarget = value;
					// Colors stay locked while nothing is selected, so apply and reset have no
					// target.
					colorPanel.LockColors(_selectedTarget == null);

					// setup color picker for given target otherwise color picker reset is not working
					if (!IGameObjectHelper.IsDestroyed(_selectedTarget))
					{
						colorPanel.SetCurrentObjectName(UITablet.GetFormattedString(_selectedTarget.transform.name));
						// Runs before InitColors because the panel must capture the target's
						// current colors, or a later reset has nothing to restore.
						colorPanel.SetupColorPickerFromTransform(_selectedTarget.transform);
						_selectedTarget.InitColors();

						// reset old hightlight
						NotifyManager.highlight.Off(_selectedTarget.gameObject);
					}
				}
				// check interact state if target is the same
				else if (!IGameObjectHelper.IsDestroyed(_selectedTarget))
				{
					// use trigger as primary interaction
					if (_selectedTarget.OnPointer(PointerEvent.Trigger, this))
					{
					}
				}
			}
		}

		/// <summary>
		/// private interactive canvas
		/// </summary>
		public InteractiveCanvas interactiveCanvas
		{
			get { return _interactiveCanvas; }
			set
			{
				// Release goes to the old canvas before Enter goes to the new one. activeTargets
				// changes only when OnPointer reports that it handled the event.
				if (_interactiveCanvas != value)
				{
					if (_interactiveCanvas != null)
					{
						// exit from old interaction
						if (_interactiveCanvas.OnPointer(PointerEvent.Release, this))
						{
							activeTargets.Remove(_interactiveCanvas);
						}
					}

					// set new
					_interactiveCanvas = value;

					if (_interactiveCanvas != null)
					{
						// enter new interaction
						if (_interactiveCanvas.OnPointer(PointerEvent.Enter, this))
						{
							activeTargets.Add(_interactiveCanvas);
						}
					}

				}

				// Runs on every assignment, including the same canvas, so a canvas under the
				// pointer receives Trigger each raycast frame.
				if (_interactiveCanvas != null)
				{
					// interact 
					_interactiveCanvas.OnPointer(PointerEvent.Trigger, this);
				}
			}
		}
		#endregion

		/// <summary>
		/// unity reset hook to create unique replay id
		/// </summary>
		private void Reset()
		{
			// generate unique replay key
			replayId = ReplayManager.GenerateReplayId();

            // default to 5 meters pointing distance from controller
            click.distance = 5f;
		}

		/// <summary>
		/// unity start hook
		/// </summary>
		private void Start()
		{
			// register for replay handling
			ReplayManager.GetOrCreateInstance().Register(this);

			// create transform data container
			transformData = new TransformData();

			// door interaction checker
			_doorInteractionChecker = new GenericInteractionChecker(this, new Type[]
			{
				typeof(RotatingDoor), typeof(ControlButton), typeof(SlidingDoor)
			});
		}

		/// <summary>
		/// raycast action
		/// </summary>
		private void RaycastUpdate()
		{
			// do raycast
			RaycastHit hit;
			if (InternalRaycast(out hit))
			{
				// check first if user has clicked a door element
				if (_doorInteractionChecker.SingleRaycastUpdate(hit))
				{
					// clear highlight target when user has clicked against door element
					highlightedTarget = null;
				}
				else
				{
                    // get target
                    IColorable target = hit.collider.GetComponent<IColorable>();
                    if (target == null)
                    {
                        highlightedTarget = null;
                        interactiveCanvas = null;
                    }
                    else
                    {
                        // check if its only a proxy and get interactive target
                        if (target.isProxy)
                        {
                            // Proxies redirect to the BaseProxy's interactive target; this assumes
                            // every proxy collider also has BaseProxy and that its target has
                            // IColorable.
                            target = hit.collider.GetComponent<BaseProxy>().interactiveTarget.gameObject.GetComponent<IColorable>();
                        }

                        // set highlighted
                        if (target.colorableActive)
                        {
                            highlightedTarget = target;
                        }
                    }

                    // check trigger to set selected
                    if (highlightedTarget != null && input.buttonDown.Contains(ButtonID.Trigger))
                    {
                        // The trigger is checked on button-down only, so holding it does not
                        // reselect every frame.
                        selectedTarget = _highlightedTarget;
                    }

                    // check interactive canvas
                    interactiveCanvas = hit.collider.GetComponent<InteractiveCanvas>();
                    if (interactiveCanvas != null)
                    {
                        interactiveCanvas.OnInteract(this);
                    }
                }
			}
			else
			{
				ClearTargets();
			}

			// save last result
			activeHit = hit;
		}

		public void ShowUI()
		{
			// Show panel
			uiTopUIs.ShowPopup(colorPanel.data.name);

			// honor stable flag
			colorPanel.stableReset = true;

			// make sure all reset stuff is unset
			colorPanel.resetColorsButton.interactable = false;
			colorPanel.okButton.gameObject.SetActive(false);
			colorPanel.applyButton.gameObject.SetActive(true);

			// Locked until a target is selected, matching the lock in selectedTarget.
			colorPanel.LockColors(true);

			colorPanel.ApplyClickEvent += OnClickApply;
			colorPanel.ResetClickEvent += OnClickReset;
		}

		/// <summary>
		/// internal raycast
		/// </summary>
		/// <param name="hit">out raycast hit</param>
		/// <returns>success state</returns>
		private bool InternalRaycast(out RaycastHit hit)
		{
			// SphereCast with click.radius makes thin objects easier to hit than a plain ray
			// would.
			return Physics.SphereCast(activeUser.GetRay(side, RaycastPass.Logical), click.radius, out hit, click.distance);
		}

		/// <summary>
		/// internal release action
		/// </summary>
		private void InternalRelease()
		{
			if (input.buttonDown.Contains(ButtonID.X))
			{
				{
					// clear pointers and hightlights
					ClearTargets();

					// hide panel
					uiTopUIs.Hide();

					// cancel events
					colorPanel.ApplyClickEvent -= OnClickApply;
					colorPanel.ResetClickEvent -= OnClickReset;

					// release interactive canvas if present
					if (_interactiveCanvas != null)
					{
						// exit from old interaction
						_interactiveCanvas.OnPointer(PointerEvent.Release, this);

						// set new
						_interactiveCanvas = null;
					}

					// restore scene
					transformData.Restore();
					transformData.Clear();

					// release device
					activeUser.Release(gameObject, true);
				}
			}
		}

		/// <summary>
		/// event: on reset color button click
		/// </summary>
		private void OnClickReset()
		{
			// Throws if reset is clicked with no selection; colors are locked then, which should
			// prevent it.
			selectedTarget.ResetColors();
		}

		/// <summary>
		/// event: on apply color button click
		/// </summary>
		private void OnClickApply()
		{
			colorPanel.ApplyColors(selectedTarget);
		}

		/// <summary>
		/// set the collider enabled or disable
		/// </summary>
		/// <param name="state">true, if you want to enable the collider</param>
		public void SetColliderState(bool state)
		{
			if (GetComponent<Collider>() != null)
			{
				GetComponent<Collider>().enabled = state;
			}
		}

		#region IReplayable Implementation
		public void ReplayAwake()
		{
		}

		public void ReplayPreUpdate()
		{
		}

		public void ReplayUpdateRecording()
		{
			// Locked users skip both raycast and release, so the device state stays frozen.
			if (activeUser != null && !activeUser.locked)
			{
				// do raycast
				RaycastUpdate();

				// if no targets release
				InternalRelease();
			}
		}

		/// <summary>
		/// replay component in replay mode
		/// </summary>
		public void ReplayUpdateReplaying()
		{
			// Targets are only set when a frame was loaded, and assignment goes through the
			// setters so highlights and canvas events replay too.
			if (data.lastFrameLoaded)
			{
				selectedTarget = ReplayManager.instance.GetReplayObjectComponent<IColorable>(data.fd1.selectedTarget);
				highlightedTarget = ReplayManager.instance.GetReplayObjectComponent<IColorable>(data.fd1.highlightedTarget);
				interactiveCanvas = ReplayManager.instance.GetReplayObjectComponent<InteractiveCanvas>(data.fd1.interactiveCanvas);
			}
		}

		public void ReplayUpdate()
		{
		}

		public void ReplayPostUpdate()
		{
		}

		/// <summary>
		/// save data
		/// </summary>
		/// <param name="tick">current tick</param>
		/// <param name="subtick">possible relevant subtick</param>
		public void SaveData(long tick, long subtick)
		{

			// The cache is kept when SaveFrame returns false (presumably an unchanged frame) and
			// is reused on the next tick instead of being reallocated.
			if (_frameDataCache == null)
			{
				_frameDataCache = new FrameData();
			}

			_frameDataCache.selectedTarget = ReplayManager.instance.GetReplayUniqueId(selectedTarget);
			_frameDataCache.highlightedTarget = ReplayManager.instance.GetReplayUniqueId(highlightedTarget);
			_frameDataCache.interactiveCanvas = ReplayManager.instance.GetReplayUniqueId(interactiveCanvas);

			// add new frame data
			if (data.SaveFrame(tick, subtick, _frameDataCache))
			{
				_frameDataCache = null;
			}
		}

		/// <summary>
		/// read saved data
		/// </summary>
		/// <param name="tick">current tick</param>
		/// <param name="subtick">possible relevant subtick</param>
		/// <param name="ratio">time interpolation ratio between ticks</param>
		public void LoadData(long tick, long subtick, float ratio)
		{
			// get closest frame from list
			data.LoadFrame(tick, subtick, ratio);
		}

		/// <summary>
		/// should contain a frame record
		/// </summary>
		public IReplayData replayData
		{
			get
			{
				return data;
			}
			set
			{
				data = value as ReplayData<FrameData>;
			}
		}

		/// <summary>
		/// defined frame where only changes are stored
		/// </summary>
		class FrameData
		{
			/// <summary>
			/// the selected target
			/// </summary>
			public string selectedTarget;
			public string highlightedTarget;
			public string interactiveCanvas;

			#region Equals&Hash
			public override bool Equals(object obj)
			{
				// check same type
				FrameData that = obj as FrameData;
				bool state = (that != null);
				if (state)
				{
					if (this.selectedTarget != that.selectedTarget) state = false;
					if (this.highlightedTarget != that.highlightedTarget) state = false;
					if (this.interactiveCanvas != that.interactiveCanvas) state = false;
				}

				return state;
			}

			/// <summary>
			/// need to overwrite hash code too!
			/// </summary>
			/// <returns>hash code</returns>
			public override int GetHashCode()
			{
				int hash = 13;
				// Null ids hash as 0, consistent with Equals accepting nulls.
				hash = (hash * 7) + (selectedTarget == null ? 0 : selectedTarget.GetHashCode());
				hash = (hash * 7) + (highlightedTarget == null ? 0 : highlightedTarget.GetHashCode());
				hash = (hash * 7) + (interactiveCanvas == null ? 0 : interactiveCanvas.GetHashCode());
				return hash;
			}

			/// <summary>
			/// to string
			/// </summary>
			/// <returns>text</returns>
			public override string ToString()
			{
				return base.ToString();
			}
			#endregion
		}

		/// <summary>
		/// internal frame container
		/// </summary>
		private ReplayData<FrameData> data = new ReplayData<FrameData>();

		#region IReplayable Interface
		/// <summary>
		/// get/set unique replay id
		/// </summary>
		public string replayId
		{
			get { return _replayId; }
			set { _replayId = value; }
		}
		#endregion

		#endregion
	}
}
