using System;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Serialized state of a tablet application: its display name (title bar, home button,
    /// UITablet.GetApplication by name) and whether its Init has run.
    /// </summary>
    [Serializable]
    public class UIApplicationData
    {
        public string name;
        [NonSerialized]
        public bool initDone;
    }
}
