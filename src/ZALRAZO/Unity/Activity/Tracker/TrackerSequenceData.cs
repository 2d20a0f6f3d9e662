/*
 * Collects the timing and outcome of a tracker sequence and writes it to JSON. Each
 * SequenceLevelData holds one level's total time and a StepData per step, built by SetSteps from
 * the steps and their time records paired by index. WriteJSON extends the BaseFile root with the
 * current step, the statistics format versions and the sequence settings type. It then writes
 * every level, and each level writes its steps in list order. Missing values are written as the
 * strings "null" or "none" rather than left out.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class TrackerSequenceData : BaseFile {
        /// <summary>
        /// Format version written into sequenceData; the nested level class has its own.
        /// </summary>
        const int __VERSION = 1;

        public class SequenceLevelData {
            const int __VERSION = 1;
            public int level;
            public bool isMainLevel;
            /// <summary>
            /// Must be set before SetSteps, which divides each step's elapsed time by it.
            /// </summary>
            public float totalTime;

            public List<StepData> stepsData;

            public SequenceLevelData() {
            }

            /// <summary>
            /// stepsTime needs at least as many entries as steps; entry i is paired with step i,
            /// and i is also passed as the step's index. For example, 30 seconds out of a
            /// 120-second total gives a totalTimePercentage of 0.25. A totalTime of 0 makes the
            /// float division give infinity or NaN rather than throw.
            /// </summary>
            public void SetSteps(List<TrackerStep> steps, List<Tracker.StepData> stepsTime) {
                stepsData = new List<StepData>(steps.Count);

                for (int i = 0; i < steps.Count; i++) {
                    StepData stepData = new StepData(steps[i], stepsTime[i], i);
                    stepData.totalTimePercentage = stepsTime[i].elapsedTime / totalTime;
                    stepsData.Add(stepData);
                }
            }

            public JSONNode WriteNode(JSONNode parentNode) {
                JSONNode levelNode = parentNode["level"].AsObject;
                levelNode["version"].AsInt = __VERSION;
                levelNode["level"].AsInt = level;
                levelNode["isMainLevel"].AsBool = isMainLevel;
                levelNode["totalTime"].AsFloat = totalTime;
                // Time is written both as a float and as the string that
                // ActivityManager.GetTimeFromFloat produces.
                levelNode["totalTimeStr"] = ActivityManager.GetTimeFromFloat(totalTime);
                JSONNode levelsNode = levelNode["steps"].AsArray;
                for (int i = 0; i < stepsData.Count; i++) {
                    stepsData[i].WriteNode(levelsNode);
                }

                return levelNode;
            }
        }

        /// <summary>
        /// When null, WriteJSON writes the string "null" for its name, its ID and a currentStepHash
        /// key.
        /// </summary>
        public ZALRAZO.Unity.Activity.Tracker.ITrackerStep currentStep;
        public List<SequenceLevelData> levelData;
        /// <summary>
        /// Supplies currentBaseSettings, which is read when the settings type is written.
        /// </summary>
        TrackerSequenceBase _trackerSequenceBase;

        public TrackerSequenceData(TrackerSequenceBase trackerSequenceBase) {
            _trackerSequenceBase = trackerSequenceBase;
            levelData = new List<SequenceLevelData>();
        }

        public override JSONNode WriteJSON(string fileName) {
            JSONNode rootNode = base.WriteJSON(fileName);

            if (currentStep != null) {
                rootNode["currentStep"] = currentStep.name;
                rootNode["currentStepID"] = currentStep.id;
            }
            else {
                rootNode["currentStep"] = "null";
                rootNode["currentStepID"] = "null";
                rootNode["currentStepHash"] = "null";
            }

            // Records the VERSION constants of the device, tablet and navigation statistics
            // alongside the data.
            rootNode["deviceVERSION"].AsInt = Statistics.DeviceStatistics.VERSION;
            rootNode["tabletVERSION"].AsInt = Statistics.TabletStatistics.VERSION;
            rootNode["navigationVERSION"].AsInt = Statistics.NavigationStatistics.VERSION;

            JSONNode sequenceNode = rootNode["sequenceData"].AsObject;
            sequenceNode["version"].AsInt = __VERSION;

            // The settings class's short type name is written. activitySettingsName is written
            // only as "none" when there are no settings.
            bool hasSettings = _trackerSequenceBase.currentBaseSettings != null;
            sequenceNode["hasSettings"].AsBool = hasSettings;
            if (hasSettings) {
                sequenceNode["activitySettingsType"] = _trackerSequenceBase.currentBaseSettings.GetType().Name;
            }
            else {
                sequenceNode["activitySettingsType"] = "none";
                sequenceNode["activitySettingsName"] = "none";
            }

            JSONNode levelsNode = sequenceNode["levels"].AsArray;
            // Levels are written in levelData order.
            foreach (SequenceLevelData seqLevelData in levelData) {
                seqLevelData.WriteNode(levelsNode["level"].AsObject);
            }

            return rootNode;
        }

        /// <summary>
        /// Snapshot of one step, taken from the step and its time record when built. Value fields
        /// keep the values read at that time, while the event nodes are the same JSONNode objects
        /// the time record holds.
        /// </summary>
        [System.Serializable]
        public class StepData {
            public float stepTime;
            public float totalTimePercentage;
            public string stepID;
            public string stepName;
            public string stepDescription;
            public bool isSkipped;
            public bool isGroup;
            public int groupIndex;
            public bool hasSubStep;
            public string stepType;
            public bool hasSettings;
            public string settingsType;
            public JSONNode navigationEvents;
            public JSONNode tabletEvents;
            public JSONNode deviceEvents;
            public JSONNode settingsData = null;

            public StepData(TrackerStep step, Tracker.StepData timeData, int stepIndex) {
                stepTime = timeData.elapsedTime;
                stepID = step.id;
                stepName = step.name;
                stepDescription = step.directionsData.baseDirections.text;
                isSkipped = step.skipThisStep;
                isGroup = step.isGroup;
                groupIndex = timeData.subGroupIndex;
                hasSubStep = step.subSteps.Length > 0;
                stepType = step.GetType().Name;

                hasSettings = step.stepSettings != null;
                if (hasSettings) {
                    // Per-step settings data comes from the settings component itself, given the
                    // step and its index in the level.
                    settingsData = step.stepSettings.GetLogDataFromStep(step, stepIndex);
                }
                else {
                    settingsData = null;
                }

                // settingsType comes from stepSettingsType, which is checked separately from
                // stepSettings, and is the string "null" when unset.
                if (step.stepSettingsType != null) {
                    settingsType = step.stepSettingsType.Name;
                }
                else {
                    settingsType = "null";
                }

                navigationEvents = timeData.navigationEvents;
                tabletEvents = timeData.tabletEvents;
                deviceEvents = timeData.deviceEvents;
            }

            public void WriteNode(JSONNode parentNode) {
                JSONNode stepNode = parentNode["step"].AsObject;

                // A negative stepTime marks a step that was not completed: -1 gives stepDone
                // false, while 0 or more gives true.
                if (stepTime < 0) {
                    stepNode["stepDone"].AsBool = false;
                }
                else {
                    stepNode["stepDone"].AsBool = true;
                }
                stepNode["stepTime"].AsFloat = stepTime;
                stepNode["stepTimeString"] = ActivityManager.GetTimeFromFloat(stepTime);
                stepNode["stepID"] = stepID;
                stepNode["stepName"] = stepName;
                stepNode["isSkipped"].AsBool = isSkipped;
                stepNode["isGroup"].AsBool = isGroup;
                stepNode["groupIndex"].AsInt = groupIndex;
                stepNode["hasSubStep"].AsBool = hasSubStep;
                stepNode["stepType"] = stepType;

                stepNode["hasSettings"].AsBool = hasSettings;
                stepNode["settingsType"] = settingsType;
                // Present nodes are attached with Add. Missing ones become the string "none", so
                // readers find a string where an object otherwise appears.
                if (settingsData != null) {
                    stepNode.Add("settingsData", settingsData);
                }
                else {
                    stepNode["settingsData"] = "none";
                }

                if (navigationEvents != null) {
                    stepNode.Add("navigationEvents", navigationEvents);
                }
                else {
                    stepNode["navigationEvents"] = "none";
                }

                if (tabletEvents != null) {
                    stepNode.Add("tabletEvents", tabletEvents);
                }
                else {
                    stepNode["tabletEvents"] = "none";
                }

                if (deviceEvents != null) {
                    stepNode.Add("deviceEvents", deviceEvents);
                }
                else {
                    stepNode["deviceEvents"] = "none";
                }
            }
        }
    }
}
