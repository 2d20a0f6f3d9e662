/*
 * Converts one controller's raw reports into button states that other code can query. ButtonMap
 * takes down, pressed and up reports from each source, and AxisMap turns analog axes into the same
 * kind of button events. Both update shared ButtonSets for down, pressed, up, double press and
 * long press, along with per-button timers and holder counts. The down, pressed and up sets keep
 * growing until Clear empties them, so they describe a single frame only when Clear runs once per
 * frame before the mapping calls. PostUpdate closes a frame: it releases buttons that stopped
 * being reported pressed, updates the axis swapper, maps the five axes and computes long presses.
 * The #define turns on the Conditional log helpers for calls made in this file.
 */
#define DEBUG_INPUT

namespace ZALRAZO.Unity.XR
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using UnityEngine;
    using ZALRAZO.Utils.Log;
    using ZALRAZO.Utils;
    using Swapping;
    
    public class ControllerInput : IControllerInput, IActivable
    {
        #region Inspector fields


        #endregion

        #region Class methods and fields

        /// <summary>
        /// Holds the next pointer id to hand out. Each constructor takes the current value and then
        /// increments it, so instances get 0, 1, 2 and so on in construction order.
        /// </summary>
        [System.NonSerialized] private static int _pointerIdCounter = 0;

        #endregion

        #region Property backings

        private bool _active = true;

        private string _name;

        private int _pointerId;

        private IControllerInput _opposite;
        
        private float _axisHorizontal;

        private float _axisVertical;

        private float _axisTrigger;

        private float _padHorizontal;

        private float _padVertical;

        // axis swap
        private Swapper _axisSwap;
        
        /// <summary>
        /// Holds the last result of the swapper, refreshed in each PostUpdate from the raw
        /// horizontal and vertical axis values.
        /// </summary>
        private Swapping.Info _axisSwapResult;
        
        #endregion

        #region Constructors

        private bool _padAltEnabled;

        private bool _lockedPadAltSwitch;

        private ButtonID _overlayButton;

        /// <summary>
        /// Seconds a button must stay held, timed from its first down, before PostUpdate lists it
        /// as a long press.
        /// </summary>
        public float longPressTime = 1f;

        /// <summary>
        /// Largest gap in seconds between two downs of the same button for the second one to count
        /// as a double press. The comparison is strict, so a gap of exactly 0.5 does not count.
        /// </summary>
        public float doubleDownTime = 0.5f;

        /// <summary>
        /// Counts the sources currently holding each button. The constructor seeds it to zero for
        /// every ButtonID, so ButtonMap can index it directly.
        /// </summary>
        private SortedList<ButtonID,int> _buttonCount = new SortedList<ButtonID, int>();

        /// <summary>
        /// Holds buttons whose current hold began as a double press. Clear leaves this set alone,
        /// so an entry stays from the second down until the button is released.
        /// </summary>
        private ButtonSet _buttonDouble = new ButtonSet();

        private ButtonSet _buttonDown = new ButtonSet();

        private ButtonSet _buttonUp = new ButtonSet();

        private ButtonSet _buttonPressed = new ButtonSet();

        private ButtonSet _buttonLongPress = new ButtonSet();

        /// <summary>
        /// Holds the long presses found in the latest PostUpdate; they move to _buttonLongPress one
        /// PostUpdate later.
        /// </summary>
        private ButtonSet _buttonLongPressNm1 = new ButtonSet();

        /// <summary>
        /// Holds the axis-driven button IDs whose value is currently beyond the AxisMap threshold.
        /// </summary>
        private ButtonSet _axisMaintained = new ButtonSet();

        /// <summary>
        /// Holds the time of the last unpaired down for each button, used to detect double presses.
        /// </summary>
        private ButtonTimer _buttonDoubleDownTime = new ButtonTimer();

        /// <summary>
        /// Holds the time each button was first pressed and keeps it while the button is held.
        /// PostUpdate compares against it to find long presses.
        /// </summary>
        private ButtonTimer _buttonTimer = new ButtonTimer();

        /// <summary>
        /// Holds buttons still counted as held that have not been reported pressed since the last
        /// Clear. PostUpdate releases them through CleanGarbage.
        /// </summary>
        private ButtonSet _buttonGarbage = new ButtonSet();

        public ControllerInput(string name, ControllerInputHapticEvent OnHapticFeedback)
        {
            _name = name;
            this.OnHapticFeedback = OnHapticFeedback;
            _axisSwap = new Swapper();

            _pointerId = _pointerIdCounter;
            _pointerIdCounter++;
            
            // Seeds the holder count for every enum value, because ButtonMap reads and increments
            // entries without checking that they exist.
            foreach (ButtonID buttonId in System.Enum.GetValues(typeof(ButtonID)))
            {
                _buttonCount[buttonId] = 0;
            }
        }

        #endregion

        #region ButtonMap
        
        private bool _lockedButton;

        private bool _lockedAxis;

        private ControllerInputHapticEvent OnHapticFeedback;

        public bool active
        {
            get
            {
                return _active;
            }

            set
            {
                _active = value;
            }
        }

        public string name
        {
            get
            { 
                return _name;
            }
        }

        public int pointerId
        {
            get
            {
                return _pointerId;
            }
        }
        
        public IControllerInput opposite
        {
            get
            {
                return _opposite;
            }

            set
            {
                _opposite = value;
            }
        }

        public ButtonSet buttonDouble
        {
            get
            {
                return _buttonDouble;
            }

            set
            {
                _buttonDouble = value;
            }
        }

        public ButtonSet buttonDown
        {
            get
            {
                return _buttonDown;
            }

            set
            {
                _buttonDown = value;
            }
        }

        public ButtonSet buttonUp
        {
            get
            {
                return _buttonUp;
            }

            set
            {
                _buttonUp = value;
            }
        }

        public ButtonSet buttonPressed
        {
            get
            {
                return _buttonPressed;
            }

            set
            {
                _buttonPressed = value;
            }
        }

        public ButtonSet buttonLongPress
        {
            get
            {
                return _buttonLongPress;
            }

            set
            {
                _buttonLongPress = value;
            }
        }
        
        public ButtonSet axisMaintained
        {
            get
            {
                return _axisMaintained;
            }

            set
            {
                _axisMaintained = value;
            }
        }

        /// <summary>
        /// The Simulate methods only add to a set. They bypass holder counts, timers, double-press
        /// and long-press detection, so a simulated down never produces a matching up or long press
        /// on its own.
        /// </summary>
        public void SimulateButtonDown(ButtonID buttonID)
        {
            _buttonDown.Add(buttonID);
        }

        public void SimulateButtonUp(ButtonID buttonID)
        {
            _buttonUp.Add(buttonID);
        }

        public void SimulateButtonPressed(ButtonID buttonID)
        {
            _buttonPressed.Add(buttonID);
        }

        public void SimulateButtonLongPress(ButtonID buttonID)
        {
            _buttonLongPress.Add(buttonID);
        }

        /// <summary>
        /// Axis Vertical
        /// </summary>
        public float axisVertical
        {
            get
            {
                return _axisVertical;
            }

            set
            {
                _axisVertical = value;
            }
        }

        /// <summary>
        /// Axis Horizontal
        /// </summary>
        public float axisHorizontal
        {
            get
            {
                return _axisHorizontal;
            }

            set
            {
                _axisHorizontal = value;
            }
        }

        /// <summary>
        /// Axis Trigger (pressure)
        /// </summary>
        public float axisTrigger
        {
            get
            {
                return _axisTrigger;
            }

            set
            {
                _axisTrigger = value;
            }
        }

        /// <summary>
        /// Pad Horizontal (x axis on the touchpad)
        /// </summary>
        public float padHorizontal
        {
            get
            {
                return _padHorizontal;
            }

            set
            {
                _padHorizontal = value;
            }
        }

        /// <summary>
        /// Pad Vertical (z axis on the touchpad)
        /// </summary>
        public float padVertical
        {
            get
            {
                return _padVertical;
            }

            set
            {
                _padVertical = value;
            }
        }
        
        /// <summary>
        /// Raw values (x,y) to swap value (vertical/horizontal or radial/tangencial)
        /// </summary>
        public Swapping.Info axisSwapResult
        {
            get
            {
                return _axisSwapResult;
            }
        }

        public bool padAltEnabled
        {
            get
            {
                return _padAltEnabled;
            }

            set
            {
                _padAltEnabled = value;
            }
        }

        public bool lockedPadAltSwitch
        {
            get
            {
                return _lockedPadAltSwitch;
            }

            set
            {
                _lockedPadAltSwitch = value;
            }
        }

        public ButtonID overlayButton
        {
            get
            {
                return _overlayButton;
            }

            set
            {
                _overlayButton = value;
            }
        }

        private int _joystickID = 1;

        public int joystickID
        {
            get
            {
                return _joystickID;
            }

            set
            {
                _joystickID = value;
            }
        }

        public bool lockedButton {
            get {
                return _lockedButton;
            }

            set {
                _lockedButton = value;
            }
        }

        public bool lockedAxis {
            get {
                return _lockedAxis;
            }

            set {
                _lockedAxis = value;
                // Locking sets every axis to zero, so readers and the swapper see neutral values.
                // The next AxisMap calls then release any axis buttons that are still maintained.
                if (_lockedAxis) {
                    _axisHorizontal = 0;
                    _axisVertical = 0;
                    _axisTrigger = 0;
                    _padHorizontal = 0;
                    _padVertical = 0;
                }
            }
        }

        /// <summary>
        /// Detects double presses. The first down stores its time; a second down within
        /// doubleDownTime marks the button as double and drops the stored time, so a third down
        /// starts a new pair. Example: downs at 10.0 and 10.3 give 0.3 &lt; 0.5, which is a double;
        /// downs at 10.0 and 10.7 just restamp the time to 10.7.
        /// </summary>
        private void AddButtonDouble (ButtonID buttonID) {
            if (_buttonDoubleDownTime.ContainsKey(buttonID)) {
                if ((Time.timeSinceLevelLoad - _buttonDoubleDownTime[buttonID]) < doubleDownTime) {
                    _buttonDouble.Add(buttonID);
                    _buttonDoubleDownTime.Remove(buttonID);
                } else {
                    _buttonDoubleDownTime[buttonID] = Time.timeSinceLevelLoad;
                }
            } else {
                _buttonDoubleDownTime.Add(buttonID, Time.timeSinceLevelLoad);
            }
        }

        /// <summary>
        /// Called on release, so the double flag lasts only while the second press is held.
        /// </summary>
        private void RemoveButtonDouble (ButtonID buttonID) {
            if (_buttonDouble.Contains(buttonID)) {
                _buttonDouble.Remove(buttonID);
            }
        }

        private void AddButtonTimer (ButtonID buttonID) {
            if (_buttonTimer.ContainsKey(buttonID)) {
                _buttonTimer[buttonID] = Time.timeSinceLevelLoad;
            } else {
                _buttonTimer.Add(buttonID, Time.timeSinceLevelLoad);
            }
        }

        /// <summary>
        /// Releases each garbage button with one up report in cleaning mode, which skips the active
        /// and lock checks. In that mode ButtonMap neither adds to nor removes from _buttonGarbage,
        /// so the set does not change while it is being enumerated.
        /// </summary>
        private void CleanGarbage() {
            if (_buttonGarbage.Count > 0) {
                foreach (ButtonID buttonID in _buttonGarbage) {
                    ButtonMap(buttonID, false, false, true, cleaning: true);
                }
                _buttonGarbage.Clear();
            }
        }

        /// <summary>
        /// Records one source's report for a button. Several sources may hold the same button, so
        /// _buttonCount counts holders: down fires only for the first holder and up only when the
        /// last one lets go. Example: two sources press A, the count goes to 1 then 2 with a single
        /// down; one release brings it to 1 with no up, and the second brings it to 0 and gives the
        /// up.
        /// </summary>
        public void ButtonMap(ButtonID buttonID, bool isDown, bool isPressed, bool isUp, bool cleaning = false)
        {
            if (buttonID != ButtonID.None)
            {
                if (!cleaning) {
                    // When the controller is inactive or buttons are locked, the report is turned
                    // into nothing. The garbage check below still runs, so a held button that
                    // stops being reported is released at the next PostUpdate.
                    bool isActive = active && !lockedButton;
                    if (!isActive) {
                        isDown = false;
                        isPressed = false;
                        isUp = false;
                    }
                }

                if (isDown) {
                    _buttonCount[buttonID]++;

                    if (_buttonCount[buttonID] == 1) {
                        _buttonDown.Add(buttonID);
                        _buttonTimer.Add(buttonID, Time.timeSinceLevelLoad);
                    }

                    // Runs on every down report, not only the first holder's, so downs from two
                    // different sources within doubleDownTime also count as a double.
                    AddButtonDouble(buttonID);
                }

                if (isPressed) {
                    // Pressed is reported while at least one source holds the button.
                    if (_buttonCount[buttonID] > 0) {
                        _buttonPressed.Add(buttonID);
                    }
                    // A pressed report shows the button is still held, so it no longer needs
                    // cleanup.
                    if (_buttonGarbage.Contains(buttonID)) {
                        _buttonGarbage.Remove(buttonID);
                    }
                }

                // The positive-count guard ignores ups with no matching counted down, for example
                // after SimulateButtonDown or after a cleanup already released the button.
                if (isUp && _buttonCount[buttonID] > 0) {
                    _buttonCount[buttonID]--;

                    if (_buttonCount[buttonID] == 0) {
                        _buttonUp.Add(buttonID);
                        _buttonTimer.Remove(buttonID);
                    }

                    RemoveButtonDouble(buttonID);
                }

                if (!cleaning) {
                    // A button counted as held but missing from _buttonPressed has not been
                    // reported pressed since the last Clear, so it is queued for PostUpdate to
                    // send it an up. Each cleanup removes only one holder, so a count of 2 needs
                    // two passes to reach zero.
                    bool hasToBeCleaned = _buttonCount[buttonID] > 0 && !_buttonPressed.Contains(buttonID) && !_buttonGarbage.Contains(buttonID);
                    if (hasToBeCleaned) {
                        _buttonGarbage.Add(buttonID);
                    }
                }
            }
        }

        /// <summary>
        /// Turns an analog value into button states for buttonID, using a 0.2 threshold on the
        /// absolute value, so both -0.5 and 0.5 hold the button. Leaving the dead zone gives down
        /// and pressed, staying out of it gives pressed, and falling back inside gives up. Example:
        /// trigger values 0.5, 0.6 and 0.1 over three calls give down plus pressed, then pressed,
        /// then up. A value of exactly 0.2 while maintained matches no branch and leaves the state
        /// unchanged.
        /// </summary>
        public void AxisMap(float value, ButtonID buttonID) {
            if (buttonID != ButtonID.None) {
                // An inactive controller or locked axes act as a zero value, which releases any
                // maintained axis button.
                bool isActive = active && !lockedAxis;
                if (!isActive) {
                    value = 0;
                }

                float threshold = 0.2f;
                if (!_axisMaintained.Contains(buttonID) && Mathf.Abs(value) > threshold) {
                    _axisMaintained.Add(buttonID);
                    _buttonDown.Add(buttonID);
                    _buttonPressed.Add(buttonID);
                    _buttonTimer.Add(buttonID, Time.timeSinceLevelLoad);
                    AddButtonDouble(buttonID);
                }
                else if (_axisMaintained.Contains(buttonID) && Mathf.Abs(value) > threshold) {
                    _buttonPressed.Add(buttonID);
                }
                else if (_axisMaintained.Contains(buttonID) && Mathf.Abs(value) < threshold) {
                    _axisMaintained.Remove(buttonID);
                    _buttonUp.Add(buttonID);
                    _buttonTimer.Remove(buttonID);
                    RemoveButtonDouble(buttonID);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gives the number of ControllerInput instances constructed so far, which is also the next
        /// pointer id.
        /// </summary>
        public static int pointerIdCounter
        {
            get
            {
                return _pointerIdCounter;
            }
        }

        /// <summary>
        /// Empties only the per-frame sets; double presses, long presses, maintained axes and
        /// holder counts are kept. The garbage check in ButtonMap relies on _buttonPressed being
        /// emptied here.
        /// </summary>
        public void Clear()
        {
            _buttonDown.Clear();
            _buttonPressed.Clear();
            _buttonUp.Clear();
        }

        /// <summary>
        /// Forwards the request to the handler passed to the constructor; with no handler it does
        /// nothing.
        /// </summary>
        public void HapticFeedback(ushort durationMicroSec=500)
        {
            if (OnHapticFeedback!=null) OnHapticFeedback(this, durationMicroSec);
        }
        #endregion

        #region Private methods


        #endregion
        #region	MonoBehaviour methods
        public void PreUpdate()
        {
            
        }

        /// <summary>
        /// Runs at the end of a frame. Cleanup comes first, so garbage buttons are released before
        /// the swapper reads the Swapper button and before the axes are mapped.
        /// </summary>
        public void PostUpdate()
        {
            CleanGarbage();
            // axis swap
            _axisSwapResult = _axisSwap.Update(_axisHorizontal, _axisVertical, _buttonPressed.Contains(ButtonID.Swapper));

            // update axis
            AxisMap(axisHorizontal, ButtonID.AxisHorizontal);
            AxisMap(axisVertical, ButtonID.AxisVertical);
            AxisMap(axisTrigger, ButtonID.Trigger);
            AxisMap(padHorizontal, ButtonID.SwipeHorizontal);
            AxisMap(padVertical, ButtonID.SwipeVertical);

            // Long presses are published one PostUpdate late: the set found last time becomes
            // current and a fresh set is built. Example: a button pressed at t=5.0 is found by a
            // PostUpdate at t=6.1 (1.1 > 1) and appears in buttonLongPress after the next
            // PostUpdate. The set object is replaced each time, so read the property again rather
            // than holding on to the old set.
            _buttonLongPress = _buttonLongPressNm1;
            _buttonLongPressNm1 = new ButtonSet ();
            // Only buttons still in _buttonTimer, which are the ones still held, can qualify.
            foreach (KeyValuePair<ButtonID, float> pair in _buttonTimer) {
                if (Time.timeSinceLevelLoad - pair.Value > longPressTime) {
                    _buttonLongPressNm1.Add(pair.Key);
                }
            }
        }
        #endregion

        #region Log
        /// <summary>
        /// Resolved lazily by the logger property and shared by all instances.
        /// </summary>
        private static ZALRAZO.Utils.Log.ILogger _logger;

        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // If no ILogging service is registered, _logger stays null and the lookup is tried
                // again on the next access.
                if (_logger == null) {
                    ILogging loggingService = Implementator.Get<ILogging>();
                    if (loggingService != null) {
                        _logger = loggingService.Get("UnityLogger", "INPUT");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these Conditional methods are compiled only where DEBUG_INPUT is defined at the
        /// call site; the #define at the top covers calls inside this file.
        /// </summary>
        [Conditional("DEBUG_INPUT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_INPUT")]

        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        #region delegates

        public delegate void ControllerInputEvent(ControllerInput sender);
        /// <summary>
        /// Signature of the handler that HapticFeedback invokes; durationMicroSec defaults to 500.
        /// </summary>
        public delegate void ControllerInputHapticEvent(ControllerInput sender, ushort durationMicroSec=500);
        
        /// <summary>
        /// Debug Class to visualize (inspector) input status
        /// </summary>
        [System.Serializable]
        public class InputDebug
        {
            public bool enabled;

            public ButtonDebug action = new ButtonDebug(ButtonID.Action);
            public ButtonDebug release = new ButtonDebug(ButtonID.Release);
            public ButtonDebug restartModifier1 = new ButtonDebug(ButtonID.RestartModifier1);
            public ButtonDebug restartModifier2 = new ButtonDebug(ButtonID.RestartModifier2);
            public ButtonDebug calibration = new ButtonDebug(ButtonID.CalibrateSeatedPosition);
            public ButtonDebug teleport = new ButtonDebug(ButtonID.Teleport);
            public ButtonDebug @switch = new ButtonDebug(ButtonID.Switch);

            public ButtonDebug a = new ButtonDebug(ButtonID.A);
            public ButtonDebug b = new ButtonDebug(ButtonID.B);
            public ButtonDebug x = new ButtonDebug(ButtonID.X);
            public ButtonDebug y = new ButtonDebug(ButtonID.Y);
            public ButtonDebug start = new ButtonDebug(ButtonID.Start);
            
            public bool lockedButton;

            public bool lockedAxis;

            public float axisHorizontal;

            public float axisVertical;

            public float axisTrigger;

            public float padHorizontal;

            public float padVertical;

            public ButtonID overlayButton;

            public bool lockedPadAltSwitch;

            public bool padAltEnabled;

            /// <summary>
            /// Copies the controller's current axes, locks and flags, then refreshes each listed
            /// button. Buttons not listed here are not shown.
            /// </summary>
            public void Update(ControllerInput controllerInput) {
                this.lockedButton = controllerInput.lockedButton;
                this.lockedAxis = controllerInput.lockedAxis;
                this.axisHorizontal = controllerInput.axisHorizontal;
                this.axisVertical = controllerInput.axisVertical;
                this.axisTrigger = controllerInput.axisTrigger;
                this.padHorizontal = controllerInput.padHorizontal;
                this.padVertical = controllerInput.padVertical;
                this.overlayButton = controllerInput.overlayButton;
                this.lockedPadAltSwitch = controllerInput.lockedPadAltSwitch;
                this.padAltEnabled = controllerInput.padAltEnabled;

                this.action.Update(controllerInput);
                this.release.Update(controllerInput);
                this.restartModifier1.Update(controllerInput);
                this.restartModifier2.Update(controllerInput);
                this.calibration.Update(controllerInput);
                this.teleport.Update(controllerInput);
                this.@switch.Update(controllerInput);

                this.a.Update(controllerInput);
                this.b.Update(controllerInput);
                this.x.Update(controllerInput);
                this.y.Update(controllerInput);
                this.start.Update(controllerInput);
            }
        }
        
        /// <summary>
        /// Debug structure to visualize (inspector) button status
        /// </summary>
        [System.Serializable]
        public class ButtonDebug
        {
            private ButtonID buttonID;

            public bool doubleDown;

            public bool down;

            public bool up;

            public bool pressed;

            public bool longPress;

            public ButtonDebug(ButtonID buttonID) {
                this.buttonID = buttonID;
            }

            /// <summary>
            /// Reads membership from the controller's sets at call time, so down and up show only
            /// until the next Clear.
            /// </summary>
            public void Update(ControllerInput controllerInput) {
                this.doubleDown = controllerInput.buttonDouble.Contains(buttonID);
                this.down = controllerInput.buttonDown.Contains(buttonID);
                this.up = controllerInput.buttonUp.Contains(buttonID);
                this.pressed = controllerInput.buttonPressed.Contains(buttonID);
                this.longPress = controllerInput.buttonLongPress.Contains(buttonID);
            }
        }

        /// <summary>
        /// Structure to store a snapshot of some input frame
        /// </summary>
        public class FrameData {
            public ButtonSet       buttonDouble           = new ButtonSet();
            public ButtonSet       buttonDown             = new ButtonSet();
            public ButtonSet       buttonUp               = new ButtonSet();
            public ButtonSet       buttonPressed          = new ButtonSet();
            public ButtonSet       buttonLongPress         = new ButtonSet();
            
            /// <summary>
            /// Two snapshots are equal when all five sets hold the same buttons in any order; any
            /// object that is not a FrameData is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool result = obj is FrameData;
                if (result) {
                    if (!buttonDouble.SetEquals((obj as FrameData).buttonDouble)) {
                        result = false;
                    } else if (!buttonDown.SetEquals((obj as FrameData).buttonDown)) {
                        result = false;
                    } else if (!buttonUp.SetEquals((obj as FrameData).buttonUp)) {
                        result = false;
                    } else if (!buttonPressed.SetEquals((obj as FrameData).buttonPressed)) {
                        result = false;
                    } else if (!buttonLongPress.SetEquals((obj as FrameData).buttonLongPress)) {
                        result = false;
                    }
                }
                return result;
            }

            /// <summary>
            /// Combines each set's own hash in a fixed order, starting at 13 and multiplying by 7
            /// before each addition. Overflow wraps in the default unchecked context.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 13;
                hash = (hash * 7) + buttonDouble.GetHashCode();
                hash = (hash * 7) + buttonDown.GetHashCode();
                hash = (hash * 7) + buttonUp.GetHashCode();
                hash = (hash * 7) + buttonPressed.GetHashCode();
                hash = (hash * 7) + buttonLongPress.GetHashCode();
                return hash;
            }
            
            public override string ToString()
            {
                // Needs ReplayManager.instance to exist. The output follows ReplayManager.prefix
                // in the order down, pressed, up, double, long press, which differs from the field
                // order.
                string doubleStr = ReplayManager.instance.serializer.SerializeAsString(buttonDouble);
                string downStr = ReplayManager.instance.serializer.SerializeAsString(buttonDown);
                string pressedStr = ReplayManager.instance.serializer.SerializeAsString(buttonPressed);
                string upStr = ReplayManager.instance.serializer.SerializeAsString(buttonUp);
                string longPressStr = ReplayManager.instance.serializer.SerializeAsString(buttonLongPress);
                return string.Format("{0} Buttons: {1} {2} {3} {4} {5}", ReplayManager.prefix, downStr, pressedStr, upStr,
                                                                   doubleStr, longPressStr);

            }
        }
        #endregion
        #endregion
    }
}
