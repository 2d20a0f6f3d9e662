using System;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// State of a panel inside a tablet application: whether its Init has run.
    /// </summary>
    [Serializable]
    public class PanelData
    {
        [NonSerialized]
        public bool initDone;
    }
}
