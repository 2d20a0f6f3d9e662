using UnityEngine;
using System.Diagnostics;
using ZALRAZO.Unity;
using ZALRAZO.Unity.OculusVR;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using Debug = UnityEngine.Debug;
using Touch = ZALRAZO.Unity.OculusVR.Touch;
using ZALRAZO.Unity.VRSteam;

namespace ZALRAZO.Unity.XR
{
	public class UserInput : MonoBehaviour, IUserInput, IReplayable, IGameObject
    {
        [HideInInspector]
        public PSMoveClient psmove;
        ISteamVR_Wrapper steamVR;
        IOVR_Wrapper ovr;
        /// <summary>
        /// Input mapping will be set by Users
        /// </summary>
        [Tooltip("Input mapping will be set by Users")]
        public Mapping _mapping;
        /// <summary>
        /// Output to console any fire (0-9) button down
        /// </summary>
        [Tooltip("Output to console any fire (0-9) button down")]
        public bool debugMapping;
        /// <summary>
        /// Feedback to know any states
        /// </summary>
        [Tooltip("Feedback to know any states")]
        public ControllerInput.InputDebug debugRight;
        public ControllerInput.InputDebug debugLeft;

        public IPSMove_Wrapper psmove_Wrapper { get { return psmove; } }
        public ISteamVR_Wrapper steamVR_Wrapper { get { return steamVR; } }
        public IOVR_Wrapper ovr_Wrapper { get { return ovr; } }
        /// <summary>
        /// Time needed to take into account a modifier action
        /// </summary>
        [Tooltip("Time needed to take into account a modifier action")]
        public float modifierTime = 2.0f;

        /// <summary>
        /// Time in millisecond for a long press detection
        /// </summary>
        [Tooltip ("Time in millisecond for a long press detection")]
        [Range(0.5f,5.0f)]
        public float longPressTime = 1.0f;
        /// <summary>
        /// Time in millisecond for a double down detection
        /// </summary>
        [Tooltip("Time in millisecond for a double down detection")]
        [Range(0.1f,0.9f)]
        public float doubleDownTime = 0.5f;

        [HideInInspector]
        public bool applicationRestartAllowed = true;
        [HideInInspector]
        public bool applicationExitAllowed = true;
        public Mapping mapping
        {
            get { return _mapping; }
            set { _mapping = value; }
        }

        private ControllerInput _right;
        private ControllerInput _left;
        private bool _locked = false;

        public IControllerInput right { get { return _right; } }
        public IControllerInput left { get { return _left; } }
        public ControllerInput main { get { return _right; } }
        private bool altControl;
        private bool switchControl;
        private const float BUTTON_ANALOG_SIMULATION = 10.0f;

        public IControllerInput Get(Side side)
        {
            IControllerInput controllerInput = null;
            switch (side)
            {
                case Side.RIGHT:
                    controllerInput = right;
                    break;
                case Side.LEFT:
                    controllerInput = left;
                    break;
            }
            return controllerInput;
        }

        public bool locked
        {
            get { return _locked; }
            set
            {
                _locked = value;
                _right.lockedButton = _locked;
                _right.lockedAxis = _locked;
                _left.lockedButton = _locked;
                _left.lockedAxis = _locked;
            }
        }

        private void Reset()
        {
#if UNITY_EDITOR
            UnityEditor.Undo.RecordObject(this, "Reset Replay ID");
#endif
            replayId = ReplayManager.GenerateReplayId();
        }

        void Awake()
        { }

        void OnEnable()
        {
            steamVR = GetComponent<ISteamVR_Wrapper>();
            ovr = GetComponent<IOVR_Wrapper>();

            if (_right == null)
            {
                _right = new ControllerInput("Right", HapticFeedback);
            }
            if (_left == null)
            {
                _left = new ControllerInput("Left", HapticFeedback);
            }
            _right.opposite = left;
            _left.opposite = right;
        }

        void Start()
        {
            ReplayManager.instance.Register(this);
        }

