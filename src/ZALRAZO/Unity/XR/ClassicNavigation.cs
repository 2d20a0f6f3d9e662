/*
 * Turns the rig's input into movement each frame: stick axes, mouse drags, touch pads and touchpad
 * teleports move, turn and tilt the user, and three tuning values and the navigation type are
 * saved to and loaded from a versioned JSON node. Update runs the mouse look first, then, unless
 * locked, moves the rig along axes picked by navigationType, applies joystick yaw and pitch, and
 * checks each hand's teleporter. Yaw turns the whole user around this transform's up axis, while
 * pitch tilts only the main camera. WriteSettings and ReadSettings share the "classicNavigation"
 * child of the app node.
 */
using UnityEngine;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    /** Navigation class used to move across the world.
     */
    [AddComponentMenu("ZALRAZO/Navigation/Classic")]
    public class ClassicNavigation : NavigationBase
    {
        private IUserTeleportation teleporterTarget;
        /// <summary>
        /// Version stamped by WriteSettings; ReadSettings reads the three speeds from version 2 and
        /// the navigation type only at version 3.
        /// </summary>
        private const int JSON_VERSION = 3;

        [Header("Classic Navigation Settings")]
        public float sensitivity = 10f;
        public float _translateSpeed = 2f;
        public float _rotateSpeed = 40f;
        public float smooth = 10f;
        public float smoothEpsilon = 0.01f;

        MouseSmooth mouseRotate = new MouseSmooth(1);

        /** MovementSpeed property */
        public override float translateSpeed
        {
            get
            {
                // Holding LeftShift doubles only a positive speed, e.g. 2 becomes 4; zero or
                // negative speeds are left as they are.
                float speed = _translateSpeed;
                if (Input.GetKey(KeyCode.LeftShift) && speed > 0)
                    speed *= 2;
                return speed;
            }
        }

        /** RotationSpeed property */
        public override float rotateSpeed
        {
            get { return _rotateSpeed; }
        }

        public override bool locked
        {
            get
            {
                // Reads true while any UI counted by UIBase.visibleCount is shown, so Update skips
                // movement and teleporting then; the setter writes only the base flag, so reading
                // back can still give true after setting false.
                return base.locked || ZALRAZO.Unity.UI.UIBase.visibleCount > 0;
            }
            set
            {
                base.locked = value;
            }
        }

        public override void Start()
        {
            base.Start();
        }

        /** Move the camera with keyboard/controller inputs (FPS-like). */
        protected override void Update()
        {
            base.Update();

            // Direction vectors are overriden to handle joysticks axes
            _horizontal = user.input.right.axisHorizontal;
            _vertical = user.input.right.axisVertical;
            
            // The left stick drives joystick yaw and pitch further down, while the right stick
            // axes set above drive translation.
            float h2 = user.input.left.axisHorizontal;
            float v2 = user.input.left.axisVertical;
            // Pad are for uses case of touch pads (Vive, Daydream, OculusGo).
            float pad = user.input.right.padVertical + user.input.left.padVertical;

            // Camera rotation (mouse)
            mouseRotate.Update(Time.smoothDeltaTime);

            // The mouse block runs while a button is held and also after release while smoothing
            // lasts, so the view slows down instead of stopping at once; it runs even when locked.
            if (mouseRotate.buttonPressed || mouseRotate.smoothing)
            {
                // Smooth
                Vector3 delta = Vector3.Lerp(mouseRotate.lastDelta, mouseRotate.delta, smooth * mouseRotate.deltaTime);

                user.Rotate(transform.up, delta.x * sensitivity * mouseRotate.deltaTime);

                // We don't want the user to lose orientation cues by rotating too high above or below, so we need an angle limitation.
                float angle = Vector3.Angle(user.transform.forward, user.mainCamera.transform.forward);
                // Pitch clamp: past 80° between body and camera forward, delta.y is swapped for a
                // push back that grows with the overshoot. At 85° with the camera looking up, sign
                // is 1 and delta.y = -(85 - 75) / 10 = -1, and the negated X rotation below turns
                // the camera down again.
                if (angle > 80f)
                {
                    int sign = user.transform.forward.y < user.mainCamera.transform.forward.y ? 1 : -1;
                    delta.y = -sign * (angle - 75) / 10f;
                }

                user.mainCamera.transform.Rotate(-delta.y * sensitivity * mouseRotate.deltaTime, 0, 0, Space.Self);

                // Stop smoothing when the change of the mouse delta is below smoothEpsilon
                if (Vector3.Distance(delta, mouseRotate.lastDelta) < smoothEpsilon)
                    mouseRotate.StopSmoothing();

                // The delta used this frame becomes lastDelta, so the next Lerp starts from it;
                // this must run after the rotations above.
                mouseRotate.Store(delta, mouseRotate.position);
            }

            if (!locked)
            {
                // Camera movement
                var go = gameObject;
                // Strafing applies in every navigation type.
                user.Translate(go.transform.right, horizontal * Time.deltaTime * translateSpeed);

                // NavigationToward moves along the rig's forward; FlyingLike adds no forward move
                // from the vertical axis; BoardLike moves along the camera's forward, so looking
                // up climbs, and uses the summed touch pad values to move up and down.
                switch (navigationType)
                {
                    case Navigation.Type.NavigationToward:
                        user.Translate(go.transform.forward, vertical * Time.deltaTime * translateSpeed);
                        break;
                    case Navigation.Type.FlyingLike:
                        break;
                    case Navigation.Type.BoardLike:
                        user.Translate(user.mainCamera.transform.forward, vertical * Time.deltaTime * translateSpeed);
                        user.Translate(go.transform.up, pad * Time.deltaTime * translateSpeed);
                        break;

                }



                // Camera rotation (joysticks)
                if (Mathf.Abs(h2) > Mathf.Epsilon) // Yaw
                    user.Rotate(transform.up, Time.deltaTime * h2 * rotateSpeed);

                // Joystick pitch turns the camera around its own position about the rig's right
                // axis and is not held by the 80° clamp above.
                if (Mathf.Abs(v2) > Mathf.Epsilon) // Pitch
                    user.mainCamera.transform.RotateAround(user.mainCamera.transform.position, transform.right, Time.deltaTime * v2 * rotateSpeed);

                UpdateTeleportation(Side.Right, rightTeleporter);
                UpdateTeleportation(Side.Left, leftTeleporter);
            }
        }

        /// <summary>
        /// A touchpad press arms an idle teleporter only if DoesTeleporterCanBeActive accepts the
        /// device's active targets. On release an armed teleporter with a valid, allowed hit first
        /// sends "user_teleport_call" and then starts the teleport; any other release disarms it.
        /// </summary>
        void UpdateTeleportation(Side side, Teleporter teleporter)
        {

            var input = user.input.Get(side);
            var device = user.GetDevice(side);

            if (!teleporter.active && input.buttonPressed.Contains(ButtonID.touchpad))
            {
                teleporter.active = DoesTeleporterCanBeActive(device.activeTargets);
            }

            if (input.buttonUp.Contains(ButtonID.touchpad) && teleporter.active)
            { // Teleport
                if (teleporter.hit && teleporter.allowed)
                {
                    NotifyManager.SendMessage(this, "user_teleport_call", teleporter.targetPosition, side);
                    user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter));
                }
                else
                {
                    teleporter.active = false;
                }
            }
        }

        string jsonNodeName
        {
            get
            {
                return "classicNavigation";
            }
        }

        /// <summary>
        /// A node stamped with a newer version throws VersionException; the catch logs it and
        /// nothing is written. The type is stored by enum name so ReadSettings can parse it back.
        /// </summary>
        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                JSONNode cNav = appNode[this.jsonNodeName].AsObject;

                int version = cNav["version"].AsInt;
                if (version > ClassicNavigation.JSON_VERSION) throw new JSON.VersionException(ClassicNavigation.JSON_VERSION, version);

                cNav["version"].AsInt = ClassicNavigation.JSON_VERSION;
                cNav["sensitivity"].AsFloat = this.sensitivity;
                cNav["translateSpeed"].AsFloat = this._translateSpeed;
                cNav["rotateSpeed"].AsFloat = this._rotateSpeed;

                cNav["navigationType"] = this.navigationType.ToString();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                JSONNode cNav = appNode[this.jsonNodeName].AsObject;

                // A missing version reads as 0, and both 0 and versions newer than JSON_VERSION
                // return with nothing changed.
                int version = cNav["version"].GetInt(0);
                if (version <= 0 || version > ClassicNavigation.JSON_VERSION) return;

                if (version >= 2)
                {
                    this.sensitivity = cNav["sensitivity"].AsFloat;
                    this._translateSpeed = cNav["translateSpeed"].AsFloat;
                    this._rotateSpeed = cNav["rotateSpeed"].AsFloat;
                }

                if (version == 3)
                {
                    // An unknown name makes Enum.Parse throw; the catch logs it, and the speeds
                    // already assigned above stay set.
                    this.navigationType = (Navigation.Type)System.Enum.Parse(typeof(Navigation.Type), (string)cNav["navigationType"]);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    } // class
} // namespace
