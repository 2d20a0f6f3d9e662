/*
 * Drives a desktop camera rig from mouse, keyboard and the user's right-controller axes, in one of
 * three working modes chosen by type: FPS (fly and look), TOP (orthographic top-down pan and
 * zoom), and TPS (orbit a followed target through CollaborativeUser.followSettings). Each frame,
 * Update skips all movement while locked, which also covers any visible UI, and otherwise runs the
 * active mode. Mouse drags go through one MouseSmooth per button and mode, called as Begin, then
 * apply smoothDelta, then End, so motion eases out after release. Three FPS values persist to a
 * versioned JSON node.
 */
using System;
using ZALRAZO.Unity;
using UnityEngine;

using ZALRAZO.Unity.XR;

using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Collaborative")]
    public class CollaborativeNavigation : MonoBehaviour, IUserNavigation
    {
        /// <summary>
        /// Selects the branch in UpdateNavigation; disabled and CAO produce no movement.
        /// </summary>
        public enum Type
        {
            disabled,
            FPS,
            CAO,
            TOP,
            TPS
        }

        protected IUser     _user     = null;
        private   bool      _locked   = false;

        public Type type = Type.disabled;

        [Serializable]
        public class FPSSettings
        {
            public float    sensitivity   = 10f;
            /// <summary>
            /// The underscored fields are the base values saved to JSON; the properties below add
            /// the Shift boost on top of them.
            /// </summary>
            public float    _translateSpeed = 2f;
            public float    _rotateSpeed  = 40f;
            public float    _panSpeed     = 0.5f;

            /// <summary>
            /// Lerp rate passed to every MouseSmooth.Begin in all modes and multiplied by the frame
            /// time, so 10 at 0.02 s blends 20% toward the new drag delta each frame.
            /// </summary>
            public float    smooth        = 10f;
            /// <summary>
            /// Ease-out stops once a frame changes the smoothed delta by less than this amount.
            /// </summary>
            public float    smoothEpsilon = 0.01f;

            public float        translateSpeed
            {
                get
                {
                    // Holding Left Shift doubles the speed, so the default 2 becomes 4.
                    float       speed = _translateSpeed;    

                    if ( Input.GetKey( KeyCode.LeftShift ) )
                        speed *= 2f;

                    return speed;
                }
            }

            public float        rotateSpeed
            {
                get
                {
                    return _rotateSpeed;
                }
            }

            public float        panSpeed
            {
                get
                {
                    float       speed = _panSpeed;

                    if ( Input.GetKey( KeyCode.LeftShift ) )
                        speed *= 2f;

                    return speed;
                }
            }
        }

        public  FPSSettings    FPS;

        /// <summary>
        /// Scales the scroll wheel directly, and scales right or middle drag zoom with an extra
        /// factor of 0.001.
        /// </summary>
        public  float           scrollSensitivity = 10f;
        public  float           panSensitivity    = 0.003f;

        /// <summary>
        /// The constructor argument is the Unity mouse button index (0 left, 1 right, 2 middle).
        /// Each mode keeps its own instances, so smoothing state never carries over between buttons
        /// or modes.
        /// </summary>
        MouseSmooth             fpsMouseRotate    = new MouseSmooth(1);
        MouseSmooth             fpsMousePan       = new MouseSmooth(2);
        MouseSmooth             topMouseMove      = new MouseSmooth(0);
        MouseSmooth             topMouseZoom      = new MouseSmooth(1);
        MouseSmooth             tpsMouseRotate    = new MouseSmooth(1);
        MouseSmooth             tpsMouseZoom      = new MouseSmooth(2);

        /// <summary>
        /// Always reports disabled and ignores any assignment; this component's mode comes from
        /// type instead.
        /// </summary>
        public
        Navigation.Type         navigationType
        {
            get
            {
                return Navigation.Type.disabled;
            }

            set
            {
            }
        }

        /// <summary>
        /// Horizontal, vertical and scroll input all come from the user's right controller.
        /// </summary>
        public
        float                   horizontal
        {
            get
            {
                return user.input.right.axisHorizontal;
            }
        }

        public
        float                   vertical
        {
            get
            {
                return user.input.right.axisVertical;
            }
        }

        public
        float                   scrollWheel
        {
            get
            {
                return user.input.right.padVertical;
            }
        }

        public
        IUser                   user
        {
            get
            {
                return _user;
            }
        }

        public
        bool                    locked
        {
            get
            {
                // Also true whenever any UIBase is visible, so navigation pauses behind open UI
                // without changing _locked.
                return _locked || ZALRAZO.Unity.UI.UIBase.visibleCount > 0;
            }

            set
            {
                _locked = value;
            }
        }

        public
        float                   translateSpeed
        {
            get
            {
                return FPS.translateSpeed;
            }
        }

        public
        float                   rotateSpeed
        {
            get
            {
                return FPS.rotateSpeed;
            }
        }

        private void
        Start()
        {
            // Resolves the IUser on the same GameObject; every mode reaches it through user.
            _user = GetComponent<IUser>();
        }

        private void
        Update()
        {
            if ( !locked )
                UpdateNavigation();
        }

        private void
        UpdateNavigation()
        {
            switch ( type )
            {
                case Type.FPS:
                {
                    if ( fpsMouseRotate.Begin( Time.smoothDeltaTime, FPS.smooth ) )
                    {
                        // Right drag yaws the whole user about its up axis and pitches only the
                        // camera about the rig's right axis. For example, a 5 px smoothed delta
                        // times sensitivity 10 times 0.02 s gives 1 degree of pitch.
                        user.Rotate( transform.up, fpsMouseRotate.smoothDelta.x * FPS.sensitivity * fpsMouseRotate.deltaTime );
                        user.mainCamera.transform.RotateAround( user.mainCamera.transform.position, -transform.right, fpsMouseRotate.smoothDelta.y * FPS.sensitivity * fpsMouseRotate.deltaTime );

                        fpsMouseRotate.End( FPS.smoothEpsilon );
                    }

                    // Axis input strafes along the rig's right axis and moves along the camera's
                    // view direction, so looking down and pushing forward descends.
                    user.Translate( gameObject.transform.right, horizontal * Time.deltaTime * FPS.translateSpeed );
                    user.Translate( user.mainCamera.transform.forward, vertical * Time.deltaTime * FPS.translateSpeed );

                    if ( fpsMousePan.Begin( Time.smoothDeltaTime, FPS.smooth ) )
                    {
                        // Middle drag pans opposite to the drag direction, so the scene follows
                        // the cursor.
                        user.Translate( gameObject.transform.right * -fpsMousePan.smoothDelta.x, Time.deltaTime * FPS.panSpeed );
                        user.Translate( user.mainCamera.transform.up * -fpsMousePan.smoothDelta.y, Time.deltaTime * FPS.panSpeed );

                        fpsMousePan.End( FPS.smoothEpsilon );
                    }

                    break;
                }

                case Type.CAO:
                    break;

                case Type.TOP:
                {
                    if ( topMouseZoom.Begin( Time.smoothDeltaTime, FPS.smooth ) )
                    {
                        // Right-drag zoom follows the vertical drag. The 0.001 keeps it gentle, for
                        // example a vertical drag of 10 with sensitivity 10 changes the size by 0.1.
                        user.mainCamera.orthographicSize += -topMouseZoom.smoothDelta.y * scrollSensitivity * 0.001f;
                        topMouseZoom.End( FPS.smoothEpsilon );
                    }

                    // The wheel zooms after the drag zoom, and the clamp below covers both
                    // changes, so the size never goes negative.
                    user.mainCamera.orthographicSize -= scrollWheel * scrollSensitivity;

                    if ( user.mainCamera.orthographicSize < 0f )
                        user.mainCamera.orthographicSize = 0f;

                    if ( topMouseMove.Begin( Time.smoothDeltaTime, FPS.smooth ) )
                    {
                        // Left drag moves the rig on the XZ plane, scaled by the current size so
                        // panning feels the same at any zoom; at size 10 the scale is 0.003 × 10 =
                        // 0.03.
                        user.Translate( new Vector3( -topMouseMove.smoothDelta.x, 0f, -topMouseMove.smoothDelta.y ), panSensitivity * user.mainCamera.orthographicSize );
                        topMouseMove.End( FPS.smoothEpsilon );
                    }

                    break;
                }

                case Type.TPS:
                {
                    // Orbiting works only for a CollaborativeUser, whose followSettings hold the
                    // angle and distance; the local variable shadows the user property.
                    if ( user is CollaborativeUser )
                    {
                        CollaborativeUser       user = this.user as CollaborativeUser;

                        user.followSettings.Rotate( -horizontal, 0f );
                        // This step is not scaled by frame time, so a full stick push changes the
                        // distance by 0.1 every frame.
                        user.followSettings.distance -= vertical * 0.1f;

                        if ( tpsMouseRotate.Begin( Time.smoothDeltaTime, FPS.smooth ) )
                        {
                            float   deltaX = tpsMouseRotate.smoothDelta.x * FPS.sensitivity * tpsMouseRotate.deltaTime;
                            float   deltaY = tpsMouseRotate.smoothDelta.y * FPS.sensitivity * tpsMouseRotate.deltaTime;

                            user.followSettings.Rotate( deltaX, -deltaY );
                            tpsMouseRotate.End( FPS.smoothEpsilon );
                        }

                        if ( tpsMouseZoom.Begin( Time.smoothDeltaTime, FPS.smooth ) )
                        {
                            user.followSettings.distance += -tpsMouseZoom.smoothDelta.y * scrollSensitivity * 0.001f;
                            tpsMouseZoom.End( FPS.smoothEpsilon );
                        }

                        // The wheel only changes the distance while the application has focus.
                        if ( DefaultTime.instance.applicationFocus )
                            user.followSettings.distance -= scrollWheel * scrollSensitivity;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Key under appNode that holds this component's settings.
        /// </summary>
        private
        string                  jsonNodeName
        {
            get
            {
                return "collaborativeNavigation";
            }
        }

        private const
        int                     JSON_VERSION = 2;

        public void
        WriteSettings( JSONNode settingsNode, JSONNode appNode )
        {
            try
            {
                var     node = appNode[jsonNodeName].AsObject;
        
                // A newer stored version throws into the catch, which logs it and leaves the node
                // untouched.
                if ( node["version"].AsInt > JSON_VERSION )
                    throw new JSON.VersionException( JSON_VERSION, node["version"].AsInt );
        
                node["version"].AsInt = JSON_VERSION;

                // Modify this version section when version will be increment.
                    {
                        // Only sensitivity and the two base speeds are saved; pan speed and
                        // smoothing keep their inspector values.
                        node["FPS"]["sensitivity"].AsFloat       = FPS.sensitivity;
                        node["FPS"]["translateSpeed"].AsFloat    = FPS._translateSpeed;
                        node["FPS"]["rotateSpeed"].AsFloat       = FPS._rotateSpeed;
                    }
            }
            catch ( Exception e )
            {
                Debug.LogException( e );
            }
        }

        public void
        ReadSettings( JSONNode settingsNode, JSONNode appNode )
        {
            try
            {
                var         node = appNode[jsonNodeName].AsObject;
        
                int         version = node["version"].GetInt(0);

                // A stored version outside 1 to 2 skips reading and leaves every field unchanged.
                if ( version > 0 && version <= JSON_VERSION )
                {
                    // Only version 2 has a case, so a stored version 1 passes the range check but
                    // reads nothing.
                    switch ( version )
                    {
                        case 2:
                        {
                            FPS.sensitivity     = node["FPS"]["sensitivity"].AsFloat;
                            FPS._translateSpeed = node["FPS"]["translateSpeed"].AsFloat;
                            FPS._rotateSpeed    = node["FPS"]["rotateSpeed"].AsFloat;

                            break;
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                Debug.LogException( e );
            }
        }
    }
}
