/*
 * Builds a set of stereo wall views (front, left, right, floor and cap) from a layout preset or
 * from saved settings, and keeps the chosen layout in a JSON file in the user's application data
 * folder. Awake loads the saved type with LoadType, or falls back to CaveCollaborative. Create
 * then fills caveSettings, makes one StereoRendering per wall through CreateView, places each
 * screen pivot around the rig, and gives each view a vertical strip of the output as its viewport
 * rect. SaveType writes the file that a later LoadType reads. The stereo setter pushes its value
 * to the views, and the eyeSeparation setter clamps its value.
 */
using ZALRAZO.Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR.Stereo {
    using Environment = System.Environment;
    [AddComponentMenu("ZALRAZO/XR/Stereo/MultiFacer")]
    public class MultiFacer : MonoBehaviour {

        /// <summary>
        /// Layout presets that Create turns into settings. CaveCustom takes every value from the
        /// settings passed in, and the enum name is what SaveType writes and LoadType parses back.
        /// </summary>
        public enum Type {
            CaveBasic,
            CaveCollaborative,
            CaveCollaborativeType0,
            CaveCapCollaborative,
            CaveCapCollaborativeType0,
            CaveCustom
        }

        #region Fields

        /// <summary>
        /// The same object Create assigns to caveSettings; it is read through activeSettings and by
        /// ExtractCollaborativeScreenSettings.
        /// </summary>
        private CaveSettings _activeSettings; 

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so with several instances the latest Awake wins
        /// until any one of them is destroyed.
        /// </summary>
        [NonSerialized]
        private static MultiFacer _instance;

        /// <summary>
        /// Backing field of stereo; inspector edits made while playing reach the views through
        /// OnValidate.
        /// </summary>
        public bool _stereo = true;
        
        public Material material;

        public GameObject projectionScreenRig;
        public GameObject cameraRig;
        public GameObject prefabs;

        /// <summary>
        /// Filled by CreateView in creation order, front first; searched by GetView and updated by
        /// the stereo setter.
        /// </summary>
        [HideInInspector]
        public List<StereoRendering> views = new List<StereoRendering>();

        /// <summary>
        /// The inspector slider is bounded by the same constants that the eyeSeparation setter
        /// clamps to.
        /// </summary>
        [Range(min: MIN_EYE_SEP, max: MAX_EYE_SEP)]
        public float _eyeSeparation = 0.064f;
        private const float MIN_EYE_SEP = 0.055f;
        private const float MAX_EYE_SEP = 0.075f;

        [NonSerialized]
        public CaveSettings caveSettings;
        private StereoRendering _mainStereoRendering;

        /// <summary>
        /// Format version that SaveType writes; SaveType refuses to overwrite a file carrying a
        /// higher version.
        /// </summary>
        private const int JSON_VERSION = 4;

        #endregion

        #region Types

        /// <summary>
        /// Layout sizes and column placement. Create makes the front wall width by height, the side
        /// walls depth by height, the floor width by depth and the cap width by capHeight.
        /// </summary>
        [Serializable]
        public class CaveSettings {

            /// <summary>
            /// Number of output columns skipped before the first wall; each view's rect x is
            /// (column - 1 + offset) / displayCount.
            /// </summary>
            public int offset = 0;

            public float width = 2.5f;
            public float height = 2.0f;
            public float depth = 2.0f;

            /// <summary>
            /// Total output columns, including the collaborative one when collaborativePosition is
            /// above zero; it is also the divisor for every rect width.
            /// </summary>
            public int displayCount = 5;
            public int collaborativePosition = 5; // 0 = none
            
            /// <summary>
            /// capAngle is added to 270 degrees for the cap's X rotation; capHeight is the cap
            /// screen's height.
            /// </summary>
            public float capAngle = 45f;
            public float capHeight = 0.5f;
        }

        #endregion

        #region Properties
        public CaveSettings activeSettings {
            get { return _activeSettings; }
        }
        
        public static MultiFacer instance {
            get { return _instance; }
        }

        public bool stereo {
            get { return _stereo; }

            // Pushes the new value to every view already in views.
            set {
                _stereo = value;
                foreach(var view in views) {
                    view.stereo = _stereo;
                }
            }
        }

        /// <summary>
        /// Returns the first view whose name contains name, ignoring case, or null when none does;
        /// "front" matches the view named "Front", an empty name matches the first view, and a null
        /// name throws on ToLower.
        /// </summary>
        public StereoRendering GetView(string name) {
            StereoRendering temp = null;
            foreach(var view in views) {
                if (view.name.ToLower().Contains(name.ToLower())){
                    temp = view;
                    break;
                }
            }
            return temp;
        }

        public float eyeSeparation {
            get { return _eyeSeparation; }

            // Clamps into the MIN_EYE_SEP to MAX_EYE_SEP range, so 0.08 is stored as 0.075 and
            // 0.05 as 0.055.
            set {
                if(value < MIN_EYE_SEP) {
                    value = MIN_EYE_SEP;
                }else if(value > MAX_EYE_SEP) {
                    value = MAX_EYE_SEP;
                }
                _eyeSeparation = value;
            }
        }

        #endregion Properties

        #region Monobehaviour

        /// <summary>
        /// Runs when the component is added or reset in the editor, so the rig references are
        /// filled in right away.
        /// </summary>
        void Reset() {
            Prepare();
        }

        /// <summary>
        /// Fills cameraRig and projectionScreenRig from direct children named CameraRig and
        /// ProjectionScreenRig, but only while they are empty, so references set by hand are kept.
        /// </summary>
        void Prepare() {  
            if(!cameraRig && transform.Find("CameraRig")) {
                cameraRig = transform.Find("CameraRig").gameObject;
            }

            if(!projectionScreenRig && transform.Find("ProjectionScreenRig")) {
                projectionScreenRig = transform.Find("ProjectionScreenRig").gameObject;
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Builds the ApplicationData folder path plus /ZALRAZO/XR/multifacer.json and creates the
        /// folder on every call, so a following write has a folder to go into.
        /// </summary>
        static string GetDataFilePath() {
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            directory += "/ZALRAZO/XR";
            Directory.CreateDirectory(directory);
            string path = directory + "/multifacer.json";

            return path;
        }

        /// <summary>
        /// Replaces caveSettings with the preset for type, or with custom for CaveCustom, then
        /// creates and lays out the views. Cap presets take only capAngle and capHeight from
        /// custom. Views are appended to views without clearing it, so every call adds a new set.
        /// </summary>
        void Create(Type type, CaveSettings custom = null) {

            caveSettings = new CaveSettings();
            switch(type) {
                case Type.CaveBasic:
                    caveSettings.width = 2.5f;
                    caveSettings.height = 2f;
                    caveSettings.depth = 2f;
                    caveSettings.offset = 0;
                    caveSettings.displayCount = 4;
                    
                    // Zero means no collaborative column, so all four columns hold walls.
                    caveSettings.collaborativePosition = 0;
                    
                    break;

                case Type.CaveCollaborative:
                    caveSettings.width = 2.5f;
                    caveSettings.height = 2f;
                    caveSettings.depth = 2f;
                    // With offset 1 the walls start at the second of five columns, which leaves
                    // the first column for collaborativePosition 1.
                    caveSettings.offset = 1;
                    caveSettings.displayCount = 5;
                    
                    caveSettings.collaborativePosition = 1;
                    
                    break;

                case Type.CaveCollaborativeType0:
                    caveSettings.width = 2.5f;
                    caveSettings.height = 2f;
                    caveSettings.depth = 2f;
                    caveSettings.offset = 0;
                    caveSettings.displayCount = 5;
                    
                    // Here the walls fill columns 1 to 4, and the fifth column is the
                    // collaborative one.
                    caveSettings.collaborativePosition = 5;
                    break;

                case Type.CaveCapCollaborative:
                    caveSettings.width = 2.5f;
                    caveSettings.height = 2.1f;
                    caveSettings.depth = 2f;
                    caveSettings.offset = 1;
                    caveSettings.displayCount = 6;
                    
                    caveSettings.collaborativePosition = 1;
                    
                    caveSettings.capAngle = 29f;
                    caveSettings.capHeight = 0.86f;
                    if(custom != null) {
                        caveSettings.capAngle = custom.capAngle;
                        caveSettings.capHeight = custom.capHeight;
                    }
                    break;

                case Type.CaveCapCollaborativeType0:
                    caveSettings.width = 2.5f;
                    caveSettings.height = 2.1f;
                    caveSettings.depth = 2f;
                    caveSettings.offset = 0;
                    caveSettings.displayCount = 6;
                    
                    caveSettings.collaborativePosition = 6;

                    caveSettings.capAngle = 29f;
                    caveSettings.capHeight = 0.86f;
                    if(custom != null) {
                        caveSettings.capAngle = custom.capAngle;
                        caveSettings.capHeight = custom.capHeight;
                    }
                    break;

                case Type.CaveCustom:
                    // Uses custom as it is, so activeSettings is that same object.
                    caveSettings = custom;
                    break;
            }
            _activeSettings = caveSettings;
            StereoRendering front = null;

            StereoRendering left = null;
            StereoRendering right = null;

            StereoRendering floor = null;

            StereoRendering cap = null;

            // Wall count: the collaborative column holds no wall, so CaveCollaborative's 5 columns
            // give 4 walls.
            int displayCount = caveSettings.displayCount;
            if (caveSettings.collaborativePosition > 0) {
                displayCount -= 1;
            }

            // Front is made first in every layout, so it becomes _mainStereoRendering and supplies
            // mainCamera.
            front   = CreateView(name: "Front",   type: StereoRendering.Type.Front, screenWidth: caveSettings.width, screenHeight: caveSettings.height);
            
            // Three or more walls add left and right, two or more add the floor, and five or more
            // add the cap; with 4 walls, for example, front, left, right and floor are made.
            if(displayCount >= 3) {
                left    = CreateView(name: "Left",    type: StereoRendering.Type.Left,  screenWidth: caveSettings.depth, screenHeight: caveSettings.height);
                right   = CreateView(name: "Right",   type: StereoRendering.Type.Right, screenWidth: caveSettings.depth, screenHeight: caveSettings.height);
            }
            if(displayCount >= 2) {
                floor   = CreateView(name: "Bottom",  type: StereoRendering.Type.Bottom,screenWidth: caveSettings.width, screenHeight: caveSettings.depth);
            }
            if(displayCount >= 5) {
                cap     = CreateView(name: "Cap",     type: StereoRendering.Type.Cap,   screenWidth: caveSettings.width, screenHeight: caveSettings.capHeight);
            }
            
            // Position screens
            if(front) {
                // The front pivot faces the rig's forward and sits depth/2 ahead of it; its target
                // is raised by height/2, which is 1 for a height of 2.
                front.screen.pivot.transform.rotation = Quaternion.LookRotation(forward: transform.forward, upwards: transform.up);
                front.screen.pivot.target.SetLocalPositionY(caveSettings.height/2f);
                front.screen.pivot.transform.SetLocalPositionZ(caveSettings.depth/2f);
            }

            if(left) {
                // Side walls face outward along the rig's negative or positive right and sit at
                // minus or plus width/2, for example x = -1.25 for a width of 2.5.
                left.screen.pivot.transform.rotation = Quaternion.LookRotation(forward: -transform.right, upwards: transform.up);
                left.screen.pivot.target.SetLocalPositionY(caveSettings.height/2f);
                left.screen.pivot.transform.SetLocalPositionX(-caveSettings.width/2f);
            }

            if(right) {
                right.screen.pivot.transform.rotation = Quaternion.LookRotation(forward: transform.right, upwards: transform.up);
                right.screen.pivot.target.SetLocalPositionY(caveSettings.height/2f);
                right.screen.pivot.transform.SetLocalPositionX(caveSettings.width/2f);
            }

            if(floor) {
                // The floor faces down, with its up along the rig's forward, and its view is
                // marked inverted.
                floor.screen.pivot.transform.rotation = Quaternion.LookRotation(forward: -transform.up, upwards: transform.forward);
                floor.screen.transform.Translate(0, 0, 0, Space.Self);
                floor.invert = true;
            }

            if(cap) {
                // The cap pivot sits on the top edge of the front wall (y = height, z = depth/2).
                // An X angle of 270 points its forward straight up, and capAngle tips it toward
                // +z, so 29 gives 299 degrees, which is 29 degrees off vertical.
                cap.screen.pivot.target.SetLocalPositionY(cap.screen.height/2f);
                cap.screen.pivot.transform.SetLocalPositionY(caveSettings.height);
                cap.screen.pivot.transform.SetLocalPositionZ(caveSettings.depth/2f);
                cap.screen.pivot.transform.localRotation = Quaternion.Euler(270f + caveSettings.capAngle, 0f, 0f);
            }

            // 1-based column numbers for front, left, right, floor and cap; any column not set
            // below stays at caveSettings.displayCount, the last column.
            int col1 = caveSettings.displayCount;
            int col2 = caveSettings.displayCount;
            int col3 = caveSettings.displayCount;
            int col4 = caveSettings.displayCount;
            int col5 = caveSettings.displayCount;

            if(displayCount == 1) {
                col1 = 1;
            } else if(displayCount == 2 || displayCount == 3) {
                col1 = 1;
                col4 = 2;
            } else if(displayCount == 4) {
                col2 = 1;
                col1 = 2;
                col3 = 3;
                col4 = 4;
            } else if(displayCount == 5) {
                col2 = 1;
                col1 = 2;
                col3 = 3;
                col4 = 4;
                col5 = 5;
            }

            if(left) {
                int n = col2;
                Rect rect = left.rect;
                // For CaveCollaborative (offset 1, five columns), left at column 1 gives x = (1 -
                // 1 + 1) / 5 = 0.2, then front 0.4, right 0.6 and floor 0.8, which leaves 0 to 0.2
                // for the collaborative column.
                rect.x = (n - 1 + caveSettings.offset) * (1f / caveSettings.displayCount);
                rect.width = 1f / caveSettings.displayCount;
                rect.height = 1f;
                left.rect = rect;
                left.screen.Hide();
            }

            if(front) {
                int n = col1;
                Rect rect = front.rect;
                rect.x = (n - 1 + caveSettings.offset) * (1f / caveSettings.displayCount);
                rect.width = 1f / caveSettings.displayCount;
                rect.height = 1f;
                front.rect = rect;
                front.screen.Hide();
            }

            if(right) {
                int n = col3;
                Rect rect = right.rect;
                rect.x = (n - 1 + caveSettings.offset) * (1f / caveSettings.displayCount);
                rect.width = 1f / caveSettings.displayCount;
                rect.height = 1f;
                right.rect = rect;
                right.screen.Hide();
            }

            if(floor) {
                int n = col4;
                Rect rect = floor.rect;
                rect.x = (n - 1 + caveSettings.offset) * (1f / caveSettings.displayCount);
                rect.width = 1f / caveSettings.displayCount;
                rect.height = 1f;
                floor.rect = rect;
                floor.screen.Hide();
            }

            if(cap) {
                int n = col5;
                Rect rect = cap.rect;
                // For CaveCapCollaborative the cap gets x = (5 - 1 + 1) / 6, about 0.833, the last
                // of six columns.
                rect.x = (n - 1 + caveSettings.offset) * (1f / caveSettings.displayCount);
                rect.width = 1f / caveSettings.displayCount;
                rect.height = 1f;
                cap.rect = rect;
                cap.screen.Hide();
            }
        }

        /// <summary>
        /// Describes the collaborative screen as a cell in a one-row grid: the column count is
        /// displayCount, the column position is collaborativePosition, and the screen is active
        /// when that position is nonzero. CaveCollaborative gives 5 columns at position 1. Create
        /// must have run first, because this reads _activeSettings.
        /// </summary>
        public void ExtractCollaborativeScreenSettings(out bool active, out int row, out int column, out int rowPosition, out int columnPosition) {
            row = 1; rowPosition = 1;
            column = _activeSettings.displayCount;
            columnPosition = _activeSettings.collaborativePosition;
            active = _activeSettings.collaborativePosition != 0;
        }

        /// <summary>
        /// Makes a new GameObject with a StereoRendering, initialized with this rig and the screen
        /// size; the first view made becomes the main one.
        /// </summary>
        StereoRendering CreateView(string name, StereoRendering.Type type, float screenWidth, float screenHeight) {
            var go = new GameObject(name);
            var view = go.AddComponent<StereoRendering>();
            view.Initialize(this, name, screenWidth, screenHeight);
            view.type = type;

            if(!_mainStereoRendering) {
                _mainStereoRendering = view;
            }
            views.Add(view);
            return view;
        }

        /// <summary>
        /// Camera of the first created view, or null before any view exists.
        /// </summary>
        public Camera mainCamera {
            get {
                Camera mainCamera = null;
                if(_mainStereoRendering) {
                    mainCamera = _mainStereoRendering.camera;
                }
                return mainCamera;
            }
        }

        #endregion Helpers

        #region Monobehaviour


        /// <summary>
        /// Fills the rig references and registers the instance, then builds the layout from the
        /// saved type, or from CaveCollaborative when LoadType returns false.
        /// </summary>
        void Awake() {
            
            Prepare();

            _instance = this;
            Type type;
            CaveSettings custom;
            if(LoadType(out type, out custom)) {
                Create(type: type, custom: custom);
            } else {
                Create(type: Type.CaveCollaborative);
            }
        }


        void Start() {
            // prefabs must be assigned in the inspector; it is deactivated once play starts.
            prefabs.SetActive(false);
        }

        void OnDestroy() {
            _instance = null;
        }

        /// <summary>
        /// While playing, this looks up a public field named "_" plus each public property's name
        /// and passes the field's value back through that property, so inspector edits to _stereo
        /// and _eyeSeparation reach the views or get clamped. Properties without a matching public
        /// field, such as activeSettings, are skipped, because GetField finds only public fields by
        /// default.
        /// </summary>
        void OnValidate() {
            if(PlayMode.application.isPlaying && gameObject.activeInHierarchy) {
                var baseObject = this;
                foreach(PropertyInfo prop in baseObject.GetType().GetProperties()) {
                    FieldInfo field = baseObject.GetType().GetField("_" + prop.Name);
                    if(field == null) continue;
                    object val = prop.GetValue(baseObject, null);
                    object fieldVal = field.GetValue(baseObject);
                    if(val != fieldVal) {
                        prop.SetValue(baseObject, field.GetValue(baseObject), null);
                    }
                }
            }


        }
        #endregion

        #region File I/O

        /// <summary>
        /// Reads the existing file first so that keys not written here are kept, then sets version
        /// and type. Cap types also store capAngle and capHeight, and CaveCustom stores every
        /// setting, but only when caveSettings is not null.
        /// </summary>
        public static void SaveType(Type type, CaveSettings caveSettings = null) {
            var filepath = GetDataFilePath();
            JSONNode node = new JSONClass();

            if(filepath != String.Empty &&
                File.Exists(filepath)) {
                string json = File.ReadAllText(filepath);
                JSONNode data = JSONNode.Parse(json);
                if(data != null) {
                    node = data;
                }
            }

            // A file at a newer version is not overwritten; the exception leaves it as it was.
            if(node["version"].AsInt > JSON_VERSION) {
                throw new JSON.VersionException(JSON_VERSION, node["version"].AsInt);
            }
            node["version"].AsInt = JSON_VERSION;
            node["type"] = type.ToString();
            if(type == Type.CaveCapCollaborative || type == Type.CaveCapCollaborativeType0) {
                if(caveSettings != null) {
                    node["capCollaborative"]["capAngle"].AsFloat = caveSettings.capAngle;
                    node["capCollaborative"]["capHeight"].AsFloat = caveSettings.capHeight;
                }
            }
            if(type == Type.CaveCustom && caveSettings != null) {
                node["custom"]["width"].AsFloat = caveSettings.width;
                node["custom"]["height"].AsFloat = caveSettings.height;
                node["custom"]["depth"].AsFloat = caveSettings.depth;
                node["custom"]["offset"].AsInt = caveSettings.offset;
                node["custom"]["displayCount"].AsInt = caveSettings.displayCount;
                node["custom"]["collaborativePosition"].AsInt = caveSettings.collaborativePosition;
                node["custom"]["capAngle"].AsFloat = caveSettings.capAngle;
                node["custom"]["capHeight"].AsFloat = caveSettings.capHeight;
            }

            File.WriteAllText(filepath, node.ToString(JSONFormat.PrettyPrint));
            Debug.LogFormat("Multifacer type saved to File {0}", filepath);
        }

        /// <summary>
        /// Returns true, and sets type and caveSettings, only when the file exists, parses, has
        /// version 1 to 4 and names a known type. Version 1 files are never given a type, so they
        /// return false. caveSettings stays null except for CaveCustom, and for cap types in
        /// version 4 files with a capCollaborative block, where only the cap values are filled.
        /// </summary>
        public static bool LoadType(out Type type, out CaveSettings caveSettings) {
            type = Type.CaveBasic;
            caveSettings = null;
            var retVal = false;

            var filepath = GetDataFilePath();
            if(File.Exists(filepath)) {
                CaveSettings settings = null;
                string json = File.ReadAllText(filepath);
                JSONNode node = JSONNode.Parse(json);
                if(node != null) {
                    int version = node["version"].AsInt;
                    // Each block below reads the keys that belong to the versions in its range.
                    if(version > 0 && version <= 4) {
                        Type? typeVal = null;

                        if(version >= 2 && version <= 4) {
                            // An unknown or missing type name leaves typeVal null, so the load
                            // returns false.
                            Type parsedType;
                            if(Enum.TryParse<Type>(node["type"], out parsedType)) {
                                typeVal = parsedType;
                            }
                            if(typeVal == Type.CaveCustom) {
                                settings = new CaveSettings();
                                settings.width = node["custom"]["width"].AsFloat;
                                settings.height = node["custom"]["height"].AsFloat;
                                settings.depth = node["custom"]["depth"].AsFloat;
                                settings.offset = node["custom"]["offset"].AsInt;
                                settings.displayCount = node["custom"]["displayCount"].AsInt;
                                settings.collaborativePosition = node["custom"]["collaborativePosition"].AsInt;
                            }
                        }
                        
                        // settings is not null here for CaveCustom, because the block above
                        // created it.
                        if(version >= 3 && version <= 4) {
                            if(typeVal != null) {
                                if(typeVal == Type.CaveCustom) {
                                    settings.capAngle = node["custom"]["capAngle"].AsFloat;
                                    settings.capHeight = node["custom"]["capHeight"].AsFloat;
                                }
                            }
                        }

                        if(version == 4) {
                            if(typeVal != null) {
                                if(typeVal == Type.CaveCapCollaborative || typeVal == Type.CaveCapCollaborativeType0) {
                                    // Without this block, settings stays null and Create keeps the
                                    // preset cap values 29 and 0.86.
                                    if(node.HasChild("capCollaborative")) {
                                        settings = new CaveSettings();
                                        settings.capAngle = node["capCollaborative"]["capAngle"].AsFloat;
                                        settings.capHeight = node["capCollaborative"]["capHeight"].AsFloat;
                                    }
                                }
                            }
                        }

                        if(typeVal != null) {
                            type = (Type)typeVal;
                            caveSettings = settings;
                            retVal = true;
                        }
                    }
                }
            } else {
                Debug.LogWarningFormat("Load error - File {0} not found", filepath);
                retVal = false;
            }
            return retVal;
        }

        #endregion
    }
}
