/*
 * A settings panel for a CollaborativeUser. OnLoadSettings copies sensitivity and speeds from the
 * active CollaborativeNavigation's FPS member, plus the user's ghost mode and camera position and
 * rotation filter flags, into the controls. Listeners from Awake write changes back, sliders to
 * navigation.FPS and toggles to the user, and skip writing while _loading is true during a load.
 */
using UnityEngine;
using UnityEngine.UI;
using GameObject = ZALRAZO.Unity.GameObjectExtensions;
using UIExtensions = ZALRAZO.Unity.UIExtensions;
using ZALRAZO.Unity.XR.Tracking;

namespace ZALRAZO.Unity.XR.UI
{
	public class UICollaborative : UISettings
	{
		[Header("Navigation")]
		public Slider sensitivitySlider;
		public Slider translateSpeedSlider;
		public Slider rotateSpeedSlider;
		public Toggle ghostMode;
		public Toggle positionFilter;
		public Toggle rotationFilter;

		bool _loading = false;
		CollaborativeUser user;
		//privates
		private CollaborativeNavigation navigation
		{
			get
			{
				// Null unless a CollaborativeUser is loaded and its active navigation is a
				// CollaborativeNavigation; only the slider listeners depend on it.
				if (user != null && user.activeNavigation != null && user.activeNavigation is CollaborativeNavigation)
				{
					return user.activeNavigation as CollaborativeNavigation;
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

		protected override void Awake()
		{
			base.Awake();
			sensitivitySlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						navigation.FPS.sensitivity = value;
					}
				}
			});

			translateSpeedSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						navigation.FPS._translateSpeed = value;
					}
				}
			});

			rotateSpeedSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						navigation.FPS._rotateSpeed = value;
					}
				}
			});

			// The ghost and filter toggles need only a loaded user, not a CollaborativeNavigation.
			ghostMode.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						user.ghost = value;
					}
				}
			});

			positionFilter.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						user.cameraPositionFilter.active = value;
					}
				}
			});

			rotationFilter.onValueChanged.AddListener((bool value) =>
			{
				if (!loading)
				{
					if (user != null)
					{
						user.cameraRotationFilter.active = value;
					}
				}
			});
		}

		/// <summary>
		/// Accepts only a CollaborativeUser. The ghost and filter toggles are filled only inside
		/// the navigation check, so with another navigation type they keep their old state, while
		/// their listeners still write to the user.
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			bool acceptSettings = false;
			if (sender is CollaborativeUser)
			{
				acceptSettings = true;
				_loading = true;
				user = sender as CollaborativeUser;

				gameObject.SetActive(true);
				
				if (navigation)
				{
					sensitivitySlider.SetValue(navigation.FPS.sensitivity);
					translateSpeedSlider.SetValue(navigation.FPS._translateSpeed);
					rotateSpeedSlider.SetValue(navigation.FPS._rotateSpeed);
					
					ghostMode.isOn = user.ghost;
					positionFilter.isOn = user.cameraPositionFilter.active;
					rotationFilter.isOn = user.cameraRotationFilter.active;
				}
				_loading = false;
			}

			return acceptSettings;
		}
	}
}
