using System;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Serialized state of a tablet popup: the name UITopUIs.ShowPopup looks it up by, and whether
    /// its Init has run.
    /// </summary>
    [Serializable]
    public class UIPopupData
    {
        public string name;
        [NonSerialized]
        public bool initDone;
    }
}
