/*
 * Binds a settings panel to a CaveUser. OnLoadSettings stores the user and copies its stereo, head
 * and wand offsets, navigation and ground-origin values into the controls. The listeners
 * registered in Awake then write later control changes back to that user. The _loading flag is
 * raised for the whole copy, so listeners that check it skip their write-back while the controls
 * are being filled in. Listeners that need the user do nothing until a CaveUser has been loaded,
 * and navigation controls act only when the user's active navigation is a WandNavigation.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.Unity.XR.Tracking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameObject = ZALRAZO.Unity.GameObjectExtensions;
using UIExtensions = ZALRAZO.Unity.UIExtensions;
using Vector3 = ZALRAZO.Unity.VectorExtensions;

namespace ZALRAZO.Unity.XR.UI
{
	public class UICave : UISettings
	{
		//Rendering
		[Header("Rendering")]
		public Toggle stereoCheckbox;
		public Slider eyeSeparationSlider;
		public ZALRAZO.Unity.UI.UIValue height;
		//Tracking
		[Header("Tracking")]
		public Slider eyeToNeckHorizontalSlider;
		public Slider eyeToNeckVerticalSlider;
		public Slider rightWandXSlider;
		public Slider rightWandYSlider;
		public Slider rightWandZSlider;
		public Slider leftWandXSlider;
		public Slider leftWandYSlider;
		public Slider leftWandZSlider;
		//Navigation
		[Header("Navigation")]
		public Toggle classicNavigationToggle;
		public Toggle teleportationNavigationToggle;
		public Toggle flyingNavigationToggle;
		[Header("Forward")]
		public Toggle headForwardToggle;
		public Toggle handForwardToggle;
		[Header("Rotation")]
		public Toggle systemCenterToggle;
		public Toggle trackedHeadToggle;

		/// <summary>
		/// True only inside OnLoadSettings; listeners that read loading skip writing to the user
		/// while it is set.
		/// </summary>
		bool _loading = false;
		/// <summary>
		/// Set by OnLoadSettings; it stays null until a CaveUser has been accepted, and listeners
		/// that check it do nothing while it is null.
		/// </summary>
		CaveUser user;
		//privates
		private WandNavigation navigation
		{
			// Returns the user's active navigation only when it is a WandNavigation. Any other
			// navigation type, or no user, yields null, which makes the navigation-type and
			// forward-direction toggles do nothing.
			get
			{
				if (user != null && user.activeNavigation != null && user.activeNavigation is WandNavigation)
				{
					return user.activeNavigation as WandNavigation;
				}
				return null;
			}
		}
		//publics
		public bool loading
		{
			get
			{
				return _loading;
			}
		}

		/// <summary>
		/// Each toggle's GameObject name is the key passed to GetView, so a toggle controls the
		/// stereo view looked up by that name; if no view comes back, the toggle changes nothing.
		/// </summary>
		public List<Toggle> invertCheckbox = new List<Toggle>();

		protected override void Awake()
		{
			base.Awake();
			// Listeners are registered once and read user when they fire, so they act on whichever
			// CaveUser was loaded last.
			foreach (Toggle invert in invertCheckbox)
			{
				invert.onValueChanged.AddListener((bool value) => 
				{
					StereoRendering stereoView = user.multiFacer.GetView(invert.name);
					if (stereoView)
					{
						stereoView.invert = value;
					}
				});
			}

			eyeSeparationSlider.onValueChanged.AddListener((float value) => 
			{
				if (!loading)
				{
					if (user != null)
					{
						user.multiFacer.eyeSeparation = value;
					}
				}
			});

			stereoCheckbox.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						user.multiFacer.stereo = value;
					}
				}
			});

			// Horizontal eye-to-neck distance lives in the head offset's local z and the vertical
			// one in its local y. The new local position is the result of Vector3.Z or Vector3.Y
			// given the current local position and the slider value.
			eyeToNeckHorizontalSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking head = user.head.GetComponent<Tracking.Tracking>();
						if (head)
						{
							head.offset.transform.localPosition = Vector3.Z(head.offset.transform.localPosition, value);
						}
					}
				}

			});

			eyeToNeckVerticalSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking head = user.head.GetComponent<Tracking.Tracking>();
						if (head)
						{
							head.offset.transform.localPosition = Vector3.Y(head.offset.transform.localPosition, value);
						}
					}
				}

			});

			// Wand sliders each edit one axis (x, y or z) of the offset on the Tracking component
			// found on the hand object or one of its ancestors.
			rightWandXSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking rightHand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
						if (rightHand)
						{
							rightHand.offset.transform.localPosition = Vector3.X(rightHand.offset.transform.localPosition, value);
						}
					}
				}

			});

			rightWandYSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking rightHand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
						if (rightHand)
						{
							rightHand.offset.transform.localPosition = Vector3.Y(rightHand.offset.transform.localPosition, value);
						}
					}
				}

			});

			rightWandZSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking rightHand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
						if (rightHand)
						{
							rightHand.offset.transform.localPosition = Vector3.Z(rightHand.offset.transform.localPosition, value);
						}
					}
				}

			});

			leftWandXSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking leftHand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
						if (leftHand)
						{
							leftHand.offset.transform.localPosition = Vector3.X(leftHand.offset.transform.localPosition, value);
						}
					}
				}

			});

			leftWandYSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking leftHand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
						if (leftHand)
						{
							leftHand.offset.transform.localPosition = Vector3.Y(leftHand.offset.transform.localPosition, value);
						}
					}
				}

			});

			leftWandZSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						Tracking.Tracking leftHand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
						if (leftHand)
						{
							leftHand.offset.transform.localPosition = Vector3.Z(leftHand.offset.transform.localPosition, value);
						}
					}
				}

			});

			// Navigation toggles write only on an event whose value is true, so switching a toggle
			// off never changes the navigation type by itself.
			classicNavigationToggle.onValueChanged.AddListener((bool value) => 
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						if (value)
						{
							navigation.navigationType = Navigation.Type.Classic;
						}
					}
				}
			});

			teleportationNavigationToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						if (value)
						{
							navigation.navigationType = Navigation.Type.Teleport;
						}
					}
				}
			});

			flyingNavigationToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (navigation != null)
					{
						if (value)
						{
							navigation.navigationType = Navigation.Type.Flying;
						}
					}
				}
			});

			headForwardToggle.onValueChanged.AddListener((bool value) => 
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						if (value)
						{
							navigation.forwardDirection = Navigation.ForwardDirection.Head;
						}
					}
				}
			
			});

			handForwardToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						if (value)
						{
							navigation.forwardDirection = Navigation.ForwardDirection.Hand;
						}
					}
				}
			});

			// Ground origin follows the same rule: only the toggle being turned on sets
			// SystemCenter or TrackedTarget on the user's tracking settings.
			systemCenterToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						if (value)
						{
							user.trackingSettings.groundOrigin = GroundOrigin.SystemCenter;
						}
					}
				}
			});

			trackedHeadToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						if (value)
						{
							user.trackingSettings.groundOrigin = GroundOrigin.TrackedTarget;
						}
					}
				}
			});
		}

		/// <summary>
		/// Accepts only a CaveUser; for any other sender it returns false and leaves the panel and
		/// the stored user unchanged.
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			bool acceptSettings = false;
			if (sender is CaveUser)
			{
				acceptSettings = true;
				// Raised before any control is set, so the Awake listeners that check loading do
				// not push the values being read back onto the user; it is cleared at the end.
				_loading = true;
				user = sender as CaveUser;
				
				gameObject.SetActive(true);
				// Keeps the height label in step with later height changes; the direct ValueToText
				// call further down fills it for the current value.
				user.playerSettings.OnHeightChange += () => { height.ValueToText(user.playerSettings.height); };

				stereoCheckbox.isOn = user.multiFacer.stereo;
				eyeSeparationSlider.SetValue(user.multiFacer.eyeSeparation);
				// Invert toggles whose name matches no view keep their current state.
				foreach (Toggle invert in invertCheckbox)
				{
					StereoRendering stereoView = user.multiFacer.GetView(invert.name);
					if (stereoView)
					{
						invert.isOn = stereoView.invert;
					}
				}
				
				// Head offset local z feeds the horizontal slider and local y the vertical one, so
				// an offset of (0, -0.1, 0.08) shows 0.08 and -0.1. Without a Tracking component
				// on the head object itself, both sliders are hidden.
				Tracking.Tracking headTracking = user.head.GetComponent<Tracking.Tracking>();
				if (headTracking)
				{
					eyeToNeckHorizontalSlider.SetValue(headTracking.offset.transform.localPosition.z);
					eyeToNeckVerticalSlider.SetValue(headTracking.offset.transform.localPosition.y);
				}
				else
				{
					eyeToNeckHorizontalSlider.gameObject.SetActive(false);
					eyeToNeckVerticalSlider.gameObject.SetActive(false);
				}

				height.ValueToText(user.playerSettings.height);

				// Hand Tracking is searched on the hand and its ancestors, unlike the head. If
				// none is found, that hand's three sliders are hidden.
				Tracking.Tracking rightHandTracking = user.rightHand.GetComponentInParent<Tracking.Tracking>();
				if (rightHandTracking)
				{
					rightWandXSlider.SetValue(rightHandTracking.offset.transform.localPosition.x);
					rightWandYSlider.SetValue(rightHandTracking.offset.transform.localPosition.y);
					rightWandZSlider.SetValue(rightHandTracking.offset.transform.localPosition.z);
				}
				else
				{
					rightWandXSlider.gameObject.SetActive(false);
					rightWandYSlider.gameObject.SetActive(false);
					rightWandZSlider.gameObject.SetActive(false);
				}
				

				Tracking.Tracking leftHandTracking = user.leftHand.GetComponentInParent<Tracking.Tracking>();
				if (leftHandTracking)
				{
					leftWandXSlider.SetValue(leftHandTracking.offset.transform.localPosition.x);
					leftWandYSlider.SetValue(leftHandTracking.offset.transform.localPosition.y);
					leftWandZSlider.SetValue(leftHandTracking.offset.transform.localPosition.z);
				}
				else
				{
					leftWandXSlider.gameObject.SetActive(false);
					leftWandYSlider.gameObject.SetActive(false);
					leftWandZSlider.gameObject.SetActive(false);
				}



				// Both toggles of each group are set explicitly, so the panel shows a single
				// choice; a value not named in a switch leaves that group as it was. When the
				// active navigation is not a WandNavigation, the navigation and forward toggles
				// are not touched.
				if (navigation)
				{
					switch (navigation.forwardDirection)
					{
						case Navigation.ForwardDirection.Head:
							headForwardToggle.isOn = true;
							handForwardToggle.isOn = false;
							break;
						case Navigation.ForwardDirection.Hand:
							handForwardToggle.isOn = true;
							headForwardToggle.isOn = false;
							break;
					}

					switch (navigation.navigationType)
					{
						case Navigation.Type.Classic:
							classicNavigationToggle.isOn = true;
							teleportationNavigationToggle.isOn = false;
							flyingNavigationToggle.isOn = false;
							break;
						case Navigation.Type.Teleport:
							teleportationNavigationToggle.isOn = true;
							classicNavigationToggle.isOn = false;
							flyingNavigationToggle.isOn = false;
							break;
						case Navigation.Type.Flying:
							flyingNavigationToggle.isOn = true;
							classicNavigationToggle.isOn = false;
							teleportationNavigationToggle.isOn = false;
							break;
					}
				}

				// Ground-origin toggles are filled whatever the navigation type.
				switch (user.trackingSettings.groundOrigin)
				{
					case GroundOrigin.SystemCenter:
						systemCenterToggle.isOn = true;
						trackedHeadToggle.isOn = false;
						break;
					case GroundOrigin.TrackedTarget:
						systemCenterToggle.isOn = false;
						trackedHeadToggle.isOn = true;
						break;
				}

				_loading = false;
			}

			return acceptSettings;
		}

		/// <summary>
		/// Call CaveUser CalibratingHeight() method.
		/// </summary>
		public void CalibratingHeight()
		{
			// Does nothing before a CaveUser has been loaded.
			if (user != null)
			{
				user.CalibratingHeight();
			}
		}
	}
}
