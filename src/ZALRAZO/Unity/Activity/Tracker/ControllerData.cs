/*
 * Tracks one rig's controller parts for a tutorial step. It finds or spawns the controller models,
 * keeps references to the part behind each input, makes those parts blink, and reports whether the
 * step's buttons have been pressed. Init must run first: it takes both hands' input sources from
 * the user, creates the teleporter blinker and collects the parts for the current userType. Once a
 * frame, UpdateBlink blinks either the teleporter inputs, while a navigation mark is active and
 * far away, or the custom buttons. SetButtons starts a step's button set, isAllInputPressed polls
 * it, and ClearButtons ends it.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Highlight;
using Highlight = ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.Tablet;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class ControllerData : MonoBehaviour
    {
        /// <summary>
        /// Selects how InitReferences finds the controller parts. Classic has no case there, so all
        /// of its part references stay null.
        /// </summary>
        public enum UserType { cave, rift, classic, vive }
        public UserType userType;

        #region Controller References
        /// <summary>
        /// Root transforms of the two controllers. UpdateBlink measures their distance to the
        /// navigation mark, and if either is null it runs InitReferences again.
        /// </summary>
        private Transform _leftController;
        private Transform _rightController;

        //Left
        private GameObject _left_teleportationInput;
        /// <summary>
        /// Parts that blink or are pointed at for each input. Which ones are set depends on the
        /// rig: the cave fills only action, release01 and teleportation, the rift adds X and Y, and
        /// the vive fills all of them. Any others stay null.
        /// </summary>
        private GameObject _left_actionInput;
        private GameObject _left_release01Input;
        private GameObject _left_release02Input;
        private GameObject _left_AInput;
        private GameObject _left_BInput;
        private GameObject _left_XInput;
        private GameObject _left_YInput;

        //Right
        private GameObject _right_teleportationInput;
        private GameObject _right_actionInput;
        private GameObject _right_release01Input;
        private GameObject _right_release02Input;
        private GameObject _right_AInput;
        private GameObject _right_BInput;
        private GameObject _right_XInput;
        private GameObject _right_YInput;
        #endregion
        
        #region Player State
        /// <summary>
        /// Input sources of the user's two devices. isAllInputPressed reads them for buttons
        /// pressed down this frame.
        /// </summary>
        private IControllerInput _leftInput;
        private IControllerInput _rightInput;
        #endregion

        //Blink effects
        private BlinkingElements _blinkingCustomButtons;
        /// <summary>
        /// Blinks the teleporter parts while the player should move. It is created once in Init and
        /// kept, unlike the custom blinker, which SetButtons replaces and ClearButtons drops.
        /// </summary>
        private BlinkingElements _blinkingTeleporterInputs;

        /// <summary>
        /// When set and active, UpdateBlink may blink the teleporter parts instead of the custom
        /// buttons.
        /// </summary>
        public NavigationMark navigationMark;

        /// <summary>
        /// Number of buttons in the current set, or 0 when no set is active.
        /// </summary>
        public int buttonCount
        {
            get
            {
                if (_currentButtons != null)
                {
                    return _currentButtons.Count;
                }
                return 0;
            }
        }

        public Highlight.Color color = Highlight.Color.yellow;

        /// <summary>
        /// Must run before the other members. It binds the device inputs, creates the teleporter
        /// blinker only if none exists yet, then collects the parts.
        /// </summary>
        public void Init(IUser user)
        {
            _leftInput = user.leftDevice.input;
            _rightInput = user.rightDevice.input;

            if (_blinkingTeleporterInputs == null)
            {
                _blinkingTeleporterInputs = new BlinkingElements(0.5f, -1);
            }

            InitReferences();
        }

        /// <summary>
        /// Fills the controller and part references for userType and registers both teleporter
        /// parts with the teleporter blinker. UpdateBlink calls it again while a controller is
        /// missing, and each call adds the parts it finds to that blinker.
        /// </summary>
        private void InitReferences()
        {
            switch (userType)
            {
                case UserType.cave:
                    // The cave references are filled only if the pool returns a prefab; otherwise
                    // they stay null.
                    GameObject controllerPrefab = Pool<GameObject>.Get("PS_Move");
                    if (controllerPrefab != null)
                    {
                        Transform controller = Instantiate(controllerPrefab).transform;
                        Transform hand = NotifyManager.instance.activeUser.GetHand(Side.left).transform;
                        controller.transform.SetParent(hand);
                        // Each copy is parented to a hand, turned 180 degrees about its Y axis and
                        // pushed 0.2 units along the hand's local X axis: toward -X on the left
                        // and +X on the right.
                        controller.transform.localEulerAngles = new Vector3(0, 180, 0);
                        controller.transform.localPosition = -Vector3.right * 0.2f;
                        _leftController = controller.transform;
                        _left_actionInput = controller.Find("Trigger_ZT").gameObject;
                        _left_release01Input = controller.Find("Button_Cross").gameObject;
                        _left_teleportationInput = controller.Find("Analog_Stick").gameObject;

                        controller = Instantiate(controllerPrefab).transform;
                        hand = NotifyManager.instance.activeUser.GetHand(Side.right).transform;
                        controller.transform.SetParent(hand);
                        controller.transform.localEulerAngles = new Vector3(0, 180, 0);
                        controller.transform.localPosition = Vector3.right * 0.2f;
                        _rightController = controller.transform;
                        _right_actionInput = controller.Find("Trigger_ZT").gameObject;
                        _right_release01Input = controller.Find("Button_Cross").gameObject;
                        _right_teleportationInput = controller.Find("Analog_Stick").gameObject;

                        // A side that holds a tablet keeps its model hidden. SetButtons checks the
                        // same rule before showing the model again.
                        if (NotifyManager.instance.activeUser.GetDevice(Side.left) is DeviceTablet)
                        {
                            _leftController.gameObject.SetActive(false);
                        }

                        if (NotifyManager.instance.activeUser.GetDevice(Side.right) is DeviceTablet)
                        {
                            _rightController.gameObject.SetActive(false);
                        }
                    }
                    break;
                case UserType.rift:
                    // Each Touch controller in the scene is assigned by name. One with Left in its
                    // name fills the left fields and any other fills the right, so a later match
                    // overwrites an earlier one on the same side.
                    TouchController[] controllers = FindObjectsOfType<TouchController>();
                    for (int i = 0; i < controllers.Length; ++i)
                    {
                        // The named parts sit under the first child of the controller's first
                        // child.
                        Transform referenceTransform = controllers[i].transform.GetChild(0).GetChild(0);
                        if (controllers[i].transform.name.Contains("Left"))
                        {
                            _leftController = controllers[i].transform;
                            _left_actionInput = referenceTransform.Find("lctrl:main_trigger_PLY").gameObject;
                            _left_release01Input = referenceTransform.Find("lctrl:side_trigger_PLY").gameObject;
                            _left_teleportationInput = referenceTransform.Find("lctrl:thumbstick_ball_PLY").gameObject;
                            _left_XInput = referenceTransform.Find("lctrl:x_button_PLY").gameObject;
                            _left_YInput = referenceTransform.Find("lctrl:y_button_PLY").gameObject;
                        }
                        else
                        {
                            _rightController = controllers[i].transform;
                            _right_actionInput = referenceTransform.Find("rctrl:main_trigger_PLY").gameObject;
                            _right_release01Input = referenceTransform.Find("rctrl:side_trigger_PLY").gameObject;
                            _right_teleportationInput = referenceTransform.Find("rctrl:thumbstick_ball_PLY").gameObject;
                            _right_XInput = referenceTransform.Find("rctrl:a_button_PLY").gameObject;
                            _right_YInput = referenceTransform.Find("rctrl:b_button_PLY").gameObject;
                        }
                    }
                    break;
                case UserType.vive:
                    // Vive controllers carry their own side, so no name check is needed. Any
                    // controller that is not left is treated as right.
                    ViveController[] viveControllers = FindObjectsOfType<ViveController>();
                    for (int i = 0; i < viveControllers.Length; ++i)
                    {
                        //Left
                        if (viveControllers[i].side == Side.left)
                        {
                            _leftController = viveControllers[i].transform;

                            // The trigger's part is its first child. The two grips fill the
                            // release slots, and the pad directions fill A (down), B (right), X
                            // (left) and Y (up).
                            _left_actionInput = viveControllers[i].trigger.GetChild(0).gameObject;
                            _left_release01Input = viveControllers[i].lgrip.gameObject;
                            _left_release02Input = viveControllers[i].rgrip.gameObject;
                            _left_teleportationInput = viveControllers[i].pad.gameObject;
                            _left_AInput = viveControllers[i].down.gameObject;
                            _left_BInput = viveControllers[i].right.gameObject;
                            _left_XInput = viveControllers[i].left.gameObject;
                            _left_YInput = viveControllers[i].up.gameObject;
                        }
                        else //right
                        {
                            _rightController = viveControllers[i].transform;
                            
                            _right_actionInput = viveControllers[i].trigger.GetChild(0).gameObject;
                            _right_release01Input = viveControllers[i].lgrip.gameObject;
                            _right_release02Input = viveControllers[i].rgrip.gameObject;
                            _right_teleportationInput = viveControllers[i].pad.gameObject;
                            _right_AInput = viveControllers[i].down.gameObject;
                            _right_BInput = viveControllers[i].right.gameObject;
                            _right_XInput = viveControllers[i].left.gameObject;
                            _right_YInput = viveControllers[i].up.gameObject;
                        }
                    }
                    break;
            }

            // Both sides' teleporter parts share one blinker, so they blink together.
            if (_right_teleportationInput != null)
            {
                _blinkingTeleporterInputs.AddElement(_right_teleportationInput, color);
            }

            if (_left_teleportationInput != null)
            {
                _blinkingTeleporterInputs.AddElement(_left_teleportationInput, color);
            }
        }

        /// <summary>
        /// Called every frame by the owner. Teleporter parts blink only when the mark is active and
        /// both controllers are more than 2 units from it on the horizontal plane; otherwise the
        /// custom buttons blink. The two blinkers exclude each other: starting one stops the other
        /// if it is active.
        /// </summary>
        public void UpdateBlink()
        {
            bool showTeleporterInput = navigationMark != null &&
                navigationMark.active;

            if (showTeleporterInput)
            {
                Vector3 left = Vector3.zero;
                Vector3 right = Vector3.zero;

                if (_leftController == null || _rightController == null)
                {
                    InitReferences();
                }

                if (_leftController != null)
                {
                    // Each controller point is moved to the mark's height, so only horizontal
                    // distance counts. A missing controller leaves its point at the world origin.
                    left = new Vector3(_leftController.position.x, navigationMark.transform.position.y, _leftController.position.z);
                }

                if (_rightController != null)
                {
                    right = new Vector3(_rightController.position.x, navigationMark.transform.position.y, _rightController.position.z);
                }

                float leftDistance = Vector3.Distance(left, navigationMark.transform.position);
                float rightDistance = Vector3.Distance(right, navigationMark.transform.position);

                // Example: a controller at (1, 1.2, 1) and a mark at (2, 0, 1) give (1, 0, 1) and
                // a distance of 1. That is 2 or less, so the teleporter parts stop blinking
                // because the player is already near.
                if (leftDistance <= 2 ||
                    rightDistance <= 2)
                {
                    showTeleporterInput = false;
                }
            }

            if (showTeleporterInput)
            {
                if (_blinkingCustomButtons != null && _blinkingCustomButtons.active)
                {
                    _blinkingCustomButtons.StopBlink();
                }

                if (_blinkingTeleporterInputs != null)
                {
                    _blinkingTeleporterInputs.Blink();
                }
            }
            else
            {
                if (_blinkingTeleporterInputs != null && _blinkingTeleporterInputs.active)
                {
                    _blinkingTeleporterInputs.StopBlink();
                }

                if (_blinkingCustomButtons != null)
                {
                    _blinkingCustomButtons.Blink();
                }
            }
        }

        #region Custom Buttons
        /// <summary>
        /// The active button set and, at the same index, whether each button has been pressed down
        /// since SetButtons. Both are null outside a set.
        /// </summary>
        private List<ButtonID> _currentButtons;
        private bool[] _states;
        #endregion

        /// <summary>
        /// Starts a new button set. On the cave it shows each controller model not held as a
        /// tablet. It resets every press state to false and replaces the custom blinker with a new
        /// one holding each button's parts. The old blinker is stopped first so its parts do not
        /// keep blinking. buttons must not be null.
        /// </summary>
        public void SetButtons(List<ButtonID> buttons)
        {
            if (userType == UserType.cave)
            {
                if (_leftController != null && !(NotifyManager.instance.activeUser.GetDevice(Side.left) is DeviceTablet))
                {
                    _leftController.gameObject.SetActive(true);
                }

                if (_rightController != null && !(NotifyManager.instance.activeUser.GetDevice(Side.right) is DeviceTablet))
                {
                    _rightController.gameObject.SetActive(true);
                }
            }

            _currentButtons = buttons;
            _states = new bool[buttons.Count];

            if (_blinkingCustomButtons != null)
            {
                _blinkingCustomButtons.StopBlink();
            }
            _blinkingCustomButtons = new BlinkingElements(0.5f, -1);

            for (int i = 0; i < buttons.Count; ++i)
            {
                SetupBlinking(buttons[i]);
                _states[i] = false;
            }
        }

        /// <summary>
        /// Ends the set. It hides both cave models and drops the blinker, the set and the states;
        /// afterwards buttonCount is 0 and isAllInputPressed returns true.
        /// </summary>
        public void ClearButtons()
        {
            if (userType == UserType.cave)
            {
                if (_leftController != null)
                {
                    _leftController.gameObject.SetActive(false);
                }

                if (_rightController != null)
                {
                    _rightController.gameObject.SetActive(false);
                }
            }

            _blinkingCustomButtons.StopBlink();
            _blinkingCustomButtons = null;
            _currentButtons = null;
            _states = null;
        }

        /// <summary>
        /// Adds a button's parts on both hands to the custom blinker. Only Trigger, Grip and
        /// Thumbstick add anything; every other ID blinks nothing.
        /// </summary>
        private void SetupBlinking(ButtonID buttonID)
        {
            switch (buttonID)
            {
                case ButtonID.none:
                    break;
                case ButtonID.Trigger:
                    _blinkingCustomButtons.AddElement(_left_actionInput, color);
                    _blinkingCustomButtons.AddElement(_right_actionInput, color);
                    break;
                case ButtonID.Grip:
                    // Grip adds both release parts of each hand, but release02 is set only on the
                    // vive.
                    _blinkingCustomButtons.AddElement(_left_release01Input, color);
                    _blinkingCustomButtons.AddElement(_left_release02Input, color);
                    _blinkingCustomButtons.AddElement(_right_release01Input, color);
                    _blinkingCustomButtons.AddElement(_right_release02Input, color);
                    break;
                case ButtonID.Right:
                    break;
                case ButtonID.Left:
                    break;
                case ButtonID.Up:
                    break;
                case ButtonID.Down:
                    break;
                case ButtonID.A:
                    break;
                case ButtonID.B:
                    break;
                case ButtonID.X:
                    break;
                case ButtonID.Y:
                    break;
                case ButtonID.Thumbstick:
                    _blinkingCustomButtons.AddElement(_left_teleportationInput, color);
                    _blinkingCustomButtons.AddElement(_right_teleportationInput, color);
                    break;
                case ButtonID.LeftTrigger:
                    break;
                case ButtonID.RightTrigger:
                    break;
                case ButtonID.LeftGrip:
                    break;
                case ButtonID.RightGrip:
                    break;
                case ButtonID.LeftNotification:
                    break;
                case ButtonID.RightNotification:
                    break;
                case ButtonID.Start:
                    break;
                case ButtonID.Back:
                    break;
                case ButtonID.LeftPad:
                    break;
                case ButtonID.RightPad:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the part to point at for a button. It falls back to the right hand for classic
        /// users, for any ID that has no case here, and for an A, B, X or Y part that this rig
        /// does not have (A and B on the rift, whose right a and b buttons fill the X and Y
        /// fields; all four on the cave).
        /// </summary>
        public Transform GetFirstButtonInstance(ButtonID button, Side side = Side.right)
        {
            // Starting value, returned unchanged by any case that does not replace it.
            Transform ret = NotifyManager.instance.activeUser.rightHand.transform;

            if (NotifyManager.instance.activeUser is ClassicUser)
            {
                return ret;
            }

            switch (button)
            {
                case ButtonID.none:
                    break;
                case ButtonID.Trigger:
                    // Trigger, Grip and Thumbstick read their part without a null check, so the
                    // rig must have that part on the given side.
                    if (side == Side.right)
                    {
                        ret = _right_actionInput.transform;
                    }
                    else
                    {
                        ret = _left_actionInput.transform;
                    }
                    break;
                case ButtonID.Grip:
                    if (side == Side.right)
                    {
                        ret = _right_release01Input.transform;
                    }
                    else
                    {
                        ret = _left_release01Input.transform;
                    }
                    break;
                case ButtonID.Right:
                    break;
                case ButtonID.Left:
                    break;
                case ButtonID.Up:
                    break;
                case ButtonID.Down:
                    break;
                case ButtonID.Thumbstick:
                    if (side == Side.right)
                    {
                        ret = _right_teleportationInput.transform;
                    }
                    else
                    {
                        ret = _left_teleportationInput.transform;
                    }
                    break;
                case ButtonID.A:
                    if (side == Side.right)
                    {
                        ret = _right_AInput != null ? _right_AInput.transform : ret;
                    }
                    else
                    {
                        ret = _left_AInput != null ? _left_AInput.transform : ret;
                    }
                    break;
                case ButtonID.B:
                    if (side == Side.right)
                    {
                        ret = _right_BInput != null ? _right_BInput.transform : ret;
                    }
                    else
                    {
                        ret = _left_BInput != null ? _left_BInput.transform : ret;
                    }
                    break;
                case ButtonID.X:
                    if (side == Side.right)
                    {
                        ret = _right_XInput != null ? _right_XInput.transform : ret;
                    }
                    else
                    {
                        ret = _left_XInput != null ? _left_XInput.transform : ret;
                    }
                    break;
                case ButtonID.Y:
                    if (side == Side.right)
                    {
                        ret = _right_YInput != null ? _right_YInput.transform : ret;
                    }
                    else
                    {
                        ret = _left_YInput != null ? _left_YInput.transform : ret;
                    }
                    break;
                case ButtonID.LeftTrigger:
                    break;
                case ButtonID.RightTrigger:
                    break;
                case ButtonID.LeftGrip:
                    break;
                case ButtonID.RightGrip:
                    break;
                case ButtonID.LeftNotification:
                    break;
                case ButtonID.RightNotification:
                    break;
                case ButtonID.Start:
                    break;
                case ButtonID.Back:
                    break;
                case ButtonID.LeftPad:
                    break;
                case ButtonID.RightPad:
                    break;

                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Any side other than right returns the left controller. Either one can be null until
        /// InitReferences finds it.
        /// </summary>
        public Transform GetController(Side side)
        {
            if (side == Side.right)
            {
                return _rightController;
            }
            return _leftController;
        }

        /// <summary>
        /// Polls the current set once per frame and returns true when every button in it has been
        /// pressed down at least once on either hand. Presses are latched, so the buttons need not
        /// be held together. With [Trigger, Grip], Trigger down on one frame gives false, and Grip
        /// down on a later frame gives true. With no set, or an empty one, it returns true.
        /// </summary>
        public bool isAllInputPressed()
        {
            if (_currentButtons != null)
            {
                for (int i = 0; i < _currentButtons.Count; ++i)
                {
                    // Buttons already latched are skipped, so each one is checked only until its
                    // first press.
                    if (!_states[i])
                    {
                        if (_leftInput.buttonDown.Contains(_currentButtons[i]))
                        {
                            _states[i] = true;
                        }

                        if (_rightInput.buttonDown.Contains(_currentButtons[i]))
                        {
                            _states[i] = true;
                        }
                    }
                }
            }

            bool result = true;
            if (_states != null)
            {
                for (int i = 0; i < _states.Length; ++i)
                {
                    if (!_states[i])
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
