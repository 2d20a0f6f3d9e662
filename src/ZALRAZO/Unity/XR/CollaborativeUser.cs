/*
 * Drives a second viewpoint on the active user through its own camera, switching between following
 * the user's head, orbiting a follower object, and the user's own navigable and top-down views.
 * Setting view reparents and repositions mainCamera, picks the CollaborativeNavigation type,
 * toggles the User and Collaborative culling layers and broadcasts assist_view_state_change; the
 * follower object survives only while the view is userTPS. Each frame Update derives active from
 * the assigned active user, locks the input buttons while the pointer is over this user's own UI
 * screen, then UpdateView follows or orbits. Screenshot only queues a request that LateUpdate
 * turns into a coroutine rendering mainCamera into renderTexture and writing a PNG. View, filter
 * and ghost settings go to and from JSON through WriteSettings and ReadSettings.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR {
    public sealed partial class CollaborativeUser : UserBase {
        #region ENUMS
        /// <summary>
        /// Selects how the view setter places mainCamera: userFPS and userTPS track the active
        /// user's head or body, the collaborative values set the matching navigation type, and
        /// disabled switches the camera off.
        /// </summary>
        public enum View {
            disabled,
            userFPS,
            userTPS,
            collaborativeFPS,
            collaborativeCAO,
            collaborativeTOP
        }
        #endregion

        #region FIELDS
        /// <summary>
        /// Pour celà que la variable soit accessible dans ClassicUI.cs
        /// </summary>
        [NonSerialized]
        private static CollaborativeUser _instance = null;

        /// <summary>
        /// Version stamped on the settings and app nodes; ReadSettings accepts app versions 1 up to
        /// this value and reads filters and ghost only at 2.
        /// </summary>
        const int JSON_VERSION = 2;
        #endregion

        #region FIELDS (INSPECTOR)
        [Header("References")]
        public ZALRAZO.Unity.XR.UI.UIRoot UI = null;
        /// <summary>
        /// Supplies the orbit angles and distance that UpdateView applies to follower in the
        /// userTPS view.
        /// </summary>
        public FollowSettings followSettings;
        /// <summary>
        /// Pivot the camera is parented to in userTPS; created lazily by the view setter and
        /// destroyed whenever another view is set.
        /// </summary>
        GameObject follower = null;
        public GameObject cameraRig = null;
        /// <summary>
        /// Target texture for TakeScreenShot; its size sets the saved PNG's dimensions.
        /// </summary>
        public RenderTexture renderTexture = null;
        #endregion

        #region FIELDS (CELERITY)
        /// <summary>
        /// Used only in the userFPS view, where UpdateView feeds the active user's head transform
        /// into both filters each frame.
        /// </summary>
        public PositionFilter cameraPositionFilter = new PositionFilter();
        public RotationFilter cameraRotationFilter = new RotationFilter();
        #endregion

        #region FIELDS (CELERITY - PATHS)
        /// <summary>
        /// Set by Screenshot and cleared by LateUpdate, so several requests in one frame start a
        /// single capture.
        /// </summary>
        bool _screenshot = false;
        #endregion

        #region FIELDS
        /// <summary>
        /// Backing field for active; starts false, so OnEnable begins with camera, input and UI
        /// switched off.
        /// </summary>
        bool _active = false;
        string _screenshotFilename = null;
        string _screenshotDirectory = null;
        /// <summary>
        /// Public and serialized, so the inspector value is the initial view; writing the field
        /// directly skips the camera setup that the view setter performs.
        /// </summary>
        public View _view = View.userTPS;
        #endregion

        #region METHODS
        protected override void Awake() {
            base.Awake();

            // Navigation and input come from sibling components; SetActive and the
            // collaborativeNavigation cast rely on them.
            _input = GetComponent<IUserInput>();
            activeNavigation = GetComponent<IUserNavigation>();

            // The last instance to wake becomes the static instance; OnDestroy clears it only if
            // it is still this one.
            _instance = this;
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Pushes the stored state into camera, navigation, input and UI without sending a
            // notification, unlike the active setter.
            SetActive(_active);
        }

        protected override void OnDisable() {
            base.OnDisable();
        }

        protected override void Start() {
            base.Start();

            // Clears both device slots so this user starts without controllers.
            RemoveDevices();
        }

        protected override void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {
            base.OnMessage(sender, message, parameters);
            
            switch (message) {
                case "user_change":
                    // Reacts only to its own status change; a true status re-applies the stored
                    // view through the setter so the camera setup is rebuilt.
                    if (sender == this) {
                        bool b = (bool)parameters[(int)UserChangeParamID.status];
                        if (b) {
                            view = _view;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        // - REMOVE DEVICES --------------------------------------------
        void RemoveDevices() {
            rightDevice = null;
            leftDevice = null;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Pour celà que la variable soit accessible dans ClassicUI.cs
        /// </summary>
        public static CollaborativeUser instance {
            // Null until a CollaborativeUser has run Awake, and again after that instance is
            // destroyed.
            get { return _instance; }
        }

        // - VIEW ------------------------------------------------------
        public View view {
            get { return _view; }
            // Every branch reparents mainCamera; the enabled flag and the navigation lock follow
            // active, except in disabled, where the camera is off and navigation always locked.
            set {
                _view = value;

                switch (_view) {
                    case View.disabled: {
                            RemoveDevices();
                            collaborativeNavigation.type = CollaborativeNavigation.Type.disabled;
                            collaborativeNavigation.locked = true;

                            // Show data inside camera view
                            mainCamera.enabled = false;
                            // Resets the camera to a perspective pose at this user's origin.
                            mainCamera.orthographic = false;
                            mainCamera.transform.parent = transform;
                            mainCamera.transform.localPosition = Vector3.zero;
                            mainCamera.transform.localRotation = Quaternion.identity;

                            RemoveDevices();
                        }
                        break;
                    case View.userFPS: {
                            RemoveDevices();
                            collaborativeNavigation.type = CollaborativeNavigation.Type.disabled;
                            collaborativeNavigation.locked = !active;

                            // Show data inside camera view
                            mainCamera.enabled = active;
                            mainCamera.orthographic = false;
                            mainCamera.transform.parent = transform;
                            // Snaps to the active user's head in world space; UpdateView then
                            // keeps following it through the filters. Needs
                            // NotifyManager.instance.activeUser to be set.
                            mainCamera.transform.position = NotifyManager.instance.activeUser.head.transform.position;
                            mainCamera.transform.rotation = NotifyManager.instance.activeUser.head.transform.rotation;

                            // Shows the User layer and hides Collaborative, the reverse of the
                            // other enabled views.
                            mainCamera.LayerCullingShow("User");
                            mainCamera.LayerCullingHide("Collaborative");
                        }
                        break;
                    case View.userTPS: {
                            RemoveDevices();
                            collaborativeNavigation.type = CollaborativeNavigation.Type.TPS;
                            collaborativeNavigation.locked = !active;

                            // SETUP FOLLOWER
                            mainCamera.enabled = active;
                            mainCamera.orthographic = false;
                            // An existing follower is reused, so re-selecting userTPS keeps the
                            // current orbit; a new one starts at the active user's pose, moved one
                            // unit back along its own forward axis.
                            if (follower == null) {
                                follower = new GameObject("Follower@CollaborativeCamera");
                                // Sharing the active user's parent keeps follower in the same
                                // space as its target.
                                follower.transform.parent = NotifyManager.instance.activeUser.transform.parent;
                                follower.transform.position = NotifyManager.instance.activeUser.transform.position;
                                follower.transform.rotation = NotifyManager.instance.activeUser.transform.rotation;
                                follower.transform.Translate(-Vector3.forward, Space.Self);
                            }
                            // The camera sits at the follower's origin and inherits its
                            // orientation, so UpdateView only needs to move follower.
                            mainCamera.transform.parent = follower.transform;
                            mainCamera.transform.localPosition = Vector3.zero;
                            mainCamera.transform.localRotation = Quaternion.identity;

                            // Show data inside camera view
                            mainCamera.LayerCullingShow("Collaborative");
                            mainCamera.LayerCullingHide("User");
                        }
                        break;
                    case View.collaborativeFPS: {
                            RemoveDevices();
                            collaborativeNavigation.type = CollaborativeNavigation.Type.FPS;
                            collaborativeNavigation.locked = !active;

                            // Show data inside camera view
                            mainCamera.enabled = active;
                            mainCamera.orthographic = false;
                            mainCamera.transform.parent = transform;
                            mainCamera.transform.localPosition = Vector3.zero;
                            mainCamera.transform.localRotation = Quaternion.identity;

                            mainCamera.LayerCullingShow("Collaborative");
                            mainCamera.LayerCullingHide("User");

                            // Handover from an orbit: position comes from follower, yaw goes on
                            // this transform and pitch on the camera. Example: follower euler (20,
                            // 135, 0) under an unrotated parent gives this transform yaw 135 and
                            // the camera pitch 20. This must run before the follower is destroyed
                            // at the end of the setter.
                            if (follower != null) {
                                transform.position = follower.transform.position;
                                transform.eulerAngles = new Vector3(0f, follower.transform.eulerAngles.y, 0f);
                                mainCamera.transform.localEulerAngles = new Vector3(follower.transform.localEulerAngles.x, 0f, 0f);
                            } else {
                                // Without a follower, starts one unit in front of the active
                                // user's head, facing the way the user faces.
                                transform.position = NotifyManager.instance.activeUser.head.transform.position + NotifyManager.instance.activeUser.head.transform.forward;
                                transform.rotation = NotifyManager.instance.activeUser.transform.rotation;
                            }
                        }
                        break;
                    case View.collaborativeCAO: {
                            RemoveDevices();
                            collaborativeNavigation.type = CollaborativeNavigation.Type.CAO;
                            collaborativeNavigation.locked = !active;

                            // Show data inside camera view
                            mainCamera.enabled = active;
                            mainCamera.orthographic = false;
                            mainCamera.transform.parent = transform;
                            mainCamera.transform.localPosition = Vector3.zero;
                            mainCamera.transform.localRotation = Quaternion.identity;

                            mainCamera.LayerCullingShow("Collaborative");
                            mainCamera.LayerCullingHide("User");
                        }
                        break;
                    case View.collaborativeTOP: {
                            RemoveDevices();
                            collaborativeNavigation.type = CollaborativeNavigation.Type.TOP;
                            collaborativeNavigation.locked = !active;

                            // Show data inside camera view
                            mainCamera.enabled = active;
                            mainCamera.transform.parent = transform;

                            // Top-down: orthographic with half-height 15, looking straight down
                            // from farClipPlane above this transform, so points at this user's
                            // height lie at the far clip distance.
                            mainCamera.orthographic = true;
                            mainCamera.orthographicSize = 15f;
                            mainCamera.transform.forward = Vector3.down;
                            mainCamera.transform.localPosition = new Vector3(0f, mainCamera.farClipPlane, 0f);

                            mainCamera.LayerCullingShow("Collaborative");
                            mainCamera.LayerCullingHide("User");
                        }
                        break;
                }

                // Any view but userTPS drops the follower, so the next userTPS builds a fresh one
                // behind the user.
                if (_view != View.userTPS) {
                    Destroy(follower);
                }

                // Listeners get the active flag and new view after every assignment, even when the
                // value is unchanged.
                NotifyManager.SendMessage(this, "assist_view_state_change", this.active, _view);
            }
        }

        // - ACTIVE ----------------------------------------------------
        public bool active {
            get { return _active; }
            set {
                // Only a real change reapplies state and notifies, so the per-frame writes from
                // UpdateActiveState do nothing while the state is stable.
                if (_active != value) {
                    SetActive(value);
                    NotifyManager.SendMessage(this, "assist_view_state_change", _active, _view);
                }
            }
        }

        /// <summary>
        /// Switches camera, UI camera and UI raycaster and the navigation, input and user locks
        /// together from one flag.
        /// </summary>
        void SetActive(bool value) {
            _active = value;
            mainCamera.enabled = _active;

            activeNavigation.locked = !_active;
            input.locked = !_active;
            locked = !_active;

            UI.renderCamera.enabled = _active;
            UI.canvas.graphicRaycaster.enabled = _active;
        }

        void UpdateActiveState() {
            // Without an assigned active user the state is left as is. Classic, Rift and Vive
            // users drive active from their collaborativeView flag, a CaveUser always turns it on,
            // and other types leave it unchanged.
            if (NotifyManager.isActiveUserAssigned) {
                if (NotifyManager.instance.activeUser is ClassicUser) {
                    active = NotifyManager.instance.activeUser.collaborativeView;
                }
                if (NotifyManager.instance.activeUser is CaveUser) {
                    active = true;
                }
                if (NotifyManager.instance.activeUser is RiftUser) {
                    active = NotifyManager.instance.activeUser.collaborativeView;
                }
                if (NotifyManager.instance.activeUser is ViveUser) {
                    active = NotifyManager.instance.activeUser.collaborativeView;
                }
            }
        }
        #endregion

        #region METHODS
        void Update() {
            UpdateActiveState();

            // Inactive users skip pointer handling and camera updates entirely.
            if (active) {
                // GESTION DES CLICK-BUTTON ET DES CLICK SUR L'UI 
                BaseInputModule currentInputModule = EventSystem.current.currentInputModule;
                // Only a WorldInputModule exposes the pointer data used here; with any other
                // module the button locks are left untouched.
                if (currentInputModule is WorldInputModule) {
                    WorldInputModule module = currentInputModule as WorldInputModule;

                    // Object currently hit by the left-mouse pointer.
                    GameObject go = module.GetPointerEventData(PointerInputModule.kMouseLeftId).pointerCurrentRaycast.gameObject;

                    // Nothing under the pointer releases both button locks.
                    if (go == null) {
                        if (input.right.lockedButton) {
                            input.right.lockedButton = false;
                        }

                        if (input.left.lockedButton) {
                            input.left.lockedButton = false;
                        }
                    }

                    if (go) {
                        // SI L'OBJET QU'ON REGARDE APPARTIENT A UN UISCREEN
                        UIScreen screen = go.GetComponentInParent<UIScreen>();
                        // Buttons lock only when the hit object belongs to this user's own
                        // UIScreen; hits on other screens or on plain objects unlock them.
                        bool flag = screen != null && (screen == UI.screen);

                        input.right.lockedButton = flag;
                        input.left.lockedButton = flag;
                    }
                }

                // UPDATE VIEW;
                UpdateView();
            }
        }

        /// <summary>
        /// Per-frame camera motion for the current view; collaborativeFPS, collaborativeCAO,
        /// collaborativeTOP and disabled do nothing here.
        /// </summary>
        void UpdateView() {
            switch (_view) {
                case View.userFPS:
                    // The filters move and turn mainCamera toward the head transform; their active
                    // flags are the ones saved under FPS in the settings.
                    cameraPositionFilter.Update(NotifyManager.instance.activeUser.head.transform, mainCamera.transform);
                    cameraRotationFilter.Update(NotifyManager.instance.activeUser.head.transform, mainCamera.transform);
                    break;
                case View.userTPS: {
                        // Needs both the follower and an active user; otherwise the orbit stays
                        // frozen.
                        if (follower && NotifyManager.instance.activeUser != null) {
                            Transform target = NotifyManager.instance.activeUser.transform;

                            // Angles are reapplied every frame while non-zero, so they act as
                            // degrees per frame until Rotate changes them. Yaw turns about
                            // follower's up axis and pitch about its right axis, both pivoting on
                            // the target.
                            if (followSettings.angleX != 0f) {
                                follower.transform.RotateAround(target.position, follower.transform.up, followSettings.angleX);
                            }

                            if (followSettings.angleY != 0f) {
                                follower.transform.RotateAround(target.position, follower.transform.right, followSettings.angleY);
                            }

                            float distance = followSettings.distance;

                            // Casts a sphere from the target back toward the follower; an obstacle
                            // within the wanted distance shortens it to the hit distance minus
                            // radius. Example: distance 10, radius 0.2, hit 6 away gives 5.8.
                            Ray ray = new Ray(target.position, -follower.transform.forward);
                            RaycastHit raycastHit = new RaycastHit();
                            if (Physics.SphereCast(ray, radius, out raycastHit, distance) &&
                                raycastHit.collider) {
                                distance = Vector3.Distance(target.position, raycastHit.point);
                                distance -= radius;
                            }

                            Debug.DrawRay(ray.origin, ray.direction * distance, Color.blue);

                            // Moves follower along the target-to-follower line by the gap.
                            // Example: follower 7 away with distance 5.8 translates it 1.2 toward
                            // the target.
                            float tempDist = Vector3.Distance(target.position, follower.transform.position);
                            if (tempDist != distance) {
                                Vector3 tempDir = follower.transform.position - target.position;
                                tempDir = tempDir.normalized * (distance - tempDist);
                                follower.transform.Translate(tempDir, Space.World);
                            }

                            // Re-aims after moving so the camera child faces the target.
                            follower.transform.LookAt(target);
                        }
                        break;
                    }
                case View.collaborativeFPS:
                case View.collaborativeCAO:
                    break;
            }
        }

        private void LateUpdate() {
            // Clearing the flag first stops the next LateUpdate from starting the capture again.
            if (_screenshot) {
                _screenshot = false;
                StartCoroutine(TakeScreenShot());
            }
        }

        /// <summary>
        /// Spins this user in place about its own position.
        /// </summary>
        public override void Rotate(Vector3 axis, float angle) {
            transform.RotateAround(transform.position, axis, angle);
        }
        #endregion

        #region METHODS (CELERITY - PATHS)
        // - SCREENSHOT ------------------------------------------------
        public void Screenshot(string directory, string filename) {
            // Only records the request; the capture starts in LateUpdate and the file is written
            // at the end of that frame.
            _screenshot = true;

            _screenshotDirectory = directory;
            _screenshotFilename = filename;
        }

        IEnumerator TakeScreenShot() {
            // Waits until the current frame has finished rendering before the extra render.
            yield return new WaitForEndOfFrame();

            // SAVE VARIABLES
            Rect cameraRect = mainCamera.rect;

            // MODIFY VARIABLES
            mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
            // Full viewport into renderTexture so the whole image is captured whatever the
            // camera's normal rect is.
            mainCamera.targetTexture = renderTexture;


            // CAMERA RENDER
            RenderTexture currentRT = RenderTexture.active;
            // ReadPixels reads from RenderTexture.active, so the camera's target is made active
            // here and the previous one restored afterwards.
            RenderTexture.active = mainCamera.targetTexture;
            mainCamera.Render();

            // GET IMAGE FROM CAMERA RENDER TO FILE
            Texture2D imageOverview = new Texture2D(mainCamera.targetTexture.width, mainCamera.targetTexture.height, TextureFormat.RGBA32, false);
            imageOverview.ReadPixels(new Rect(0, 0, mainCamera.targetTexture.width, mainCamera.targetTexture.height), 0, 0);
            imageOverview.Apply();

            // RESTORE VARIABLES
            RenderTexture.active = currentRT;
            // The camera goes back to rendering on screen with its original viewport.
            mainCamera.targetTexture = null;
            mainCamera.rect = cameraRect;

            // SAVE TO FILE
            byte[] bytes = imageOverview.EncodeToPNG();
            // The .png extension is appended to the name given to Screenshot, and the file lands
            // in the given directory.
            _screenshotFilename = string.Format("{0}.png", _screenshotFilename);
            var outpath = Path.Combine(_screenshotDirectory, _screenshotFilename);
            File.WriteAllBytes(outpath, bytes);
        }
        #endregion

        #region METHODS (GIZMOS)
        protected override void OnDrawGizmos() {
            base.OnDrawGizmos();

            // In play mode, labels this user's position with the right device's object name.
            if (PlayMode.editor.isPlaying) {
                IUserDevice device = GetDevice(Side.Right);
                if (device != null) {
                    GizmosUtils.DrawText(device.gameObject.name, this.transform.position, 24);
                }
            }
        }
        #endregion

        #region METHODS (FEEDBACKS)
        public override void SetControllerVisible(Side side, bool visible) {
            Debug.Log("Not implemented");
        }

        public override void SetRayVisible(Side side, bool visible) {
            Debug.Log("Not implemented");
        }
        #endregion

        #region METHODS (RAYCAST)
        public override Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.Select) {
            // Every side and pass gets the same ray, from the mouse position through mainCamera.
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            return ray;
        }
        #endregion

        #region METHODS (FADE)
        public override void Fade(float duration, Color color) {
            // Reuses or adds the Fade component on the camera object, then runs it with the given
            // colour.
            Fade fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
            fade.fadeColor = color;
            fade.Execute(duration);
        }
        #endregion

        #region PROPERTIES
        public CollaborativeNavigation collaborativeNavigation {
            // Null when the navigation component is not a CollaborativeNavigation.
            get { return activeNavigation as CollaborativeNavigation; }
        }
        #endregion

        #region METHODS
        protected override void OnDestroy() {
            base.OnDestroy();

            // Keeps a newer instance registered if an older one is destroyed later.
            if (_instance == this) {
                _instance = null;
            }
        }
        #endregion

        #region METHODS (FIELDS)
        // - filename
        protected override string defaultFilename {
            get { return "user_collaborative_settings"; }
        }

        // - settings
        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode) {
            // Throws VersionException for nodes newer than JSON_VERSION, which the catch only logs
            // and nothing more is written; otherwise stamps both nodes with JSON_VERSION, then
            // stores view, filter flags and ghost in appNode.
            try {
                    // COMPATIBILITE
                    int jsonVersion = settingsNode["version"].AsInt;
                    if (jsonVersion > JSON_VERSION) {
                        throw new JSON.VersionException(JSON_VERSION, jsonVersion);
                    } else {
                        settingsNode["version"].AsInt = JSON_VERSION;
                    }

                    int jsonVersionApp = appNode["version"].AsInt;
                    if (jsonVersionApp > JSON_VERSION) {
                        throw new JSON.VersionException(JSON_VERSION, jsonVersionApp);
                    } else {
                        appNode["version"].AsInt = JSON_VERSION;
                    }

                    // view
                    appNode["view"] = view.ToString();

                    // filters
                    appNode["FPS"]["positionFilter"].AsBool = cameraPositionFilter.active;
                    appNode["FPS"]["rotationFilter"].AsBool = cameraRotationFilter.active;

                    // ghost
                    appNode["FPS"]["ghost"].AsBool = ghost;
            } catch (Exception ex) {
                Debug.LogException(ex);
            }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode) {
            try {
                {
                    // Missing versions read as 0.
                    int jsonVersion = settingsNode["version"].GetInt(0);
                    if (jsonVersion > 0 && jsonVersion <= JSON_VERSION) {
                        // behaviour
                    }

                    int jsonVersionApp = appNode["version"].GetInt(0);
                    // The view is read from app version 1 on and applied through the full setter;
                    // an unknown name makes Enum.Parse throw, and the catch logs it and skips the
                    // remaining fields.
                    if (jsonVersionApp >= 1 && jsonVersionApp <= JSON_VERSION) {
                        // view
                        view = (View)Enum.Parse(typeof(View), appNode["view"]);
                    }

                    // Filter and ghost flags exist only in version 2 data.
                    if (jsonVersionApp == 2) {
                        // filters
                        cameraPositionFilter.active = appNode["FPS"]["positionFilter"].AsBool;
                        cameraRotationFilter.active = appNode["FPS"]["rotationFilter"].AsBool;

                        // ghost
                        ghost = appNode["FPS"]["ghost"].AsBool;
                    }
                }
            } catch (Exception ex) {
                Debug.LogException(ex);
            }
        }
        #endregion

        #region PROPERTIES (OVERRIDE)
        /// <summary>
        /// Foot point lies height below this transform's position.
        /// </summary>
        public override Vector3 footPosition {
            get {
                Vector3 position = transform.position;
                position.y -= height;
                return position;
            }
        }

        public override Quaternion orientation {
            get {
                // Orientation comes from the camera, which carries the pitch in collaborativeFPS.
                return mainCamera.transform.rotation;
            }
        }

        // - MAIN-CAMERA ---------------------------------------------
        Camera _mainCamera = null;
        public override Camera mainCamera {
            get {
                // Cached on first use from the first active Camera under cameraRig; Unity's
                // overloaded null check also refetches after the cached camera is destroyed.
                if (_mainCamera == null) {
                    _mainCamera = cameraRig.GetComponentInChildren<Camera>(includeInactive: false);
                }

                return _mainCamera;
            }
        }

        // - View Max Distance
        public override float viewMaxDistance {
            get {
                // Also sets how high the top-down camera sits, since selecting collaborativeTOP
                // places it at farClipPlane.
                return mainCamera.farClipPlane;
            }

            set {
                mainCamera.farClipPlane = value;
            }
        }

        // - COLLABORATIVE VIEW --------------------------------------
        public override bool collaborativeView {
            // Always reports false and ignores writes.
            get { return false; }
            set {

            }
        }
        #endregion

        #region METHODS (DATA)
        /// <summary>
        /// Records nothing for replay; LoadData likewise restores nothing.
        /// </summary>
        public override void SaveData(long tick, long subtick) {
        }

        public override void LoadData(long tick, long subtick, float ratio) {
        }
        #endregion

        #region PROPERTIES (CELERITY)
        // - REPLAY DATA ---------------------------------------------
        public override IReplayData replayData {
            // Reads always return null and writes are ignored.
            get { return null; }
            set {

            }
        }
        #endregion
    }
}
