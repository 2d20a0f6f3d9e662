/*
 * Headset user for the Rift that registers itself as the static instance on Awake and ties its
 * lifetime to the replay manager's state-change event. It saves and restores the player's height
 * and the tracking ground origin through two JSON nodes, each tagged with JSON_VERSION. Any error
 * while saving or loading is logged rather than thrown. Fades are done by a Fade component on the
 * main camera.
 */
using ZALRAZO.Unity;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public sealed class RiftUser : HeadsetUser
    {
        [System.NonSerialized] static RiftUser _instance;
		
        public static RiftUser instance
        {
            get
            {
                return _instance;
            }
        }
		
        protected override void Awake()
        {
            base.Awake();
            // Each Awake overwrites the static, so the most recently awakened instance wins, and
            // the property returns null before any Awake.
            _instance = this;
        }
		
        protected override void Start()
        {
            base.Start();
			
            ReplayManager.instance.OnStateChange += ReplayStateChange;

        }

        protected override void OnDestroy()
        {
            // Removes the handler added in Start so the replay manager does not keep calling a
            // destroyed user.
            ReplayManager.instance.OnStateChange -= ReplayStateChange;

            base.OnDestroy();
        }
		
        void ReplayStateChange(ReplayManager.State state)
        {

        }
		
        public override bool CheckLicense()
        {
            return true;
        }
		
        // Settings

        const int JSON_VERSION = 1;

        protected override string defaultFilename
        {
            get
            {
                return "user_rift_settings";
            }
        }

        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                // A node written by a newer version is not overwritten: with version 2 the
                // exception stops the method before anything is written, and the catch only logs
                // it.
                if (settingsNode["version"].AsInt > JSON_VERSION)
                {
                    throw new JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
                }
			
                settingsNode["version"].AsInt = JSON_VERSION;
                settingsNode["height"].AsFloat = playerSettings.height;
				
                if (appNode["version"].AsInt > JSON_VERSION)
                {
                    throw new JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
                }
				
                appNode["version"].AsInt = JSON_VERSION;
                appNode["groundOrigin"] = trackingSettings.groundOrigin.ToString();
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                // A missing version reads as 0 and is skipped, as is anything above JSON_VERSION,
                // so the current values stay.
                int version = settingsNode["version"].GetInt(0);

                if (version > 0 && version <= JSON_VERSION)
                {
                    playerSettings.height = settingsNode["height"].AsFloat;
                }
				
                int v = appNode["version"].GetInt(0);
				
                if (v > 0 && v <= JSON_VERSION)
                {
                    // An unknown name makes Enum.Parse throw, which is logged; the height read
                    // above is kept.
                    trackingSettings.groundOrigin = (GroundOrigin)System.Enum.Parse(typeof(GroundOrigin), (string)appNode["groundOrigin"]);
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void Fade(float duration, Color color)
        {
            Fade fadeScript = mainCamera.gameObject.GetComponentOrAdd<Fade>();
            // The colour is set before Execute so this fade uses it.
            fadeScript.fadeColor = color;
            fadeScript.Execute(duration);
        }
    }
}
