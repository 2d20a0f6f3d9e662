using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// One step of a tracker sequence. The sequence files it under every level it works with
    /// (minLevel..maxLevel), starts it, shows its directions and asks it to evaluate each allowed
    /// message until it passes. A group step holds sub-steps, of which one (groupIndex) is active.
    /// Its checks are done by the step itself or by its settings component (stepSettings).
    /// </summary>
    public abstract class TrackerStep : MonoBehaviour, ITrackerStep
    {
        /// <summary>
        /// Key of the step in the sequence's static IDs: "TypeName, FieldName" of a public static
        /// readonly string of a class implementing ITrackerStaticIDs.
        /// </summary>
        [SerializeField]
        private string _id = string.Empty;

        /// <summary>
        /// Shown and logged name; left empty, the sequence sets it to the settings' type name.
        /// </summary>
        [SerializeField]
        private string _stepName = string.Empty;

        [SerializeField]
        private DirectionsData _directionsData = new DirectionsData() { baseDirections = new RichText(string.Empty) };

        [SerializeField]
        private TrackerStepSettingsBase _stepSettings;

        [SerializeField]
        private int _minLevel = 0;
        [SerializeField]
        private int _maxLevel = 3;

        [SerializeField]
        private bool _isGroup;
        [SerializeField]
        private TrackerStep[] _subSteps = new TrackerStep[0];

        /// <summary>
        /// Steps that stand for each other across levels share the same sibling ID (by one), so a
        /// level change can find the step matching the current one.
        /// </summary>
        [SerializeField]
        private int _siblingID;

        private bool _skipThisStep;
        private bool _buttonsSet;

        public string id { get { return _id; } }

        public new string name { get { return _stepName; } }

        public int currentLevel { get; private set; }

        public Vector3 position { get; set; }

        public DirectionsData directionsData { get { return _directionsData; } }

        public TrackerStepSettingsBase stepSettings { get { return _stepSettings; } set { _stepSettings = value; } }

        public virtual Color editorColor { get { return Color.white; } }

        public virtual Type stepSettingsType { get { return null; } }

        public bool skipThisStep { get { return _skipThisStep; } }

        public bool isGroup { get { return _isGroup; } }

        public TrackerStep[] subSteps { get { return _subSteps; } }

        public int groupIndex { get; private set; }

        public int minLevel { get { return _minLevel; } }

        public int maxLevel { get { return _maxLevel; } }

        public int siblingID { get { return _siblingID; } }

        /// <summary>
        /// Called for every step when the sequence starts: the step and its sub-steps take the
        /// level, their position (from their transform) and initialise their settings.
        /// </summary>
        public virtual void Init(int playerLevel)
        {
            currentLevel = playerLevel;
            position = transform.position;
            groupIndex = 0;

            if (_stepSettings != null)
            {
                _stepSettings.Init();
            }

            if (_isGroup)
            {
                for (int i = 0; i < _subSteps.Length; i++)
                {
                    _subSteps[i].Init(playerLevel);
                }
            }
        }

        /// <summary>
        /// The step becomes the current one. A group activates its first sub-step working with the
        /// level. The buttons named by the directions (&lt;input=...&gt;) are made to blink on the
        /// controllers until the step ends.
        /// </summary>
        public virtual void StartStep(int playerLevel)
        {
            currentLevel = playerLevel;

            TrackerStep active = this;
            if (_isGroup && _subSteps.Length > 0)
            {
                groupIndex = 0;
                for (int i = 0; i < _subSteps.Length; i++)
                {
                    if (_subSteps[i].isWorkingWithThisLevel(playerLevel))
                    {
                        groupIndex = i;
                        break;
                    }
                }
                active = _subSteps[groupIndex];
                active.currentLevel = playerLevel;
                active.position = active.transform.position;
            }

            RichText directions = active.directionsData.baseDirections;
            if (directions != null)
            {
                directions.Refresh();

                ControllerData controllerData = ControllerDataInstances.instance.activeControllerData;
                if (controllerData != null && directions.inputs != null && directions.inputs.Count > 0)
                {
                    controllerData.SetButtons(new List<ButtonID>(directions.inputs));
                    _buttonsSet = true;
                }
            }
        }

        public abstract bool Evaluate(MonoBehaviour sender, string message, params object[] parameters);

        /// <summary>
        /// The step has passed (or the sequence moves on): the blinking buttons stop.
        /// </summary>
        public virtual void EndStep()
        {
            if (_buttonsSet)
            {
                _buttonsSet = false;
                ControllerData controllerData = ControllerDataInstances.instance.activeControllerData;
                if (controllerData != null && controllerData.buttonCount > 0)
                {
                    controllerData.ClearButtons();
                }
            }
        }

        /// <summary>
        /// Shows the directions of the step (of the active sub-step for a group): the text in the
        /// tablet message box, typed out, and the panel in the scene, placed by the settings or
        /// above the step position. Returns true while the text is being typed: the message box
        /// then raises OnTextDisplayed.
        /// </summary>
        public bool ShowDirections(bool show)
        {
            if (!show)
            {
                UIDirections.Hide();
                return false;
            }

            TrackerStep active = activeStep;
            DirectionsData data = active.directionsData;
            if (data == null || !data.showDirections || data.baseDirections == null)
            {
                return false;
            }

            bool textDisplaying = false;
            if (ActivityManager.instance != null && ActivityManager.instance.messageBox != null)
            {
                ActivityManager.instance.messageBox.ShowNotificationMessageBox(data.baseDirections.text, active.name, true, null, true, MessageBoxButtons.None);
                textDisplaying = true;
            }

            ShowPanel(active);

            return textDisplaying;
        }

        /// <summary>
        /// Places the directions panel again (the tablet was locked or unlocked), without typing
        /// the text again.
        /// </summary>
        public void ForceUpdateDirections()
        {
            TrackerStep active = activeStep;
            if (active.directionsData != null && active.directionsData.showDirections && active.directionsData.baseDirections != null)
            {
                ShowPanel(active);
            }
        }

        private TrackerStep activeStep
        {
            get
            {
                if (_isGroup && _subSteps.Length > groupIndex)
                {
                    return _subSteps[groupIndex];
                }
                return this;
            }
        }

        private static void ShowPanel(TrackerStep active)
        {
            if (active.stepSettings != null)
            {
                active.stepSettings.ShowDirections(active.directionsData);
            }
            else
            {
                active.directionsData.ShowDirections(null, null, active.position + Vector3.up * 1.8f);
            }
        }

        /// <summary>
        /// Marks the step to be passed over by the sequence.
        /// </summary>
        public void SkipThisStep()
        {
            _skipThisStep = true;
        }

        public bool isWorkingWithThisLevel(int level)
        {
            return level >= _minLevel && level <= _maxLevel;
        }

        /// <summary>
        /// A point on the user's floor level below the given position, moved by offset towards the
        /// user, where the navigation mark leads.
        /// </summary>
        public static Vector3 GetNavigationFootOffset(Vector3 position, float offset = 0.5f)
        {
            IUser user = NotifyManager.instance != null ? NotifyManager.instance.activeUser : null;
            if (user == null)
            {
                return position;
            }

            Vector3 foot = user.footPosition;
            Vector3 result = new Vector3(position.x, foot.y, position.z);
            Vector3 toUser = foot - result;
            toUser.y = 0;

            // Never moves past the user.
            float distance = Mathf.Min(offset, toUser.magnitude);
            if (distance > 0)
            {
                result += toUser.normalized * distance;
            }

            return result;
        }

        /// <summary>
        /// The navigation point of the object nearest to the user's feet; the feet themselves when
        /// there is none.
        /// </summary>
        public static Vector3 GetClosestObjectPosition(Component[] objects)
        {
            IUser user = NotifyManager.instance != null ? NotifyManager.instance.activeUser : null;
            Vector3 foot = user != null ? user.footPosition : Vector3.zero;

            Component closest = null;
            float closestDistance = float.MaxValue;
            if (objects != null)
            {
                for (int i = 0; i < objects.Length; i++)
                {
                    if (objects[i] == null)
                    {
                        continue;
                    }

                    float distance = Vector3.Distance(foot, objects[i].transform.position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closest = objects[i];
                    }
                }
            }

            if (closest == null)
            {
                return foot;
            }

            return GetNavigationFootOffset(closest.transform.position);
        }
    }
}
