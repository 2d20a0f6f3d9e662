/*
 * A settings panel for a ClassicUser. OnLoadSettings copies the active ClassicNavigation's
 * sensitivity, translation and rotation speeds and navigation type into the controls. Listeners
 * from Awake write control changes back to that navigation, and they skip their writes while
 * _loading is true during the copy.
 */
using UnityEngine;
using UnityEngine.UI;
using GameObject = ZALRAZO.Unity.GameObjectExtensions;
using UIExtensions = ZALRAZO.Unity.UIExtensions;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIClassic : UISettings
	{
		[Header("Navigation")]
		public Toggle translationNavigationToggle;
		public Toggle flyingNavigationToggle;
		public Slider sensitivitySlider;
		public Slider translateSpeedSlider;
		public Slider rotateSpeedSlider;

		ClassicUser user;
		bool _loading = false;
		//privates
		private ClassicNavigation navigation
		{
			// Null unless a ClassicUser has been loaded and its active navigation is a
			// ClassicNavigation; in that case every listener does nothing.
			get
			{
				if (user != null && user.activeNavigation != null && user.activeNavigation is ClassicNavigation)
				{
					return user.activeNavigation as ClassicNavigation;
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
			// Only the toggle being turned on writes, so a false event from the other toggle
			// leaves the navigation type alone.
			translationNavigationToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!_loading)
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

			flyingNavigationToggle.onValueChanged.AddListener((bool value) =>
			{
				if (!_loading)
				{
					if (user != null && navigation != null)
					{
						if (value)
						{
							navigation.navigationType = Navigation.Type.Flying;
						}
					}
				}
			});

			// Slider values go straight into the navigation's sensitivity and speed fields, so the
			// slider's own min and max bound what is written.
			sensitivitySlider.onValueChanged.AddListener((float value) => 
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						navigation.sensitivity = value;
					}
				}
			});

			translateSpeedSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						navigation._translateSpeed = value;
					}
				}
			});

			rotateSpeedSlider.onValueChanged.AddListener((float value) =>
			{
				if (!loading)
				{
					if (user != null && navigation != null)
					{
						navigation._rotateSpeed = value;
					}
				}
			});
		}

		/// <summary>
		/// Returns false and changes nothing for any sender that is not a ClassicUser. When the
		/// active navigation is not a ClassicNavigation the controls keep their previous values,
		/// and a navigation type other than Classic or Flying leaves both toggles unchanged.
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			bool acceptSettings = false;
			if (sender is ClassicUser)
			{
				acceptSettings = true;
				_loading = true;
				user = sender as ClassicUser;

				gameObject.SetActive(true);

				if (navigation)
				{
					sensitivitySlider.SetValue(navigation.sensitivity);
					translateSpeedSlider.SetValue(navigation._translateSpeed);
					rotateSpeedSlider.SetValue(navigation._rotateSpeed);

					switch (navigation.navigationType)
					{
						case Navigation.Type.Classic:
							translationNavigationToggle.isOn = true;
							flyingNavigationToggle.isOn = false;
							break;
						case Navigation.Type.Flying:
							flyingNavigationToggle.isOn = true;
							translationNavigationToggle.isOn = false;
							break;
					}
				}
				_loading = false;
			}

			return acceptSettings;
		}
	}
}
