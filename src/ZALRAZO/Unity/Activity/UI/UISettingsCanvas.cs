/*
 * Builds the settings screen once: it moves the header buttons into place, creates one launcher
 * button per settings window under an activity or an "other" heading, and reparents every window
 * and shared popup into one screen container. Each settings window is given references to this
 * canvas, the shared preview, the file info panel, the file browser and the Canvas before its own
 * Init runs. Launcher buttons open their window through the login screen. A flag makes repeated
 * Init calls do nothing.
 */
using ZALRAZO.Unity.Activity.Users;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI
{
    public class UISettingsCanvas : MonoBehaviour, IInitable
    {
        [SerializeField]
        [Required]
        GameObject _showUISettingsButtonPrefab;
        [SerializeField]
        [Required]
        Transform _activitiesSettingsSection;
        [SerializeField]
        [Required]
        Transform _otherSection;
        [SerializeField]
        [Required]
        Sprite _gearSprite;
        /// <summary>
        /// Container that receives every settings window and shared popup during Init; it is
        /// internal, so code in the same assembly can reach it.
        /// </summary>
        [SerializeField]
        [Required]
        internal Transform _uiScreen;
        [SerializeField]
        [Required]
        UIActivityDetailsScreen _detailsScreen;
        [SerializeField]
        [Required]
        Transform _headerLeft;
        [SerializeField]
        [Required]
        Transform _button;
        [SerializeField]
        [Required]
        Button _helpButton;
        [SerializeField]
        [Required]
        UIContextMenu _context;
        /// <summary>
        /// The Inspector order of this array sets the order of the launcher buttons within each
        /// section, because Init walks it backwards.
        /// </summary>
        [SerializeField]
        [Reorderable(false, false, false, false)]
        internal UISettingsBase[] _uis;
        [SerializeField]
        [Required]
        internal Sprite _defaultSprite;
        [SerializeField]
        [Required]
        UIAdvancedFileBrowser _browser;
        [SerializeField]
        [Required]
        MessageBox _messageBox;
        [SerializeField]
        [Required]
        UIFileInfo _previewFileInfo;
        [SerializeField]
        [Required]
        UIPreview _previewImage;
        [SerializeField]
        [Required]
        UIVideoConvertPopup _uiVideoConvert;
        [SerializeField]
        [Required]
        UILogin _login;
        [SerializeField]
        [Required]
        UIHelp _help;
        [SerializeField]
        [Required]
        GameObject _fileButtonPrefab;
        /// <summary>
        /// Position of the settings button among the left header's children; the help button takes
        /// the next index, so it sits directly after it.
        /// </summary>
        [SerializeField]
        int _siblingIndex = 4;
        [SerializeField]
        [Optional]
        UISettingsCanvasData _canvasData;
        bool _initDone;
        /// <summary>
        /// Initialize settings screen
        /// </summary>
        public void Init()
        {
            // Guard so a second Init call leaves the hierarchy and button listeners as they are
            // instead of adding duplicate launcher buttons.
            if (!_initDone)
            {
                // When the assigned data object counts as destroyed, a scene search supplies one;
                // if none is found, its Init is skipped.
                if (_canvasData.IsDestroyed())
                {
                    _canvasData = FindObjectOfType<UISettingsCanvasData>();
                }
                if (!_canvasData.IsDestroyed())
                {
                    _canvasData.Init();
                }

                if (_button != null)
                {
                    _button.SetParent(_headerLeft);
                    _button.localPosition = Vector3.zero;
                    _button.localScale = Vector3.one;
                    _button.SetSiblingIndex(_siblingIndex);
                }
                if (_helpButton != null)
                {
                    if (!_help.IsDestroyed())
                    {
                        _helpButton.transform.SetParent(_headerLeft);
                        _helpButton.transform.localPosition = Vector3.zero;
                        _helpButton.transform.localScale = Vector3.one;
                        _helpButton.transform.SetSiblingIndex(_siblingIndex + 1);
                    }
                    else
                    {
                        // Without a help screen the button would lead nowhere, so it is removed.
                        Destroy(_helpButton.gameObject);
                    }
                }
                // ActivityUsersManager must sit on this same GameObject; otherwise GetComponent
                // yields null and this call throws.
                GetComponent<ActivityUsersManager>().Init(_uiScreen);
                bool hasOther = false;
                bool hasActivity = false;
                // Each button is inserted right after its section heading, which pushes earlier
                // inserts down, so walking backwards keeps array order: for [A, B], B goes to
                // heading+1, then A takes heading+1 and B moves to heading+2.
                for (int i = _uis.Length - 1; i > -1; i--)
                {
                    Transform uisettingsT;
                    // Import and export windows get no launcher button but are still reparented
                    // and wired below.
                    if (_uis[i].GetType() != typeof(UIImport) && _uis[i].GetType() != typeof(UIExport))
                    {
                        uisettingsT = Instantiate(_showUISettingsButtonPrefab).transform;
                        // Buttons are parented beside the section heading, not inside it, so they
                        // follow it as siblings.
                        uisettingsT.SetParent(_uis[i].isActivity ? _activitiesSettingsSection.parent : _otherSection.parent);
                        uisettingsT.localPosition = Vector3.zero;
                        uisettingsT.localRotation = Quaternion.identity;
                        uisettingsT.localScale = Vector3.one;
                        uisettingsT.GetComponentInChildren<Text>().text = _uis[i].name;
                        if (!_uis[i].isActivity)
                        {
                            hasOther = true;
                            uisettingsT.SetSiblingIndex(_otherSection.GetSiblingIndex() + 1);
                            uisettingsT.GetChild(0).GetComponent<Image>().sprite = _gearSprite;
                        }
                        else
                        {
                            uisettingsT.SetSiblingIndex(_activitiesSettingsSection.GetSiblingIndex() + 1);
                            hasActivity = true;
                        }
                        // Declared inside the loop, so each listener captures its own window
                        // rather than the last one.
                        UIWindow uiWindow = _uis[i].GetComponent<UIWindow>();
                        // The window is passed to the login screen instead of being shown
                        // directly.
                        uisettingsT.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            _login.Show(uiWindow);
                        });
                    }
                    _uis[i].transform.SetParent(_uiScreen);
                    _uis[i].transform.localPosition = Vector3.zero;
                    _uis[i].transform.localScale = Vector3.one;
                    _uis[i].transform.localRotation = Quaternion.identity;
                    _uis[i]._settingsCanvas = this;

                    // The true argument lets the search include inactive children.
                    if(_uis[i].leftPanel == null)
                    {
                        _uis[i].leftPanel = _uis[i].GetComponentInChildren<UISettingsLeftPanel>(true);
                    }
                    if (_uis[i].leftPanel != null)
                    {
                        _uis[i].leftPanel._fileInfo = _previewFileInfo;
                        _uis[i].leftPanel.filePrefab = _fileButtonPrefab;
                    }

                    _uis[i]._previewImage = _previewImage;
                    _uis[i]._canvas = GetComponent<Canvas>();

                    if (!_uis[i].basicActivitySettings.IsDestroyed())
                    {
                        _uis[i].basicActivitySettings.fileBrowser = _browser;
                    }

                    // Init runs last so the window already has every reference injected above.
                    _uis[i].Init();
                }
                // A heading with no buttons after it is hidden.
                if (!hasActivity)
                {
                    _activitiesSettingsSection.gameObject.SetActive(false);
                }
                if (!hasOther)
                {
                    _otherSection.gameObject.SetActive(false);
                }
                // Shared popups are moved into the same container as the settings windows; the
                // optional ones are moved only when present.
                _browser.transform.SetParent(_uiScreen);
                _browser.transform.localPosition = Vector3.zero;
                _browser.transform.localScale = Vector3.one;

                _login.transform.SetParent(_uiScreen);
                _login.transform.localPosition = Vector3.zero;
                _login.transform.localScale = Vector3.one;

                _detailsScreen.transform.SetParent(_uiScreen);
                _detailsScreen.transform.localPosition = Vector3.zero;
                _detailsScreen.transform.localScale = Vector3.one;
                _detailsScreen.Init();

                if (!_help.IsDestroyed() && _helpButton != null)
                {
                    _help.transform.SetParent(_uiScreen);
                    _help.transform.localPosition = Vector3.zero;
                    _help.transform.localScale = Vector3.one;
                    _help.Init();
                }

                _messageBox.transform.SetParent(_uiScreen);
                _messageBox.transform.localPosition = Vector3.zero;
                _messageBox.transform.localScale = Vector3.one;

                if (!_uiVideoConvert.IsDestroyed())
                {
                    _uiVideoConvert.transform.SetParent(_uiScreen);
                    _uiVideoConvert.transform.localPosition = Vector3.zero;
                    _uiVideoConvert.transform.localScale = Vector3.one;
                }
                if (_previewImage != null)
                {
                    _previewImage.transform.SetParent(_uiScreen);
                    _previewImage.transform.localPosition = Vector3.zero;
                    // Zero scale keeps the preview invisible after the move.
                    _previewImage.transform.localScale = Vector3.zero;
                }

                if (!_previewFileInfo.IsDestroyed())
                {
                    _previewFileInfo.transform.SetParent(_uiScreen);
                    _previewFileInfo.transform.localPosition = Vector3.zero;
                    _previewFileInfo.transform.localScale = Vector3.one;
                    _previewFileInfo.transform.localScale = Vector3.zero;
                }

                _initDone = true;
            }
        }
    }
}
