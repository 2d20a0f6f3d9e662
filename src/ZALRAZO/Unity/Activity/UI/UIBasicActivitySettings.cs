/*
 * Edits the basic settings shared by activities: name, directions text, tutorial and
 * automatic-directions toggles, difficulty stars and an optional time limit. Init wires the toggle
 * events and looks up the directions input and the star widget; UpdateUI and UpdateSettingsFromUI
 * use those references, so Init has to come first. UpdateUI pushes an IActivitySettings into the
 * controls, and UpdateSettingsFromUI writes them back into an ActivitySettingsBase. Choosing a
 * directions movie goes through the shared file browser, and convertible formats open a conversion
 * popup. The outcome code (0 cancelled, 1 used as is, 2 converted) sets the directions text and is
 * forwarded to OnPostHideMovieBrowserEvent.
 */
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ZALRAZO.Unity.Serialization;
using System.IO;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Activity.Settings;

namespace ZALRAZO.Unity.Activity.UI
{
    public class UIBasicActivitySettings : MonoBehaviour, IGameObject, IInitable
    {
        /// <summary>
        /// result is the outcome code passed by OnPostHideMovieBrowser (0, 1 or 2); directions is
        /// the directions text after that method has updated it.
        /// </summary>
        public delegate void DirectionsBrowserResult(int result, string directions);

        /// <summary>
        /// Evenements appellé en fin du parcours de sélection du film
        /// </summary>
        public DirectionsBrowserResult OnPostHideMovieBrowserEvent;

        /// <summary>
        /// Savoir si l'interface est responsive ou non
        /// </summary>
        public bool isResponsive;

        [SerializeField, Validator.Required]
        private InputField _activityName;

        [SerializeField, Validator.Required]
        private Transform _activityDirections;
        /// <summary>
        /// Looked up on the _activityDirections transform during Init and null until then.
        /// </summary>
        private ITextMeshProInputField_Wrapper _activityDirectionsInput;

        [SerializeField, Validator.Required]
        private UISliderButton _useTutorial;

        [SerializeField, Validator.Required]
        private UISliderButton _autoDirections;

        [SerializeField, Validator.Required]
        private GameObject _hideObject;

        [SerializeField, Validator.Optional]
        private GameObject _timeLimitParameters;

        [SerializeField, Validator.Required]
        private UISliderButton _useTimeSlider;

        [SerializeField, Validator.Required]
        private UITimeInput _baseTime;

        [SerializeField, Validator.Required]
        private UITimeInput _firstWarning;

        [SerializeField]
        private UITimeInput _additionalTime;

        [HideInInspector, Validator.Required]
        public UIAdvancedFileBrowser fileBrowser;

        private UILevelStars _levelStars;

        /// <summary>
        /// Guards Init so the handlers are subscribed and the stars initialised only once.
        /// </summary>
        private bool _initDone;


        /// <summary>
        /// Consigne automatique
        /// </summary>
        public bool autoDirections
        {
            get { return _autoDirections.value; }
            set { _autoDirections.SetValue(value, true, true); }
        }