        private void Update()
        {
            _right.longPressTime = longPressTime;
            _right.doubleDownTime = doubleDownTime;
            _left.longPressTime = longPressTime;
            _left.doubleDownTime = doubleDownTime;
            if (debugLeft.enabled)
            { debugLeft.Update(_left); }
            if (debugRight.enabled)
            { debugRight.Update(_right); }
            // Exit
            ModifierState exitState = ModifierState.Waiting;
            bool exit_modifierKeyDown = _right.buttonPressed.Contains(ButtonID.BUTTON_09) || _left.buttonPressed.Contains(ButtonID.BUTTON_09);
            bool exit_removeKeyDown = _right.buttonPressed.Contains(ButtonID.BUTTON_10) || _left.buttonPressed.Contains(ButtonID.BUTTON_10);
            if (exit_modifierKeyDown && exit_removeKeyDown)
            {
                exitState = ModifierState.Active;
            }
            if (exitState == ModifierState.Active)
            {
                if (exitModifierTime == 0)
                {
                    exitModifierTime = Time.timeSinceLevelLoad;
                }
                else
                {
                    if (Time.timeSinceLevelLoad - exitModifierTime > modifierTime)
                    {
                        exitState = ModifierState.Execute;
                    }
                }
            }
            else
            {
                exitModifierTime = 0;
            }
            bool exit_keyDown = _right.buttonDown.Contains(ButtonID.EXIT) || _left.buttonDown.Contains(ButtonID.EXIT);
            if (exit_keyDown || exitState == ModifierState.Execute)
            {
                if (applicationExitAllowed)
                {
                    NotifyManager.instance.Quit();
                }
            }

            // Restart
            ModifierState restartState = ModifierState.Waiting;
            bool restart_modifierKeyDown = _right.buttonPressed.Contains(ButtonID.BUTTON_05) || _left.buttonPressed.Contains(ButtonID.BUTTON_05);
            bool restart_removeKeyDown = _right.buttonPressed.Contains(ButtonID.BUTTON_06) || _left.buttonPressed.Contains(ButtonID.BUTTON_06);
            if (restart_modifierKeyDown && restart_removeKeyDown)
            {
                restartState = ModifierState.Active;
            }
            if (restartState == ModifierState.Active)
            {
                if (restartModifierTime == 0)
                {
                    restartModifierTime = Time.timeSinceLevelLoad;
                }
                else
                {
                    if (Time.timeSinceLevelLoad - restartModifierTime > modifierTime)
                    {
                        restartState = ModifierState.Execute;
                    }
                }
            }
            else
            {
                restartModifierTime = 0;
            }
            bool restart_keyDown = _right.buttonDown.Contains(ButtonID.RESET) || _left.buttonDown.Contains(ButtonID.RESET);
            if (restart_keyDown || restartState == ModifierState.Execute)
            {
                if (applicationRestartAllowed)
                {
                    NotifyManager.instance.Restart();
                }
            }
        }

        void HapticFeedback(ControllerInput controllerInput, ushort durantionMicroSec = 500)
        {
            if (steamVR != null)
            { steamVR.HapticFeedback(controllerInput.joystickID, durantionMicroSec); }
        }

