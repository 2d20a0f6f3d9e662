/*
 * Builds and refreshes the list of activity blocks shown in the activity details window. Init must
 * run first: it subscribes to the window's show event and creates one item for each entry of the
 * ActivityManager's activity array, in the same order, so item index and activity index stay
 * aligned. Each time the window is shown, UpdateContent re-reads the activities file. For each
 * activity it looks up the settings file name, loads that file from the activities folder and
 * fills the item's path, name, author and creation date. It falls back to placeholder text when
 * the name is empty or the file cannot be read.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using System.Globalization;
using System.IO;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils;
using ZALRAZO.Utils.IO;

namespace ZALRAZO.Unity.Activity.UI
{
    public class UIActivityDetailsScreen : MonoBehaviour
    {
        [SerializeField, Validator.Required]
        private GameObject _itemPrefab;

        [SerializeField, Validator.Required]
        private Transform _content;

        private List<UIActivityDetailsItem> _items;

        public void Init()
        {
            // Each call subscribes again and instantiates another full set of items, so Init is
            // meant to run once.
            GetComponent<UIWindow>().OnShow += OnShow;
            _items = new List<UIActivityDetailsItem>(ActivityManager.instance._activities.Length);


            for (int act = 0; act < ActivityManager.instance._activities.Length; ++act)
            {
                UIActivityDetailsItem item = GameObject.Instantiate(_itemPrefab).GetComponent<UIActivityDetailsItem>();
                _items.Add(item);

                item.transform.SetParent(_content);
                item.transform.localPosition = Vector3.zero;
                item.transform.localScale = Vector3.one;
                item.transform.localRotation = Quaternion.identity;
                // Clears runtime listeners so a click runs only the toggle added below.
                item.GetComponentInChildren<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                // The closure captures this iteration's item, so each button folds its own block
                // and then refreshes the shared layout.
                item.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    item.SwitchFoldoutState();
                    UpdateContentLayout();
                });
                item._activityName.text = $"{ActivityManager.instance._activities[act].activityName}: ";

            }

            UpdateContent();
        }

        private void UpdateContentLayout()
        {
            // Disabling and re-enabling the VerticalLayoutGroup makes it lay out again,
            // repositioning siblings around the resized item.
            _content.GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled = false;
            _content.GetComponent<UnityEngine.UI.VerticalLayoutGroup>().enabled = true;
        }

        private void OnShow(MonoBehaviour sender)
        {
            UpdateContent();
        }

        /// <summary>
        /// Mise a jour des informations des activités trouvés
        /// </summary>
        private void UpdateContent()
        {
            for (int act = 0; act < _items.Count; ++act)
            {
                var settings = ActivityManager.ReadActivitiesFile();
                // The settings map is indexed by the activity's type; a null or empty entry means
                // no settings file is assigned.
                string settingsFilename = settings[ActivityManager.instance._activities[act].type];
                if (string.IsNullOrEmpty(settingsFilename))
                {
                    _items[act]._settingsPath.text = string.Empty;
                    _items[act]._activitySettingsName.text = "Vide";
                    _items[act]._settingsAuthor.text = string.Empty;
                    _items[act]._settingsDate.text = string.Empty;
                    continue;
                }

                _items[act]._settingsPath.text = PathEx.Normalize(settingsFilename);


                // Relative names are resolved against the activities folder before the existence
                // check.
                var settingsPath = PathEx.Normalize(Path.Combine(XREnvironment.activitiesPath, settingsFilename));
                bool isFilled = false;
                if (File.Exists(settingsPath))
                {
                    try
                    {
                        // Any failure is caught below and leaves isFilled false, including a file
                        // that is not an ActivitySettingsBase: the as-cast then yields null and
                        // the next line throws.
                        var file = BaseFile.DeserializeBase(settingsPath) as ActivitySettingsBase;

                        _items[act]._activitySettingsName.text = file.fileName;
                        _items[act]._settingsAuthor.text = file.header.creationAuthor;
                        // "F" is the full date and long time pattern, formatted with the fr-FR
                        // culture.
                        _items[act]._settingsDate.text = file.header.creationTime.ToString("F", CultureInfo.GetCultureInfo("fr-FR"));
                        isFilled = true;
                    }
                    catch (System.Exception) { }

                }

                // Reached when the file is missing or could not be read; the path text set above
                // stays, while the other fields show the placeholder.
                if (!isFilled)
                {
                    _items[act]._activitySettingsName.text = "Vide";
                    _items[act]._settingsAuthor.text =string.Empty;
                    _items[act]._settingsDate.text = string.Empty;
                }

            }
        }
    }
}
