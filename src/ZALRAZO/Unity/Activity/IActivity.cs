/*
 * Defines what an activity exposes: a name, a replaceable settings object, disable/start/stop
 * hooks and saving to a file path. It also defines the settings shape those activities carry and
 * two enumerations. Activity IDs run from 1 to 20, with None at 0 and Demonstration at 255,
 * outside that numbered range. Result lists the outcome states an activity can report.
 */
using UnityEngine;

using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Unity.Activity
{
    /// <summary>
    /// This interface contains all informations or component an activity should have.
    /// </summary>
    public interface IActivity : IGameObject
    {
        string activityName { get; }

        /// <summary>
        /// Has a setter, so the settings can be swapped on a live activity rather than fixed at
        /// construction.
        /// </summary>
        IActivitySettings currentSettings { get; set; }

        /// <summary>
        /// Called when this activity clicked isn't the currentActivity anymore.
        /// </summary>
        void DisableActivity();

        void StartActivity();

        void StopActivity();

        /// <summary>
        /// Takes the target as a string path; how the data is written is left to each
        /// implementation.
        /// </summary>
        void Save(string file);
    }

    /// <summary>
    /// Settings also satisfy IBaseFile, so the same object serves as an activity's configuration
    /// and as a file-backed record.
    /// </summary>
    public interface IActivitySettings : IBaseFile
    {
        string settingsDirections { get; set; }

        bool isDefault { get; set; }

        int userLevel { get; set; }

        bool useTutorial { get; set; }

        ActivitySettingsTime settingsTime { get; set; }
    }

    public enum ID
    {
        None = 0,

        Activity01 = 1,

        Activity02 = 2,

        Activity03 = 3,

        Activity04 = 4,

        Activity05 = 5,

        Activity06 = 6,

        Activity07 = 7,

        Activity08 = 8,

        Activity09 = 9,

        Activity10 = 10,

        Activity11 = 11,

        Activity12 = 12,

        Activity13 = 13,

        Activity14 = 14,

        Activity15 = 15,

        Activity16 = 16,

        Activity17 = 17,

        Activity18 = 18,

        Activity19 = 19,

        Activity20 = 20,

        Demonstration = 255
    }

    public enum Result
    {
        None = 0,

        Intermediate = 1,

        Success = 2,

        Fail = 3,

        Useless = 4,

        Unfulfilled = 5,

        Hidden = 6
    }
}