        /// <summary>
        /// Nom de l'activité courante
        /// </summary>
        /// <returns></returns>
        public string GetActivityName()
        {
            return _activityName.text;
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        public void Init()
        {
            if(!_initDone)
            {
                _autoDirections.OnValueChanged += OnClickAutoDirections;
                _useTimeSlider.OnValueChanged += OnClickToggle;

                _activityDirectionsInput = _activityDirections.GetComponent<ITextMeshProInputField_Wrapper>();
                _levelStars = GetComponentInChildren<UILevelStars>(true);
                _levelStars.Init();

                // In non-responsive mode this value is replaced immediately by OnClickToggle,
                // which shows _hideObject only while the time limit is off.
                if (_hideObject != null)
                {
                    _hideObject.SetActive(!isResponsive);
                }

                // Applies the current time-toggle state once, so the visible panels match it
                // before any user change.
                OnClickToggle(_useTimeSlider.value);

                _initDone = true;
            }
        }
        /// <summary>
        /// MAJ de l'interface
        /// </summary>
        /// <param name="settings"></param>
        public void UpdateUI(IActivitySettings settings, bool autoDirections = false)
        {
            _activityName.text = settings.fileName;
            _activityDirectionsInput.text = settings.settingsDirections;
            // While directions are automatic the text box is not editable; OnClickAutoDirections
            // keeps the same rule when the toggle changes.
            _activityDirectionsInput.interactable = !autoDirections;
            _useTutorial.SetValue(settings.useTutorial, true, true);
            _autoDirections.SetValue(autoDirections, true, true);
            _levelStars.level = settings.userLevel;

            if (isResponsive)
            {
                // The rebuild waits for the end of the frame, then forces the layout of this panel
                // to recompute with the new contents.
                StartCoroutine(RefreshUILayout(transform as RectTransform));
            }

            SetTime(settings.settingsTime);
        }

        /// <summary>
        /// This overload only replaces the name and directions text and leaves toggles, stars and
        /// time untouched.
        /// </summary>
        public void UpdateUI(string activityName, string activityDirections)
        {
            _activityName.text = activityName;
            _activityDirectionsInput.text = activityDirections;
        }
        /// <summary>
        /// MAJ des settings d'le'activité depuis l'interface graphique
        /// </summary>
        /// <param name="settings">Activité</param>
        public void UpdateSettingsFromUI(ActivitySettingsBase settings)
        {
            settings.fileName = _activityName.text;
            // With automatic directions on, the settings keep their existing directions instead of
            // the box contents.
            if (!_autoDirections.value)
                settings.settingsDirections = _activityDirectionsInput.text;
            settings.settingsTime = GetTimeSettings();
            settings.userLevel = _levelStars.level;
            settings.useTutorial = _useTutorial.value;
        }
        /// <summary>
        /// Evenement de changement de nom de l'acitvité
        /// </summary>
        /// <param name="str"></param>
        public void OnEditActivityName(string str)
        {
            // Trim only strips invalid file-name characters at both ends; for example "/name/"
            // becomes "name", while invalid characters inside the name are kept.
            _activityName.text = str.Trim(Path.GetInvalidFileNameChars());
        }

        public void OnClickAutoDirections(bool value)
        {
            _activityDirectionsInput.interactable = !value;
        }

        public virtual void OnPostHideMovieBrowser(int result)
        {
            // Code 2 means the movie was converted, so the directions point at the same path with
            // an .ogv extension, for example clip.avi becomes clip.ogv.
            if (result == 2) // conversion fichier video
            {
                _activityDirectionsInput.text = Path.ChangeExtension(fileBrowser.currentFilepath, ".ogv");
            }

            // Code 1 uses the chosen file as is. Code 0 leaves the text unchanged but still
            // notifies listeners below.
            if (result == 1)// le fichier existe déjà
            {
                _activityDirectionsInput.text = fileBrowser.currentFilepath;
            }

            if (OnPostHideMovieBrowserEvent != null)
            {
                OnPostHideMovieBrowserEvent.Invoke(result, _activityDirectionsInput.text);
            }
           
        }

        /// <summary>
        /// Evenement appellé lors du click sur le bouton de selection du movie
        /// </summary>
        public void OnClickMovieButton()
        {
            // The browser's Init only does its work the first time, so calling it on each click is
            // allowed.
            fileBrowser.Init();

            UIWindow browserWindow = fileBrowser.GetComponent<UIWindow>();
            // Subscribed on each click and removed again in OnHideBrowserMovie, so one handler is
            // pending per opening.
            browserWindow.OnHide += OnHideBrowserMovie;

            UIContextMenu.focusedMenu = null;
            // Limits the listed files to the player's video patterns; the browser splits this mask
            // on '|'.
            fileBrowser.fileMask = MoviePlayer.videoFormats;
            fileBrowser.UpdateDrives();

            browserWindow.Show(true);
        }

        /// <summary>
        /// Evenement appellé lors de la fermeture du browser
        /// </summary>
        /// <param name="result"></param>
        private void OnHideBrowserMovie(MonoBehaviour sender, bool result)
        {
            // A cancelled browser (result false) triggers no outcome callback; only the handler is
            // removed.
            if (result)
            {
                FileInfo movie = new FileInfo(fileBrowser.currentFilepath);
                if (movie != null)
                {
                    bool useEncoding = false;
                    // FileInfo.Extension includes the leading dot, so each pattern has its '*'
                    // removed before the case-sensitive comparison; for example "*.avi" becomes
                    // ".avi".
                    for (int v = 0; v < MoviePlayer.allowedConvertibleVideoTypes.Length; ++v)
                    {
                        if (movie.Extension == MoviePlayer.allowedConvertibleVideoTypes[v].Replace("*", string.Empty))
                        {
                            useEncoding = true; break;
                        }
                    }

                    if (useEncoding)
                    {
                        // The popup reports back through OnExitConvertionUI, which maps success to
                        // code 2 and cancellation to code 0.
                        UIVideoConvertPopup.Show(fileBrowser.currentFilepath, OnExitConvertionUI);
                    }
                    else
                    {
                        OnPostHideMovieBrowser(1);
                    }
                }

            }

            (sender as UIWindow).OnHide -= OnHideBrowserMovie;
        }

        private void OnExitConvertionUI(bool result)
        {
            if (result)
            {
                OnPostHideMovieBrowser(2);
            }
            else
            {
                OnPostHideMovieBrowser(0);
            }
        }

        private void OnClickToggle(bool value)
        { 
            if (isResponsive)
            {
                // Responsive layout shows the time parameters only while the time limit is on. The
                // rebuild coroutine starts only when the object is active in the hierarchy,
                // because Unity cannot start coroutines on inactive objects.
                _timeLimitParameters.SetActive(value);
                if(gameObject.activeInHierarchy)
                {
                    StartCoroutine(RefreshUILayout(transform as RectTransform));
                }
               
            }
            else
            {
                // Non-responsive layout instead shows _hideObject while the time limit is off.
                _hideObject.SetActive(!value);
            }
        }

        private void SetTime(ActivitySettingsTime time)
        {
            _useTimeSlider.SetValue(time.useTime, true, true);
            // Times are kept as ticks; GetTimeSettings reads the same four fields back.
            _baseTime.ticks = time.timeLimit;
            _firstWarning.ticks = time.firstWarningTime;
            _additionalTime.ticks = time.additionnalTime;
        }

        public ActivitySettingsTime GetTimeSettings()
        {
            return new ActivitySettingsTime()
            {
                useTime = _useTimeSlider.value,
                timeLimit = _baseTime.ticks,
                firstWarningTime = _firstWarning.ticks,
                additionnalTime = _additionalTime.ticks
            };
        }

        /// <summary>
        /// Writes the same four values as the overload above into an instance the caller supplies.
        /// </summary>
        public void GetTimeSettings(ref ActivitySettingsTime time)
        {
            time.useTime = _useTimeSlider.value;
            time.timeLimit = _baseTime.ticks;
            time.firstWarningTime = _firstWarning.ticks;
            time.additionnalTime = _additionalTime.ticks;
        }

        /// <summary>
        /// Coroutine pour permettre attendre la fin de la frame avant de mettre a jour le layout de l'interface
        /// </summary>
        private IEnumerator RefreshUILayout(RectTransform rectTransform)
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }

        #region IGameObject

        /// <summary>
        /// These explicit interface members forward to the MonoBehaviour's own transform,
        /// gameObject and enabled.
        /// </summary>
        Transform IGameObject.transform
        {
            get { return transform; }
        }

        GameObject IGameObject.gameObject
        {
            get { return gameObject; }
        }

        bool IGameObject.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        #endregion
    }
}
