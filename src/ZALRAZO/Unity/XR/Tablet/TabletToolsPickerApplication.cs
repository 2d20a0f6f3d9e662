/*
 * Lists pickable tools on the tablet and lets the user grab one with the hand not holding the
 * tablet. Init gathers ToolPickerElement components, moves flagged devices under a far-off holder
 * object, wires each button to OnClickButton, and subscribes to NotifyManager messages. A click
 * snapshots the device's transform before grabbing it, and a later "release" message restores that
 * snapshot. ShowApplication and Update keep each element's active flag matched to its targetActive
 * value.
 */
#pragma warning disable 649
using UnityEngine;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletToolsPickerApplication : UIApplication
    {
        #region Settings
        [Required]
        public Transform content;
        [Optional]
        public Transform outsideContent;
        #endregion
        #region Internal data
        /// <summary>
        /// Holder created in Init. Devices with changeDeviceParent sit here with a reset local pose
        /// while not held.
        /// </summary>
        private Transform _devicesParent;
        private ToolPickerElement[] _elements;
        /// <summary>
        /// -1 means no device is held; OnClickButton sets it and a release message clears it.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Transform of the device taken just before the latest grab, restored on release.
        /// </summary>
        private TransformData _selectedDeviceTransformData;
        private UITopUIs _uiTopUIs;
        #endregion

        #region Init
        /// <summary>
        /// Runs its body once. It returns false when content has no ToolPickerElement; in that case
        /// no holder is made and no message handler is added, but PostInit still runs.
        /// </summary>
        public override bool Init(UITablet uiTablet)
        {
            bool result = true;
            if (!_data.initDone)
            {
                _uiTopUIs = uiTablet.topUIs;
                // Tools kept outside content are pulled into it first, so the search and index
                // wiring below include them.
                if (outsideContent != null)
                {
                    ToolPickerElement[] outsideTools = outsideContent.GetComponentsInChildren<ToolPickerElement>(true);
                    for (int i = 0; i < outsideTools.Length; i++)
                    {
                        GhostTabletCanvas.ParentAndResetPosition(outsideTools[i].transform, content);
                    }
                }
                _elements = content.GetComponentsInChildren<ToolPickerElement>(true);
                if (_elements.Length == 0)
                    result = false;
                else
                {
                    _devicesParent = new GameObject("__DYNAMIC_TABLET_DEVICES").transform;
                    // -Vector3.one * 50 places the holder at (-50,-50,-50).
                    _devicesParent.position = -Vector3.one * 50;
                    for (int i = 0; i < _elements.Length; i++)
                    {
                        // A per-pass copy is needed: a lambda capturing i would share the single
                        // loop variable, and every button would report its final value.
                        int currentIndex = i;
                        // The i-th direct child of content is taken as the button of the i-th
                        // element that GetComponentsInChildren returned, so the hierarchy must
                        // keep those orders aligned.
                        var button = content.GetChild(i).gameObject;
                        button.GetComponent<Button>().onClick.AddListener(() => OnClickButton(currentIndex));
                        _elements[i].Init(_uiTopUIs);
                        if (!_elements[i].targetActive)
                            _elements[i].gameObject.SetActive(false);
                        else
                        {
                            if (_elements[i].changeDeviceParent)
                            {
                                _elements[i].device.transform.SetParent(_devicesParent);
                                _elements[i].device.transform.localPosition = Vector3.zero;
                                _elements[i].device.transform.localScale = Vector3.one;
                                _elements[i].device.transform.localRotation = Quaternion.identity;
                            }
                        }
                        string highlightText = _elements[i].highlightText;
                    }
                    // Removed again in OnDestroy.
                    NotifyManager.instance.OnMessage += OnMessage;
                }

                PostInit(uiTablet);
            }
            return result;
        }

        void OnDestroy()
        {
            // Unsubscribes only during play and while the manager still exists; otherwise the call
            // is skipped.
            if (PlayMode.application.isPlaying && NotifyManager.isInstantiated && (bool)NotifyManager.instance)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }
        #endregion

        #region Application
        /// <summary>
        /// Each time the app is shown, flagged devices go back under the holder with a reset local
        /// pose, wherever they were moved since Init.
        /// </summary>
        public override bool ShowApplication()
        {
            for (int i = 0; i < _elements.Length; i++)
            {
                if (!_elements[i].targetActive)
                    _elements[i].gameObject.SetActive(false);
                else
                {
                    _elements[i].gameObject.SetActive(true);
                    if (_elements[i].changeDeviceParent)
                    {
                        _elements[i].device.transform.SetParent(_devicesParent);
                        _elements[i].device.transform.localPosition = Vector3.zero;
                        _elements[i].device.transform.localScale = Vector3.one;
                        _elements[i].device.transform.localRotation = Quaternion.identity;
                    }
                }
            }
            // A second pass sets every element's active state from targetActive.
            for (int i = 0; i < _elements.Length; i++)
            {
                _elements[i].gameObject.SetActive(_elements[i].targetActive);
            }
            return base.ShowApplication();
        }

        public void Update()
        {
            // Each frame while visible, active flags follow targetActive, so tools switched
            // elsewhere appear or vanish without reopening the app.
            if (gameObject.activeInHierarchy)
            {
                for (int i = 0; i < _elements.Length; i++)
                {
                    _elements[i].gameObject.SetActive(_elements[i].targetActive);
                }
            }
        }
        #endregion

        #region Network
        /// <summary>
        /// Returns the hand opposite the tablet: the left device if the right one is a
        /// DeviceTablet, otherwise the right device, including when neither hand holds the tablet.
        /// </summary>
        IUserDevice GetUserDevice()
        {
            // get opposite device to the tablet one
            if (NotifyManager.instance.activeUser.rightDevice is DeviceTablet)
                return NotifyManager.instance.activeUser.leftDevice;
            return NotifyManager.instance.activeUser.rightDevice;
        }
        #endregion

        #region Message
        /// <summary>
        /// Only "release" is handled. With nothing selected it does nothing; otherwise the snapshot
        /// is restored and the selection cleared.
        /// </summary>
        void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "release")
            {
                if (_selectedIndex != -1)
                {
                    _selectedDeviceTransformData.Restore();
                    _selectedIndex = -1;
                }
            }
        }
        #endregion

        #region Events handler
        void OnClickButton(int index)
        {
            // The snapshot is taken before GrabDevice so release can put the device back; only the
            // latest click's snapshot is kept.
            _selectedDeviceTransformData = new TransformData(_elements[index].device.transform);
            _elements[index].GrabDevice(GetUserDevice());
            _selectedIndex = index;
        }
        #endregion
    }
}
#pragma warning restore 649
