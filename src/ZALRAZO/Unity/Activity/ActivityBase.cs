/*
 * Base component for an activity. It keeps the on/off flag, the identifier and the current
 * settings, and leaves enabling, starting, stopping and saving to derived classes while supplying
 * shared helpers for them. StartLevelSequence passes the settings' user level to the optional
 * tracker sequence. SetupJsonSave turns the start time, settings, user name, tablet photos and the
 * caller's task list into one JSON report file, which SaveReportPDF can then send with an HTML
 * template to the report generator to make PDF and HTML files in the session folder. startTime is
 * set only by derived classes, and the report's elapsed time is measured from it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.IO;

using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils.IO;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Dialog;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.Tablet;

// Conditionals:
// DEBUG_ACTIVITY -> show messages sent by the logger of a ActivityBase derived class.
namespace ZALRAZO.Unity.Activity
{
    /// <summary>
    /// Derived classes supply type, settingsType and activityName and implement the enable, start,
    /// stop and save steps; a lazily created shared logger backs the static debug log methods.
    /// </summary>
    public abstract class ActivityBase : MonoBehaviour, IActivity, IActivable, IGameObject
    {
        /// <summary>
        /// Event raised when this activity is launched, just before its start.
        /// </summary>
        public EmptyEvent OnActivityLaunched;

        /// <summary>
        /// FormerlySerializedAs lets Unity read values stored under the name "active" into this
        /// field when scenes or prefabs load.
        /// </summary>
        [SerializeField, FormerlySerializedAs("active")]
        private bool _active;
        /// <summary>
        /// Plain pass-through to the serialized flag with no side effects; changing it does not
        /// enable or disable the component itself.
        /// </summary>
        public bool active { get => _active; set => _active = value; }

        [SerializeField]
        private ID _activityID;
        public ID activityID => _activityID;

        /// <summary>
        /// Current setting of this activity.
        /// </summary>
        /// <value></value>
        public IActivitySettings currentSettings { get; set; }

        public abstract string type { get; }

        public abstract System.Type settingsType { get; }

        public abstract string activityName { get; }

        /// <summary>
        /// If set to True, in debug the Report HTML page
        /// see the generated report file in a Web browser.
        /// </summary>
        public bool previewHTML;

        /// <summary>
        /// Hololens Tablet object.
        /// </summary>
        [Optional]
        public TabletBehaviour tablet;

        /// <summary>
        /// Launcher screen of this activity.
        /// </summary>
        [Optional]
        public UIActivity launcherActivity;

        /// <summary>
        /// Tablet camera application.
        /// </summary>
        protected TabletCameraApplication _tabletScanner;

        /// <summary>
        /// Optional sequence controlling elements of this particular scene.
        /// </summary>
        [Optional]
        public Tracker.TrackerSequenceBase levelSequence;

        /// <summary>
        /// Global description of the activity.
        /// </summary>
        [TextArea(minLines: 1, maxLines: 3)]
        public string activityDescription;

        /// <summary>
        /// Time on when the activity started.
        /// </summary>
        /// <value></value>
        public DateTime startTime { get; protected set; }

        public abstract void DisableActivity();

        /// <summary>
        /// The base version only raises the active flag and touches nothing else.
        /// </summary>
        public virtual void EnableActivity()
        {
            active = true;
        }

        public abstract void StartActivity();

        public abstract void StopActivity();

        /// <summary>
        /// Starts levelSequence, if set, at the user level of the current settings: an activity
        /// sequence with these settings, a tutorial sequence only when the settings ask for it.
        /// </summary>
        public void StartLevelSequence()
        {
            // Returns at once when no sequence is assigned or it is already running, so repeated
            // calls never restart a sequence.
            if (levelSequence == null || levelSequence.started)
                return;
            // Settings take priority; without settings the manager's current level is kept, and
            // either way the chosen level is written back to ActivityManager.currentUserLevel.
            int level = currentSettings != null ? currentSettings.userLevel : ActivityManager.currentUserLevel;
            ActivityManager.currentUserLevel = level;
            // Linking this activity and falling back to its tablet happen before the tutorial
            // check, so a skipped tutorial sequence is still wired to the activity.
            levelSequence.linkedActivity = this;
            if (levelSequence.tabletBehaviour == null)
                levelSequence.tabletBehaviour = tablet;
            // A tutorial sequence is skipped only when settings exist and turn tutorials off; with
            // no settings it runs.
            if (levelSequence.type == Tracker.TrackerSequenceBase.Type.tutorial && currentSettings != null && !currentSettings.useTutorial)
                return;
            // Steps are validated and the sequence initialised before either tracker starts, and
            // both trackers get the level chosen above.
            levelSequence.ValidateSteps(false);
            levelSequence.Init();
            if (levelSequence.type == Tracker.TrackerSequenceBase.Type.tutorial)
                levelSequence.StartTutorialTracker(level);
            else
                levelSequence.StartActivityTracker(level, currentSettings);
        }

        /// <summary>
        /// Save activity records to file.
        /// </summary>
        /// <param name="file"></param>
        public abstract void Save(string file = null);

        /// <summary>
        /// Generate a JSON file from Post Activity informations
        /// </summary>
        /// <param name="file"></param>
        /// <param name="tasks"></param>
        /// <param name="message"></param>
        /// <param name="score"></param>
        /// <param name="maxScore"></param>
        /// <param name="saveTabletImages"></param>
        public virtual void SetupJsonSave(
            string file, System.Collections.Generic.List<Task> tasks,
            string message = "", string score = "3", string maxScore = "3",
            bool saveTabletImages = true,
            Vector2Int? tabletImagesSize = null)
        {
            // Date and time are read separately from the clock in fixed day/month/year and 24-hour
            // formats, and each is written both at the root and in the activity node.
            string date = DateTime.Now.ToString("dd/MM/yyyy");
            string time = DateTime.Now.ToString("HH:mm");

            // The duration is printed starting from the largest non-zero unit: 1 h 5 min 3 s gives
            // "1h. 5min. 3sec.", 4 min 0 s gives "4min. 0sec.", and 45 s gives "45sec.".
            TimeSpan elapsedTime = DateTime.Now - startTime;
            string elapsedTimeTxt = string.Empty;
            if (elapsedTime.Hours > 0)
            {
                elapsedTimeTxt = string.Format("{0}h. {1}min. {2}sec.",
                    elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
            }
            else if (elapsedTime.Minutes > 0)
            {
                elapsedTimeTxt = string.Format("{0}min. {1}sec.",
                    elapsedTime.Minutes, elapsedTime.Seconds);
            }
            else 
            {
                elapsedTimeTxt = string.Format("{0}sec.",
                    elapsedTime.Seconds);
            }

            User user = null;
            // In the editor a fixed placeholder name is used; in builds the first name comes from
            // ActivityManager.RetrieveUserName and the last name stays empty.
            if (Application.isEditor)
            {
                user = new User("Prénom", "NOM");
            }
            else
            {
                user = new User(
                    ActivityManager.RetrieveUserName(), string.Empty
                );
            }

            // Create root node
            JSONNode rootNode = new JSONClass();
            // The root holds format version 1 plus the date and time; everything else is written
            // under the activity node.
            rootNode["version"].AsInt = 1;
            rootNode["date"] = date;
            rootNode["time"] = time;

            // Create activity node
            JSONNode activityNode = rootNode["activity"].AsObject;
            activityNode["name"] = activityName;
            activityNode["description"] = activityDescription;
            activityNode["score"] = score;
            activityNode["maxScore"] = maxScore;
            activityNode["message"] = message;
            activityNode["date"] = date;
            activityNode["time"] = time;

            if (currentSettings != null)
            {
                // When the settings' directions name an existing file, only that file's name is
                // stored after a fixed label; otherwise the directions text is stored as it is.
                activityNode["settingsName"] = currentSettings.fileName;
                if (File.Exists(currentSettings.settingsDirections))
                {
                    activityNode["settingsDirections"] = string.Format("Consigne vidéo : {0}",
                        Path.GetFileName(currentSettings.settingsDirections));
                }
                else
                {
                    activityNode["settingsDirections"] = currentSettings.settingsDirections;
                }
            }
            else
            {
                // Without settings, fixed placeholder strings keep both keys present in the
                // report.
                activityNode["settingsName"] = "No file";
                activityNode["settingsDirections"] = "No directions";
            }

            // The directions counter comes from the manager instance, or is 0 when no instance
            // exists.
            activityNode["settingsDirectionsCounter"].AsInt = ActivityManager.instance != null ?
                ActivityManager.instance.directionsAccess : 0;
            activityNode["elapsedTime"] = elapsedTimeTxt;

            ///////

            JSONNode userNode = activityNode["user"].AsObject;
            userNode["firstname"] = user.firstname;
            userNode["lastname"] = user.lastname;

            // Add Tablet pictures
            if (_tabletScanner != null && _tabletScanner.images.Count > 0 && saveTabletImages)
            {
                // Tablet photos, present only when saveTabletImages is true, are gathered into one
                // extra "Photos" task appended to the caller's own tasks list, so that list is
                // changed and the photos are serialized like any other task. Each image uses
                // tabletImagesSize, or 1024 by 1024 when none is given.
                Task tabletPicturesTask = new Task("Photos", "Photographies prises par l'utilisateur");

                for (int i = 0; i < _tabletScanner.images.Count; ++i)
                {
                    tabletPicturesTask.AddImage(string.Empty, _tabletScanner.images[i],
                        tabletImagesSize == null ? new Vector2Int(1024, 1024) : tabletImagesSize.Value, Result.None, null);
                }

                // At 'informations' place.
                tasks.Add(tabletPicturesTask);
            }

            /////////////

            JSONNode tasksNode = activityNode["tasks"].AsArray;
            // Each task writes three arrays in turn: its items, its skills with their elements,
            // and its images.
            foreach (Task task in tasks)
            {
                JSONNode taskNode = tasksNode["task"].AsObject;
                taskNode["name"] = task.name;
                taskNode["description"] = task.description;

                // Global items
                JSONNode itemsNode = taskNode["elements"].AsArray;
                foreach (Item item in task.items)
                {
                    JSONNode elementNode = itemsNode["item"].AsObject;
                    elementNode["name"] = item.name;

                    // Time
                    elementNode["time"] = item.time.ToString();

                    // Result
                    elementNode["result"] = item.result.ToString();

                    // Score
                    elementNode["score"] = item.score.Value;
                    // The score value is stored together with the name of its run-time type, so
                    // the report can tell which kind of score produced the value.
                    elementNode["type"] = item.score.GetType().Name;
                }

                // Skills
                JSONNode skillsNode = taskNode["skills"].AsArray;
                foreach (Skill skill in task.skills)
                {
                    JSONNode skillNode = skillsNode["skill"].AsObject;
                    skillNode["name"] = skill.category;

                    // Elements
                    JSONNode elementsNode = skillNode["elements"].AsArray;
                    foreach (SkillElement element in skill.elements)
                    {
                        JSONNode elementNode = elementsNode["element"].AsObject;
                        elementNode["id"] = element.id;
                        elementNode["name"] = element.name;
                    }
                }

                // Images
                JSONNode imagesNode = taskNode["images"].AsArray;
                foreach (ImageItem image in task.images)
                {
                    JSONNode imageNode = imagesNode["image"].AsObject;
                    imageNode["name"] = image.name;

                    imageNode["time"] = image.time.ToString();
                    imageNode["result"] = image.result.ToString();

                    imageNode["score"] = image.score.Value;
                    imageNode["type"] = image.score.GetType().Name;

                    // Image paths are stored relative to the session folder, the same folder where
                    // SaveReportPDF writes the PDF and HTML files; the maximum size is stored as
                    // two strings.
                    imageNode["path"] = PathEx.MakeRelative(NotifyManager.sessionPath, image.path);
                    Debug.Log(PathEx.MakeRelative(NotifyManager.sessionPath, image.path));
                    imageNode["maxWidth"] = image.maxSize.x.ToString();
                    imageNode["maxHeight"] = image.maxSize.y.ToString();
                }
            }

            // With a null or empty file name the JSON is built but nothing is written; an existing
            // file with that name is overwritten.
            if (string.IsNullOrEmpty(file) == false)
            {
                File.WriteAllText(file, rootNode.ToString(JSONFormat.PrettyPrint));
            }
        }

        /// <summary>
        /// Both outputs are named after fileName inside NotifyManager.sessionPath. jsonFile is
        /// passed as an existing file (tempJsonFile false), such as one written by SetupJsonSave,
        /// and the previewHTML field decides whether the HTML is previewed.
        /// </summary>
        protected void SaveReportPDF(string fileName, string jsonFile, string template = "template.html")
        {
            string pdfFile = Path.Combine(NotifyManager.sessionPath, $"{fileName}.pdf");
            string htmlFile = Path.Combine(NotifyManager.sessionPath, $"{fileName}.html");
            string reportTemplate = template;
            string reportJsonFile = jsonFile;
            ZALRAZO.Unity.Report.Generate(
                reportTemplate,
                pdfFile, htmlFile, reportJsonFile,
                tempJsonFile: false, 
                previewHtml: previewHTML);
        }

        /////////////////
        // Debug logger
        private static ZALRAZO.Utils.Log.ILogger _logger;
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // Created on first access from whatever ILogging implementation is registered; if
                // none is registered the field stays null, and creation is tried again on the next
                // access.
                if (_logger == null)
                {
                    var factory = Implementator.Get<ILogging>();
                    if (factory != null)
                        _logger = factory.Get("UnityLogger", "ACTIVITY");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, the compiler drops calls to these three methods,
        /// together with the evaluation of their arguments, unless DEBUG_ACTIVITY is defined where
        /// they are called.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        //////////////

        Transform IGameObject.transform => transform;

        /// <summary>
        /// These explicit interface members expose the MonoBehaviour's own transform, gameObject
        /// and enabled through IGameObject.
        /// </summary>
        GameObject IGameObject.gameObject => gameObject;

        bool IGameObject.enabled { get => base.enabled; set => base.enabled = value; }
    }
}
