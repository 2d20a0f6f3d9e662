/*
 * Adapts the headset user for a headset driven through an ISteamVR_Wrapper component on the same
 * object. Awake stores this object as the static instance and fetches the wrapper. Start lifts the
 * object to the height value, offsets cameraRig the opposite way and subscribes to replay state
 * changes, which OnDestroy removes. When a replay starts, the SteamVR_TrackedObject components on
 * the camera and both controllers are disabled so their transforms stop following the live
 * devices.
 */
using System;
using DG.Tweening;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using UnityEngine;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    public sealed class ViveUser : HeadsetUser
    {
        [NonSerialized]
        static ViveUser _instance;

        ISteamVR_Wrapper steamVR;

        public static ViveUser instance
        {
            get
            {
                return _instance;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            _instance = this;

            steamVR = GetComponent<ISteamVR_Wrapper>();
        }

        protected override void Start()
        {
            base.Start();

            // For a height of 1.7 this object sits at local y 1.7 and the rig at local y -1.7.
            this.transform.localPosition = new Vector3(transform.localPosition.x, height, transform.localPosition.z);
            cameraRig.transform.localPosition = new Vector3(0, -height, 0);

            ReplayManager.instance.OnStateChange += ReplayStateChange;
        }

        protected override void OnDestroy()
        {
            // Checked first so unsubscribing never touches the manager when none exists.
            if (ReplayManager.isInstantiated)
            {
                ReplayManager.instance.OnStateChange -= ReplayStateChange;
            }

            base.OnDestroy();
        }

        void ReplayStateChange(ReplayManager.State state)
        {
            // Only the Replaying state is handled; other states do not re-enable tracking.
            if (state == ReplayManager.State.Replaying)
            {
                (camera.GetComponent("SteamVR_TrackedObject") as MonoBehaviour).enabled = false;
                (left.trackedController.GetComponent("SteamVR_TrackedObject") as MonoBehaviour).enabled = false;
                (right.trackedController.GetComponent("SteamVR_TrackedObject") as MonoBehaviour).enabled = false;
            }
        }

        /// <summary>
        /// Returns true unconditionally, with no check.
        /// </summary>
        public override bool CheckLicense()
        {
            return true;
        }

        protected override string defaultFilename { get { return "user_vive_settings"; } }

        /// <summary>
        /// The try block is empty, so nothing is written; ReadSettings below is the same.
        /// </summary>
        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {

            }
            catch (Exception err)
            {
                Debug.LogException(err);
            }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {

            }
            catch (Exception err)
            {
                Debug.LogException(err);
            }
        }

        public override void Fade(float duration, Color color)
        {
            // The wrapper takes color before duration, so the arguments are reordered here.
            steamVR.Fade(color, duration, false);
        }
    }
}
