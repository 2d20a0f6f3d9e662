// XR
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.Validator;

// UT
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.Interfaces;

using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI
{
	public class UIErrorActivitySettings : UISettingsBase
	{
		#region ATTRIBUTES

		// Description variables
		[SerializeField][Required]
		private UIErrorElements _errorElements;
		private ErrorActivitySettings _selectedSettings;
		[SerializeField] [Required]
		private UISliderButton _randomSlider;
		[SerializeField] [Required]
		private UISliderButton _useHelpSlider;
		[SerializeField] [Required]
		private UISliderButton _userValidationSlider;
		[SerializeField] [Required]
		private UISliderButton _userClickDelaySlider;
		[SerializeField] [Required]
		private Text _randomQuantityLabel;
		[SerializeField] [Required]
		private InputField _randomQuantity;
		#endregion

		#region PROPERTIES

		public override string name { get { return "Recherche d'anomalies"; } }
		public override string folder
		{ 
			get { 
				// In the editor, unless a standalone build is being simulated, files come from the
				// default subfolder.
				if (Application.isEditor && !XREnvironment.simulateStandalone)
					return this.defaultFolder;
				return "ErrorActivities";
			}
		}
		public override string defaultFolder { get { return "ErrorActivities\\Default"; } }
		public override bool isActivity { get { return true; } }

		#endregion

		#region BEHAVIOUR

		/// <summary>
		/// Wires the preview and random-slider callbacks and appends the element total to the
		/// quantity label. Because it reads ErrorElementsManager.instance, the manager must already
		/// have run Awake. Example: a label reading Quantity with 12 elements becomes Quantity (MAX
		/// x12).
		/// </summary>
		public override void PostInit()
		{
			this._errorElements.OnClickPreviewProduct = OnClickPreview;
			_randomSlider.OnValueChanged += OnClickRandom;
			this._randomQuantityLabel.text = string.Format("{0} (MAX x{1})", this._randomQuantityLabel.text, ErrorElementsManager.instance.dataCount);
		}

		public void OnClickPreview(Sprite sprite, string text)
		{
			if (sprite != null)
				ShowPreviewImage(sprite, text);
		}

		public override void OnClickNew()
		{
			string newFileName = "visit";
			
			// The name is passed by ref, so the panel may change it before it is used below.
			leftPanel.CreateNewFile(ref newFileName, updateOthers:true);

			// Create error activity default values
			ErrorActivitySettings settings = new ErrorActivitySettings();
			// New activities start non-random with a quantity of 5, and with help and user
			// selection both off.
			settings.SetDefaultBaseData("__ERROR");
			settings.isRandom = false;
			settings.randomQuantity = 5;
			settings.useHelp = false;
			settings.canBeSelectedByTheUser = false;

			leftPanel.PostClickNew(newFileName, settings);
		}

		/// <summary>
		/// Enables the quantity field to match random mode and passes the same state to the element
		/// selector.
		/// </summary>
		void OnClickRandom(bool value)
		{
			this._randomQuantity.interactable = value;
			this._errorElements.SetActive(value);
		}

		public override void LoadFile(int fileId)
		{
			this.leftPanel.HighlightFile(fileId);
			this.leftPanel.selectedFileId = fileId;

			// load settings
			this._selectedSettings = this.leftPanel._loadedBaseSettings[fileId] as ErrorActivitySettings;

			// This is assigned before the null check, so a file whose settings are not
			// ErrorActivitySettings leaves the base selection null and the UI unchanged.
			this._selectedBaseSettings = this._selectedSettings;
				
			if (this._selectedSettings == null) return;
			// show settings on ui
			this.basicActivitySettings.UpdateUI(this._selectedSettings, false);
			_randomSlider.SetValue(this._selectedSettings.isRandom, true, true);
			this._randomQuantity.text = this._selectedSettings.randomQuantity.ToString();
			this._randomQuantity.interactable = this._selectedSettings.isRandom;
			_useHelpSlider.SetValue(this._selectedSettings.useHelp, true, true);
			_userValidationSlider.SetValue(this._selectedSettings.canBeSelectedByTheUser, true, true);
			_userClickDelaySlider.SetValue(this._selectedSettings.useClickDelay, true, true);
			// The selector's state follows isRandom before its elements are rebuilt from the saved
			// selection.
			this._errorElements.SetActive(this._selectedSettings.isRandom);
			this._errorElements.SetupElements(this._selectedSettings.selectedElements);
  		}

		public override void Save()
		{
			// The header is copied to a local, edited and then assigned back through the property.
			SerializationHeader header = this._selectedSettings.header;
			header.firstCreation = false;
			header.lastAuthor = ActivityManager.RetrieveUserName();
			this._selectedSettings.header = header;
            basicActivitySettings.UpdateSettingsFromUI(this._selectedSettings);
            _selectedSettings.isRandom = _randomSlider.value;
			_selectedSettings.useHelp = _useHelpSlider.value;
			_selectedSettings.canBeSelectedByTheUser = _userValidationSlider.value;
			_selectedSettings.useClickDelay = _userClickDelaySlider.value;
			// A negative entry is stored as its absolute value, so -3 becomes 3.
			_selectedSettings.randomQuantity = Mathf.Abs(int.Parse(this._randomQuantity.text));
			// GetElements first saves the toggles of the family on screen, so its latest changes
			// are included.
			_selectedSettings.selectedElements = _errorElements.GetElements();
			PostSave(this._selectedSettings);
        }

		/// <summary>
		/// Clamps the typed quantity to the element total: with 8 elements, 12 is rewritten to 8,
		/// while text that does not parse is left as typed.
		/// </summary>
		public void OnEditRandomQuantity(string newValue)
		{
			int value = 0;
			if (int.TryParse(newValue, out value)) {
				if (value >= ErrorElementsManager.instance.dataCount) {
					this._randomQuantity.text = ErrorElementsManager.instance.dataCount.ToString();
				}
			}
		}

		#endregion
	}
}
