/*
 * An administration panel that saves the multi-display layout type through MultiFacer's static
 * SaveType and LoadType calls. Each create button saves one layout type and then refreshes whether
 * the cap angle and height sliders are shown; the two cap layouts are saved with the current
 * slider values. Slider edits are saved on a pointer click on a slider rather than on each value
 * change. OnLoadSettings fills the sliders from the running MultiFacer instance.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.Stereo;
using GameObject = ZALRAZO.Unity.GameObjectExtensions;
using UIExtensions = ZALRAZO.Unity.UIExtensions;
using ZALRAZO.Unity.XR;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UI
{
	public class UICaveAdmin : UISettings
	{
		[Header("Tracking")]
		public Slider capAngle;
		public Slider capHeight;
		public Button createBasic;
		public Button createCollaborative;
		public Button createCollaborativeType0;
		public Button createCapCollaborative;
		public Button createCapCollaborativeType0;
		public Button createCustom;

		public RectTransform capGroup;

		bool _loading = false;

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
			// Visibility is set once here from the saved type, and again after every create button
			// so the cap group matches the layout just saved.
			UpdateCapSliderVisibility();
			createBasic.onClick.AddListener(() => { CreateBasic(); UpdateCapSliderVisibility(); });
			createCollaborative.onClick.AddListener(() => { CreateCollaborative(); UpdateCapSliderVisibility(); });
			createCollaborativeType0.onClick.AddListener(() => { CreateCollaborativeType0(); UpdateCapSliderVisibility(); });
			createCapCollaborative.onClick.AddListener(() => { CreateCapCollaborative(); UpdateCapSliderVisibility(); });
			createCapCollaborativeType0.onClick.AddListener(() => { CreateCapCollaborativeType0(); UpdateCapSliderVisibility(); });
			createCustom.onClick.AddListener(() => { CreateCustom(); UpdateCapSliderVisibility(); });

			// One PointerClick entry is shared by the EventTrigger of both sliders, so a click on
			// either one saves both current cap values.
			var entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerClick;
			entry.callback.AddListener((eventData) => { SaveCapChanges(); });

			EventTrigger et = capAngle.gameObject.GetComponentOrAdd<EventTrigger>();
			if(et)
			{
				et.triggers.Add(entry);
			}

			et = capHeight.gameObject.GetComponentOrAdd<EventTrigger>();
			if (et)
			{
				et.triggers.Add(entry);
			}
		}

		private void SaveCapChanges()
		{
			// Nothing is saved without a running MultiFacer instance.
			if(MultiFacer.instance != null)
			{
				// A saved custom layout keeps its type and settings and takes the current slider values.
				MultiFacer.Type type;
				MultiFacer.CaveSettings savedSettings;
				if (MultiFacer.LoadType(out type, out savedSettings) && type == MultiFacer.Type.CaveCustom)
				{
					savedSettings.capAngle = capAngle.value;
					savedSettings.capHeight = capHeight.value;
					MultiFacer.SaveType(MultiFacer.Type.CaveCustom, savedSettings);
					return;
				}
				// Any other saved type becomes a cap layout: a collaborativePosition of 0 in the
				// active settings selects CaveCapCollaborative, and any other value selects
				// CaveCapCollaborativeType0.
				if(MultiFacer.instance.activeSettings.collaborativePosition == 0)
				{
					CreateCapCollaborative();
				}
				else
				{
					CreateCapCollaborativeType0();
				}
			}
		}

		/// <summary>
		/// The cap group is shown for either cap layout, or for a custom layout whose displayCount
		/// is 6. It is hidden if LoadType returns false or any other type is saved.
		/// </summary>
		private void UpdateCapSliderVisibility()
		{
			bool active = false;
			MultiFacer.Type type;
			MultiFacer.CaveSettings caveSettings;
			if (MultiFacer.LoadType(out type, out caveSettings))
			{
				if (type == MultiFacer.Type.CaveCapCollaborative || type == MultiFacer.Type.CaveCapCollaborativeType0)
				{
					active = true;
				}
				else if(type == MultiFacer.Type.CaveCustom)
				{
					active = (caveSettings.displayCount == 6);
				}
			}


			capGroup.gameObject.SetActive(active);
		}

		/// <summary>
		/// Accepts only a CaveUser, though the sender is not kept. The cap sliders are filled from
		/// the running MultiFacer's caveSettings only when an instance exists.
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			bool acceptSettings = false;
			if (sender is CaveUser)
			{
				acceptSettings = true;
				_loading = true;

				gameObject.SetActive(true);

				if (MultiFacer.instance != null)
				{
					capAngle.SetValue(MultiFacer.instance.caveSettings.capAngle);
					capHeight.SetValue(MultiFacer.instance.caveSettings.capHeight);
				}

				_loading = false;
			}

			return acceptSettings;
		}

		/// <summary>
		/// MultiFacer save config type 'CaveBasic'
		/// </summary>
		public void CreateBasic()
		{
			MultiFacer.SaveType(MultiFacer.Type.CaveBasic, null);
		}
		/// <summary>
		/// MultiFacer save config type 'CaveCollaborative'
		/// </summary>
		public void CreateCollaborative()
		{
			MultiFacer.SaveType(MultiFacer.Type.CaveCollaborative, null);
		}
		/// <summary>
		/// MultiFacer save config type 'CaveCollaborativeType0'
		/// </summary>
		public void CreateCollaborativeType0()
		{
			MultiFacer.SaveType(MultiFacer.Type.CaveCollaborativeType0, null);
		}
		/// <summary>
		/// MultiFacer save config type 'CaveCapCollaborative' with our settings.
		/// </summary>
		public void CreateCapCollaborative()
		{
			// A new CaveSettings carries the two slider values set here; its other fields keep
			// whatever the constructor gives them.
			MultiFacer.CaveSettings caveSettings = new MultiFacer.CaveSettings();
			caveSettings.capAngle = capAngle.value;
			caveSettings.capHeight = capHeight.value;
			MultiFacer.SaveType(MultiFacer.Type.CaveCapCollaborative, caveSettings);
		}
		/// <summary>
		/// MultiFacer save config type 'CaveCapCollaborativeType0' with our settings.
		/// </summary>
		public void CreateCapCollaborativeType0()
		{
			MultiFacer.CaveSettings caveSettings = new MultiFacer.CaveSettings();
			caveSettings.capAngle = capAngle.value;
			caveSettings.capHeight = capHeight.value;
			MultiFacer.SaveType(MultiFacer.Type.CaveCapCollaborativeType0, caveSettings);
		}
		/// <summary>
		/// MultiFacer save config type 'CaveCustom'.
		/// </summary>
		public void CreateCustom()
		{
			// Saves the custom type with null settings, unlike SaveCapChanges, which keeps an
			// already saved custom layout's settings and only replaces its cap values.
			MultiFacer.CaveSettings caveSettings = null;
			MultiFacer.SaveType(MultiFacer.Type.CaveCustom, caveSettings);
		}
	}
}
