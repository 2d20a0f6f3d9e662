using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
    /// <summary>
    /// Project-wide values of the activity settings, from the "ActivityConfiguration" asset of the
    /// Resources when there is one, else the defaults below.
    /// </summary>
    public class ActivityConfiguration : ScriptableObject
    {
        public const string RESOURCE_NAME = "ActivityConfiguration";

        /// <summary>
        /// Name given to newly created settings files.
        /// </summary>
        public string settingsFileName = "Nouvelle activité";

        private static ActivityConfiguration _settings;

        public static ActivityConfiguration settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = UnityEngine.Resources.Load<ActivityConfiguration>(RESOURCE_NAME);
                    if (_settings == null)
                    {
                        _settings = CreateInstance<ActivityConfiguration>();
                    }
                }
                return _settings;
            }
        }
    }
}