        void ApplyInputMapping(ControllerInput controllerInput, KeyCode keyCode, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(
                buttonID,
                Input.GetKeyDown(keyCode),
                Input.GetKey(keyCode),
                Input.GetKeyUp(keyCode)
                );
        }
        void ApplyButtonMapping(ControllerInput controllerInput, string name, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, Input.GetButtonDown(name), Input.GetButton(name), Input.GetButtonUp(name));
        }
        void ApplyMouseButtonMapping(ControllerInput controllerInput, int button, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, Input.GetMouseButtonDown(button), Input.GetMouseButton(button), Input.GetMouseButtonUp(button));
        }
        void ApplyJoystickButtonMapping(ControllerInput controllerInput, int buttonNum, ButtonID buttonID, int joystickId = 1)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, GetJoystickButtonDown(buttonNum, joystickId), GetJoystickButton(buttonNum, joystickId), GetJoystickButtonUp(buttonNum, joystickId));
        }

        void ApplyViveMapping(ControllerInput controllerInput, int index, EVRButtonId button, ButtonID buttonID)
        {
            controllerInput.ButtonMap(buttonID, steamVR.GetPressDown(index, button), steamVR.GetPress(index, button), steamVR.GetPressUp(index, button));
        }

        void ApplyRiftMapping(ControllerInput controllerInput, Controller controllerMask, Button button, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, ovr.GetDown(button, controllerMask), ovr.Get(button, controllerMask), ovr.GetUp(button, controllerMask));
        }

        void ApplyRiftMapping(ControllerInput controllerInput, Controller controllerMask, Touch touch, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, ovr.GetDown(touch, controllerMask), ovr.Get(touch, controllerMask), ovr.GetUp(touch, controllerMask));
        }

        void ApplyRiftMapping(ControllerInput controllerInput, Controller controllerMask, RawTouch touch, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, ovr.GetDown(touch, controllerMask), ovr.Get(touch, controllerMask), ovr.GetUp(touch, controllerMask));
        }

        void ApplyRiftMapping(ControllerInput controllerInput, Controller controllerMask, NearTouch touch, ButtonID buttonID)
        {
            // First map the button
            controllerInput.ButtonMap(buttonID, ovr.GetDown(touch, controllerMask), ovr.Get(touch, controllerMask), ovr.GetUp(touch, controllerMask));
        }

        private ButtonID GetButtonFromAxis(float x, float y)
        {
            float xA = Mathf.Abs(x);
            float yA = Mathf.Abs(y);
            if ((x == 0) && (y == 0))
            {
                return ButtonID.ZONE_CENTER;
            }
            if (xA > yA)
            {
                if (x > 0) // RIGHT
                {
                    return ButtonID.ZONE_RIGHT;
                }
                else // LEFT
                {
                    return ButtonID.ZONE_LEFT;
                }
            }
            else 
            {
                if (y > 0)
                {
                    return ButtonID.ZONE_TOP;
                }
                else
                {
                    return ButtonID.ZONE_BOTTOM;
                }
            }
        }

        private static string formatJB(int buttonNum, int joystickId)
        {
            return string.Format("joystick {0} button {1}", joystickId, buttonNum);
        }

        public static bool GetJoystickButton(int buttonNum, int joystickId = 1)
        {
            return Input.GetKey(formatJB(buttonNum, joystickId));
        }

        public static bool GetJoystickButtonDown(int buttonNum, int joystickId = 1)
        {
            return Input.GetKeyDown(formatJB(buttonNum, joystickId));
        }

        public static bool GetJoystickButtonUp(int buttonNum, int joystickId = 1)
        {
            return Input.GetKeyUp(formatJB(buttonNum, joystickId));
        }

        float GetAxis(string axisName, int joystickId = 0)
        {
            if (joystickId > 0)
            {
                return Input.GetAxis(string.Format("{0}-J{1}", axisName, joystickId));
            }
            else
            {
                return Input.GetAxis(string.Format("{0}", axisName));
            }
        }

        private void DebugAxis(string axisName, int joystickId = 0)
        {
            if (GetAxis(axisName, joystickId) != 0)
            {
                if (joystickId > 0)
                    Debug.LogFormat("{0}-J{1} = {2}", axisName, joystickId, GetAxis(axisName, joystickId));
                else
                    Debug.LogFormat("{0} = {1}", axisName, GetAxis(axisName, joystickId));
            }
        }

        private class FrameData
        {
            public ControllerInput.FrameData left = new ControllerInput.FrameData();
            public ControllerInput.FrameData right = new ControllerInput.FrameData();

            public override bool Equals(object obj)
            {
                bool ret = obj is FrameData;
                if (ret)
                {
                    if (!left.Equals((obj as FrameData).left))
                    {
                        ret = false;
                    }
                    else if (!right.Equals((obj as FrameData).right))
                    {
                        ret = false;
                    }
                }
                return ret;
            }

            public override int GetHashCode()
            {
                int hash = 13;
                hash = (hash * 7) + left.GetHashCode();
                hash = (hash * 7) + right.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return string.Format("{0}Left {1} Right {2}", ReplayManager.prefix, left, right);
            }
        }

        private ReplayData<FrameData> data = new ReplayData<FrameData>();
        private long lastReplayTime = 0;
        public enum ModifierState { Waiting, Active, Execute };
        private float exitModifierTime = 0;
        private float restartModifierTime = 0;

        public void ReplayAwake()
        {
        }

        public void ReplayPreUpdate()
        {
        }

        public void ReplayUpdateRecording()
        {
        }

        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                if (data.tick == 0 || data.tick > lastReplayTime)
                {
                    ReplayingControllerData(data.fd1.right, _right);
                    ReplayingControllerData(data.fd1.left, _left);
                    // Cache last time
                    lastReplayTime = data.tick;
                }
                else
                {
                    // Clean up buttons
                    _right.buttonDown.Clear();
                    _right.buttonUp.Clear();
                    _left.buttonDown.Clear();
                    _left.buttonUp.Clear();
                }
            }
        }

        private void ReplayingControllerData(ControllerInput.FrameData fd, ControllerInput controllerInput)
        {
            controllerInput.buttonDouble = new ButtonSet(fd.buttonDouble);
            controllerInput.buttonDown = new ButtonSet(fd.buttonDown);
            controllerInput.buttonPressed = new ButtonSet(fd.buttonPressed);
            controllerInput.buttonUp = new ButtonSet(fd.buttonUp);
            controllerInput.buttonLongPress = new ButtonSet(fd.buttonLongPress);
        }

        public void ReplayUpdate()
        {
        }

        public void ReplayPostUpdate()
        {
            if (GetReplayState() != ReplayManager.State.Replaying && !locked)
            {
                _right.Clear();
                _left.Clear();

                // Device specific mapping
                float addPressureOrDegree = BUTTON_ANALOG_SIMULATION * Time.deltaTime;
                switch (mapping)
                {
                    case Mapping.CARDBOARD:
                        if (!_right.lockedAxis)
                        {
                            _right.axisHorizontal = GetAxis("[XR]Horizontal");
                            _right.axisVertical = GetAxis("[XR]Vertical");
                            _right.axisTrigger = 0;
                            _right.padHorizontal = 0;
                            _right.padVertical = Input.GetAxis("[XR]Mouse ScrollWheel");
                        }
                        if (!_left.lockedAxis)
                        {
                            _left.axisHorizontal = 0;
                            _left.axisVertical = 0;
                            _left.axisTrigger = 0;
                            _left.padHorizontal = 0;
                            _left.padVertical = 0;
                        }
                        ApplyInputMapping(_right, KeyCode.Escape, ButtonID.EXIT);
                        ApplyMouseButtonMapping(_right, 0, ButtonID.BUTTON_01);
                        ApplyMouseButtonMapping(_right, 1, ButtonID.BUTTON_02);
                        // Restart
                        ApplyInputMapping(_right, KeyCode.LeftControl, ButtonID.BUTTON_05);
                        ApplyInputMapping(_right, KeyCode.R, ButtonID.BUTTON_06);
                        break;
                    case Mapping.KEYBOARD:
                        ApplyInputMapping(_right, KeyCode.Tab, ButtonID.BUTTON_13);
                        ApplyInputMapping(_left, KeyCode.Tab, ButtonID.BUTTON_13);
                        if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
                        {
                            altControl = !altControl;
                        }
                        if (_right.buttonLongPress.Contains(ButtonID.BUTTON_13) || _left.buttonLongPress.Contains(ButtonID.BUTTON_13))
                        {
                            right.active = true;
                            left.active = true;
                        }
                        else
                        if (_right.buttonUp.Contains(ButtonID.BUTTON_13) || _left.buttonUp.Contains(ButtonID.BUTTON_13))
                        {
                            if (right.active && left.active)
                            {
                                left.active = false;
                            }
                            else
                            {
                                right.active = !right.active;
                                left.active = !left.active;
                            }
                        }
                        if (!_right.lockedAxis && !_left.lockedAxis)
                        {
                            if (!altControl)
                            {
                                _right.axisHorizontal = GetAxis("[XR]Horizontal");
                                _right.axisVertical = GetAxis("[XR]Vertical");
                                _right.padVertical = Input.GetAxis("[XR]Mouse ScrollWheel");
                            }
                            else
                            {
                                _right.axisHorizontal = Mathf.Lerp(_right.axisHorizontal, 0, addPressureOrDegree);
                                _right.axisVertical = Mathf.Lerp(_right.axisVertical, 0, addPressureOrDegree);
                                _right.padVertical = Mathf.Lerp(_right.padVertical, 0, addPressureOrDegree);
                            }
                            if (altControl)
                            {
                                _left.axisHorizontal = GetAxis("[XR]Horizontal");
                                _left.axisVertical = GetAxis("[XR]Vertical");
                                _left.padVertical = Input.GetAxis("[XR]Mouse ScrollWheel");
                            }
                            else
                            {
                                _left.axisHorizontal = Mathf.Lerp(_left.axisHorizontal, 0, addPressureOrDegree);
                                _left.axisVertical = Mathf.Lerp(_left.axisVertical, 0, addPressureOrDegree);
                                _left.padVertical = Mathf.Lerp(_left.padVertical, 0, addPressureOrDegree);
                            }
                            float triggerValueL = 0;
                            if (Input.GetKey(KeyCode.U))
                            {
                                triggerValueL += 1;
                            }
                            _left.axisTrigger = Mathf.Lerp(_left.axisTrigger, triggerValueL, addPressureOrDegree);
                            float triggerValueR = 0;
                            if (Input.GetKey(KeyCode.O))
                            {
                                triggerValueR += 1;
                            }
                            _right.axisTrigger = Mathf.Lerp(_right.axisTrigger, triggerValueR, addPressureOrDegree);
                            float horizontal = 0;
                            if (Input.GetKey(KeyCode.J))
                            {
                                horizontal -= 1;
                            }
                            if (Input.GetKey(KeyCode.L))
                            {
                                horizontal += 1;
                            }
                            _left.padHorizontal = Mathf.Lerp(_left.padHorizontal, horizontal, addPressureOrDegree);
                            float vertical = 0;
                            if (Input.GetKey(KeyCode.I))
                            {
                                vertical += 1;
                            }
                            if (Input.GetKey(KeyCode.K))
                            {
                                vertical -= 1;
                            }
                            _left.padVertical = Mathf.Lerp(_left.padVertical, vertical, addPressureOrDegree);
                        }
                        ApplyInputMapping(main, KeyCode.Escape, ButtonID.EXIT);

                        // Restart
                        ApplyInputMapping(main, KeyCode.R, ButtonID.BUTTON_05);
                        ApplyInputMapping(main, KeyCode.R, ButtonID.BUTTON_06);
                        ApplyInputMapping(main, KeyCode.C, ButtonID.BUTTON_07);

                        ApplyMouseButtonMapping(_right, 0, ButtonID.BUTTON_01);
                        ApplyMouseButtonMapping(_right, 1, ButtonID.BUTTON_14);
                        ApplyMouseButtonMapping(_right, 2, ButtonID.BUTTON_02);
                        ApplyInputMapping(_right, KeyCode.T, ButtonID.BUTTON_11);
                        ApplyMouseButtonMapping(_left, 0, ButtonID.BUTTON_01);
                        ApplyMouseButtonMapping(_left, 1, ButtonID.BUTTON_14);
                        ApplyMouseButtonMapping(_left, 2, ButtonID.BUTTON_02);
                        ApplyInputMapping(_left, KeyCode.T, ButtonID.BUTTON_11);
                        break;
                    case Mapping.XBOX360:
                        if (!_right.lockedAxis)
                        {
                            _right.axisHorizontal = GetAxis("[XR]Horizontal", _right.joystickID);
                            _right.axisVertical = GetAxis("[XR]Vertical", _right.joystickID);
                            _right.axisTrigger = GetAxis("[XR]TriggerR", _right.joystickID);
                        }
                        if (!_left.lockedAxis)
                        {
                            _left.axisHorizontal = GetAxis("[XR]HorizontalR", _left.joystickID);
                            _left.axisVertical = GetAxis("[XR]VerticalR", _left.joystickID);
                            _left.axisTrigger = GetAxis("[XR]TriggerL", _left.joystickID);
                            _left.padHorizontal = GetAxis("[XR]HorizontalP", _left.joystickID);
                            _left.padVertical = GetAxis("[XR]VerticalP", _left.joystickID);
                        }
                        ApplyInputMapping(_right, KeyCode.Escape, ButtonID.EXIT);
                        // SHOTGUN
                        ApplyJoystickButtonMapping(_right, 0, ButtonID.BUTTON_01, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 2, ButtonID.BUTTON_02, _right.joystickID);
                        // TELE
                        ApplyJoystickButtonMapping(_right, 5, ButtonID.BUTTON_04, _right.joystickID);
                        // Restart
                        ApplyJoystickButtonMapping(_right, 6, ButtonID.BUTTON_05, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 7, ButtonID.BUTTON_06, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 8, ButtonID.BUTTON_11, _right.joystickID);
                        // Pads
                        ApplyJoystickButtonMapping(_right, 0, ButtonID.ZONE_BOTTOM, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 1, ButtonID.ZONE_RIGHT, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 2, ButtonID.ZONE_LEFT, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 3, ButtonID.ZONE_TOP, _right.joystickID);
                        // Left not specify yet
                        ApplyJoystickButtonMapping(_left, 1, ButtonID.BUTTON_01, _left.joystickID);
                        ApplyJoystickButtonMapping(_left, 3, ButtonID.BUTTON_02, _left.joystickID);
                        break;
                    case Mapping.PLAYSTATION_MOVE:
                        if (psmove == null)
                        { psmove = gameObject.AddComponent<PSMoveClient>(); }
                        if (!_left.lockedAxis)
                        {
                            _left.axisTrigger = GetAxis("[XR]TriggerL", _left.joystickID);
                            _left.axisHorizontal = GetAxis("[XR]Horizontal", _left.joystickID);
                            _left.axisVertical = GetAxis("[XR]Vertical", _left.joystickID);
                            _left.padHorizontal = GetAxis("[XR]HorizontalP", _left.joystickID);
                            _left.padVertical = GetAxis("[XR]VerticalP", _left.joystickID);
                        }
                        if (!_right.lockedAxis)
                        {
                            _right.axisTrigger = GetAxis("[XR]TriggerL", _right.joystickID);
                            _right.axisHorizontal = GetAxis("[XR]Horizontal", _right.joystickID);
                            _right.axisVertical = GetAxis("[XR]Vertical", _right.joystickID);
                            _right.padHorizontal = GetAxis("[XR]HorizontalP", _right.joystickID);
                            _right.padVertical = GetAxis("[XR]VerticalP", _right.joystickID);
                        }
                        // SHOTGUN
                        ApplyJoystickButtonMapping(_left, 3, ButtonID.BUTTON_01, _left.joystickID);
                        // Switch
                        ApplyJoystickButtonMapping(_left, 0, ButtonID.BUTTON_02, _left.joystickID);
                        // Restart
                        ApplyJoystickButtonMapping(_left, 1, ButtonID.BUTTON_05, _left.joystickID);
                        // TELE
                        ApplyJoystickButtonMapping(_left, 2, ButtonID.BUTTON_07, _left.joystickID);
                        // Menu
                        ApplyJoystickButtonMapping(_left, 8, ButtonID.BUTTON_11, _left.joystickID);
                        // Trigger
                        ApplyJoystickButtonMapping(_left, 7, ButtonID.BUTTON_16, _left.joystickID);

                        ApplyJoystickButtonMapping(_right, 3, ButtonID.BUTTON_01, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 0, ButtonID.BUTTON_02, _right.joystickID);
                        ApplyJoystickButtonMapping(_right, 1, ButtonID.BUTTON_06, _right.joystickID);
                        // TELE
                        ApplyJoystickButtonMapping(_right, 2, ButtonID.BUTTON_07, _right.joystickID);
                        // Menu
                        ApplyJoystickButtonMapping(_right, 8, ButtonID.BUTTON_11, _right.joystickID);
                        // Trigger
                        ApplyJoystickButtonMapping(_right, 7, ButtonID.BUTTON_16, _right.joystickID);
                        break;
                    case Mapping.VIVE:
                        foreach (int i in steamVR.controllerIndices)
                        {
                            ControllerInput controllerInput = null;
                            if (i == steamVR.right)
                            { controllerInput = _right; }
                            else if (i == steamVR.left)
                            { controllerInput = _left; }
                            if ((controllerInput != null) && steamVR.DeviceExists(i))
                            {
                                // AXIS
                                controllerInput.joystickID = i;
                                float x = steamVR.GetAxis(i, EVRButtonId.k_EButton_Axis0)[0];
                                float y = steamVR.GetAxis(i, EVRButtonId.k_EButton_Axis0)[1];
                                if (!controllerInput.lockedAxis)
                                {
                                    controllerInput.axisHorizontal = x;
                                    controllerInput.axisVertical = y;
                                    controllerInput.axisTrigger = steamVR.GetAxis(i, EVRButtonId.k_EButton_Axis1)[0];
                                }
                                controllerInput.overlayButton = GetButtonFromAxis(x, y);
                                // Direct map
                                ApplyViveMapping(controllerInput, i, EVRButtonId.k_EButton_ApplicationMenu, ButtonID.BUTTON_05);
                                if (controllerInput.buttonDown.Contains(ButtonID.BUTTON_05) && !controllerInput.lockedPadAltSwitch) { controllerInput.padAltEnabled = !controllerInput.padAltEnabled; }
                                ApplyViveMapping(controllerInput, i, EVRButtonId.k_EButton_Grip, ButtonID.BUTTON_02);
                                // If menu is unlocked, pad direction (merged overlay button) is usable
                                if (!controllerInput.padAltEnabled)
                                {
                                    ApplyViveMapping(controllerInput, i, EVRButtonId.k_EButton_Axis0, ButtonID.BUTTON_11);
                                }
                                else
                                {
                                    ApplyViveMapping(controllerInput, i, EVRButtonId.k_EButton_Axis0, controllerInput.overlayButton);
                                }
                                ApplyViveMapping(controllerInput, i, EVRButtonId.k_EButton_Axis1, ButtonID.BUTTON_01);
                                ApplyViveMapping(controllerInput, i, EVRButtonId.k_EButton_Axis1, ButtonID.BUTTON_3D);
                                if ((controllerInput.axisSwapResult.result == ZALRAZO.Unity.XR.Swapping.Result.DONE) && debugMapping)
                                    controllerInput.HapticFeedback(500);
                            }
                        }
                        break;
                    case Mapping.RIFT_TOUCH:
                        if (!_right.lockedAxis)
                        {
                            _right.axisHorizontal = ovr.Get(Axis2D.SecondaryThumbstick).x;
                            _right.axisVertical = ovr.Get(Axis2D.SecondaryThumbstick).y;
                            _right.axisTrigger = ovr.Get(Axis1D.SecondaryIndexTrigger);
                        }
                        if (!_left.lockedAxis)
                        {
                            _left.axisHorizontal = ovr.Get(Axis2D.PrimaryThumbstick).x;
                            _left.axisVertical = ovr.Get(Axis2D.PrimaryThumbstick).y;
                            _left.axisTrigger = ovr.Get(Axis1D.PrimaryIndexTrigger);
                        }
                        // Fire 1
                        ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryIndexTrigger, ButtonID.BUTTON_01);
                        // Fire 2
						ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryHandTrigger, ButtonID.BUTTON_02);
						// Pads
						ApplyRiftMapping(_right, Controller.Touch, Button.One, ButtonID.BUTTON_05);
                        if (_right.buttonDown.Contains(ButtonID.BUTTON_05) && !_right.lockedPadAltSwitch){ _right.padAltEnabled = !_right.padAltEnabled; }
                        if (_right.padAltEnabled)
                        {
                            ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryThumbstickDown, ButtonID.ZONE_BOTTOM);
                            ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryThumbstickRight, ButtonID.ZONE_RIGHT);
                            ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryThumbstickLeft, ButtonID.ZONE_LEFT);
                            ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryThumbstickUp, ButtonID.ZONE_TOP);
                        }
                        else
                        {
                            ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryThumbstickUp, ButtonID.BUTTON_11);
                            ApplyRiftMapping(_right, Controller.Touch, Button.SecondaryThumbstick, ButtonID.BUTTON_11);
                        }
                        ApplyRiftMapping(_right, Controller.Touch, Button.Two, ButtonID.ZONE_CENTER);
                        ApplyRiftMapping(_right, Controller.Touch, Touch.B, ButtonID.ZONE_CENTER);
                        ApplyRiftMapping(_right, Controller.Touch, Touch.A, ButtonID.ZONE_CENTER);
                        ApplyRiftMapping(_right, Controller.Touch, Touch.RThumbRest, ButtonID.ZONE_CENTER);
                        // Fire 1
                        ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryIndexTrigger, ButtonID.BUTTON_01);
                        // Fire 2
                        ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryHandTrigger, ButtonID.BUTTON_02);
                        // Pads
                        ApplyRiftMapping(_left, Controller.Touch, Button.Three, ButtonID.BUTTON_06);
						if (_left.buttonDown.Contains(ButtonID.BUTTON_06) && !_left.lockedPadAltSwitch) { _left.padAltEnabled = !_left.padAltEnabled; }
						if (_left.padAltEnabled)
                        {                            
                            ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryThumbstickDown, ButtonID.ZONE_BOTTOM);
                            ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryThumbstickRight, ButtonID.ZONE_RIGHT);
                            ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryThumbstickLeft, ButtonID.ZONE_LEFT);
                            ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryThumbstickUp, ButtonID.ZONE_TOP);
                        }
                        else
                        {
                            ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryThumbstickUp, ButtonID.BUTTON_11);
                            ApplyRiftMapping(_left, Controller.Touch, Button.PrimaryThumbstick, ButtonID.BUTTON_11);
                        }
                        ApplyRiftMapping(_left, Controller.Touch, Button.Four, ButtonID.ZONE_CENTER);
                        ApplyRiftMapping(_left, Controller.Touch, Touch.X, ButtonID.ZONE_CENTER);
                        ApplyRiftMapping(_left, Controller.Touch, Touch.Y, ButtonID.ZONE_CENTER);
                        ApplyRiftMapping(_left, Controller.Touch, Touch.LThumbRest, ButtonID.ZONE_CENTER);
                        // Menu
                        ApplyRiftMapping(_left, Controller.Touch, Button.Start, ButtonID.BUTTON_16);
                        break;
                    }
                _right.PostUpdate();
                _left.PostUpdate();
                // Log
                if (debugMapping)
                {
                    DebugAxis("[XR]Horizontal");
                    DebugAxis("[XR]Vertical");
                    for (int i = 1; i <= 2; ++i)
                    {
                        DebugAxis("[XR]Horizontal", i);
                        DebugAxis("[XR]Vertical", i);
                        DebugAxis("[XR]HorizontalR", i);
                        DebugAxis("[XR]VerticalR", i);
                        DebugAxis("[XR]TriggerL", i);
                        DebugAxis("[XR]TriggerR", i);
                        DebugAxis("[XR]HorizontalP", i);
                        DebugAxis("[XR]VerticalP", i);
                    }
                }
            }
        }

        FrameData _frameDataCache;
        public void SaveData(long tick, long subtick)
        {
            if (_frameDataCache == null)
            {
                _frameDataCache = new FrameData();
            }
            SaveControllerData(_frameDataCache.right, _right);
            SaveControllerData(_frameDataCache.left, _left);
            if (data.SaveFrame(tick, subtick, _frameDataCache))
            {
                _frameDataCache = null;
            }
        }

        private void SaveControllerData(ControllerInput.FrameData fd, ControllerInput controllerInput)
        {
            if ((fd.buttonDouble == null) || !fd.buttonDouble.SetEquals(controllerInput.buttonDouble))
            {
                fd.buttonDouble = new ButtonSet(controllerInput.buttonDouble, new ButtonIDComparer());
            }
            if ((fd.buttonDown == null) || !fd.buttonDown.SetEquals(controllerInput.buttonDown))
            {
                fd.buttonDown = new ButtonSet(controllerInput.buttonDown, new ButtonIDComparer());
            }
            if ((fd.buttonUp == null) || !fd.buttonUp.SetEquals(controllerInput.buttonUp))
            {
                fd.buttonUp = new ButtonSet(controllerInput.buttonUp, new ButtonIDComparer());
            }
            if ((fd.buttonPressed == null) || !fd.buttonPressed.SetEquals(controllerInput.buttonPressed))
            {
                fd.buttonPressed = new ButtonSet(controllerInput.buttonPressed, new ButtonIDComparer());
            }
            if ((fd.buttonLongPress == null) || !fd.buttonLongPress.SetEquals(controllerInput.buttonLongPress))
            {
                fd.buttonLongPress = new ButtonSet(controllerInput.buttonLongPress, new ButtonIDComparer());
            }
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        public IReplayData replayData
        {
            get { return data; }
            set { data = value as ReplayData<FrameData>; }
        }

        public ReplayManager.State GetReplayState()
        {
            return ReplayManager.GetOrCreateInstance().state;
        }

        [SerializeField]
        string _replayId = "_0000_user-input";
        public string replayId
        {
            get { return _replayId; }
            set { _replayId = value; }
        }

        static ZALRAZO.Utils.Log.ILogger _logger;
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging l = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if (l != null)
                    {
                        _logger = l.Get("UnityLogger", "USER_INPUT");
                    }
                }
                return _logger;
            }
        }
        [Conditional("DEBUG_USER_INPUT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        Transform IGameObject.transform { get { return transform; } }
        GameObject IGameObject.gameObject { get { return gameObject; } }
        bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
    }
}
