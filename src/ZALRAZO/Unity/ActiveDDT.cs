/*
 * Runs the handheld part of a two-piece measuring tool in XR. The user picks it up together with
 * its PassiveDDT partner, it follows the right controller, its tip snaps onto nearby control
 * nodes, and it reports the potential of the node it is snapped to. Update only does work while
 * the active user's right device is this object's own IUserDevice. In that case, each frame finds
 * the nearest control node, snaps or unsnaps, copies the node's potential and checks whether the
 * two tips touch. The active user arrives through NotifyManager messages. Pointer and trigger
 * events move state between Dropped, Stored and Handled.
 */
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity
{
    using XR;
    using XR.ElectricalSystem;

    public class ActiveDDT : ContainerItem, ISequence
    {
        /// <summary>
        /// Dropped means lying free, Stored means held by the container, and Handled means grabbed
        /// by a user.
        /// </summary>
        public enum State { Dropped, Stored, Handled }

        public State state = State.Dropped;
        public Transform snappingDetector;
        public Transform trigger;
        public Transform tip;
        public GameObject wireRolled;
        public GameObject wire;
        public GameObject wirePoint;
        public Material wireMaterial;
        /// <summary>
        /// Raised with this object and the newly snapped node, or with null when the tip unsnaps.
        /// DDTScreen listens to it.
        /// </summary>
        public ObjectsEvent OnActiveSnappedNodeChanged;

        private IUser _activeUser;
        /// <summary>
        /// Rest pose of the trigger, captured in Start. The pressed trigger is offset from this
        /// pose each frame, so the offset never accumulates.
        /// </summary>
        private IUltimateRope_Wrapper _rope;   
        private PassiveDDT _passiveDDT;
        private ElectricalNode _nearestControlNodeInRange;
        private ElectricalNode _snappedNode;
        private Potential _measuredPotential;
        private Sequence _currentSequence;
        private bool _autoTesting;

        public float measureRangeRadius = .005f;
        public float wireLength = .6f;
        private TransformData _triggerData = new TransformData();

        /// <summary>
        /// If no partner is set, finds the PassiveDDT among the children and links it back to this
        /// object. It also copies the measuring radius so both parts use the same range.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            if (!_passiveDDT)
            {
                _passiveDDT = GetComponentInChildren<PassiveDDT>();
                _passiveDDT.activeDDT = this;
                _passiveDDT.measureRangeRadius = measureRangeRadius;
            }
            _triggerData.CopyFrom(trigger);
        }

        /// <summary>
        /// Compares against this object's own IUserDevice, so snapping and trigger animation only
        /// happen while this tool is the right-hand device.
        /// </summary>
        void Update()
        {
            if (_activeUser != null && _activeUser.rightDevice == GetComponent<IUserDevice>())
            {
                DDTUpdate();
                CheckAutoTest();

                if (_activeUser is RiftUser || _activeUser is ViveUser ||_activeUser is CaveUser)
                {
                    // Slides the trigger back along local z by 0.02 per unit of trigger input. For
                    // example, an input of 0.5 moves it 0.01 behind its rest position.
                    float value = _activeUser.rightDevice.input.axisTrigger;
                    var offset = new Vector3(0, 0, -.02f * value);
                    var targetPosition = _triggerData.localPosition + offset;
                    trigger.localPosition = targetPosition;
                }

                if (_activeUser is CaveUser)
                {
                    // For CaveUser the tool is held at a fixed local offset of 0.1 on z every
                    // frame.
                    transform.localPosition = new Vector3(0, 0, .1f);
                }
            }
        }

        private void OnEnable()
        {
            NotifyManager.instance.OnMessage += OnMessage;
        }

        private void OnDisable()
        {
            // The manager instance may already be gone when this object is disabled, so
            // unsubscribing is guarded.
            if (NotifyManager.instance != null)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        /// <summary>
        /// Returns true only when a container exists and accepts this object. Otherwise the state
        /// is left as it was.
        /// </summary>
        public bool Store()
        {
            bool result = false;
            if (container != null && container.Add(this))
            {
                state = ActiveDDT.State.Stored;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The side argument is not used: the tool is always grabbed with the right hand.
        /// </summary>
        public void Grab(Side side, IUser user)
        {
            if (user != null)
            {
                IUserDevice device = user.Grab(Side.RIGHT, gameObject);
                if (device != null)
                {
                    ZALRAZO.Unity.XR.Message.OnMessageDelegate OnMessageDelegate = null;
                    // One-shot handler. It is declared null first so the lambda can unsubscribe
                    // itself. It only reacts to a "release" message for the device that made this
                    // grab.
                    OnMessageDelegate = delegate (MonoBehaviour sender, string message, object[] parameters)
                    {
                        if (message == "release" && parameters.Length > 0 && parameters[0] == device)
                        {
                            NotifyManager.instance.OnMessage -= OnMessageDelegate;
                            Release(user);
                        }
                    };

                    NotifyManager.instance.OnMessage += OnMessageDelegate;

                    NotifyManager.highlight.Off(gameObject);
                    state = State.Handled;

                    // Hides the right controller model and ray for all users except ClassicUser,
                    // so the tool appears in their place.
                    if (!(user is ClassicUser)) 
                    {
                        user.SetControllerVisible(Side.RIGHT, false);
                        user.SetRayVisible(Side.RIGHT, false);
                    }
                    
                    // The collider is turned off while the tool is held and turned back on in
                    // Release.
                    GetComponent<Collider>().enabled = false;
                    if (wireRolled)
                    {
                        wireRolled.SetActive(false);
                    }
                    if (user is CaveUser)
                    {
                        transform.localPosition = new Vector3(0, 0, .1f);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes Grab. When the left hand holds a DeviceDDT, the partner is released as well and
        /// placed next to this tool. The controller and ray are restored on the current active
        /// user, not on the user passed in.
        /// </summary>
        public void Release(IUser user)
        {
            state = State.Dropped;

            if (user.leftDevice is DeviceDDT)
            {
                user.Release(_passiveDDT.gameObject);
                _passiveDDT.PlacePassiveDDTWithActiveDDT();
            }

            _activeUser.SetControllerVisible(Side.RIGHT, true);
            _activeUser.SetRayVisible(Side.RIGHT, true);
            GetComponent<Collider>().enabled = true;

            if (wireRolled)
            {
                wireRolled.SetActive(true);
            }

            // Goes back into the container on release unless the container is bypassed.
            if (active && container && !bypassContainer)
            {
                Store();
            }
        }

        public void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (sender is NotifyManager)
            {
                // Only active-user changes sent by the NotifyManager itself update the cached
                // user.
                if (message == "active_user_change" && parameters[0] is IUser)
                {
                    _activeUser = parameters[0] as IUser;
                }
            }
        }

        /// <summary>
        /// Snapping is limited to tracked-controller users. For all other users, the potential
        /// follows only a node that is already snapped.
        /// </summary>
        private void DDTUpdate()
        {
            _nearestControlNodeInRange = FindNearestControlNodeInRange();

            if (_activeUser is RiftUser || _activeUser is ViveUser || _activeUser is CaveUser)
            {
                SnapActiveDDTOnControlNode();
            }

            if (_snappedNode)
            {
                _measuredPotential = _snappedNode.potential;
            }
            else
            {
                // With no snapped node, the reading is Potential.None.
                _measuredPotential = Potential.None;
            }
        }

        private ElectricalNode FindNearestControlNodeInRange()
        {
            ElectricalNode nearestControlNodeInRange = null;

            // The search threshold starts at the radius and shrinks to each accepted distance, so
            // the closest node within range wins. For example, with radius 0.005 and nodes at
            // 0.004 and then 0.003, the second node is kept. Because the test uses <=, a later
            // node at an equal distance replaces an earlier one. Returns null when no node is in
            // range.
            float distanceToNearestNode = measureRangeRadius;
  
            foreach (ElectricalNode n in ElectricalSystemManager.controlNodes)
            {
                if (Vector3.Distance(n.transform.position, snappingDetector.position) <= distanceToNearestNode)
                {
                    nearestControlNodeInRange = n;
                    distanceToNearestNode = Vector3.Distance(nearestControlNodeInRange.transform.position, snappingDetector.position);
                }
            }

            return nearestControlNodeInRange;
        }

        private void SnapActiveDDTOnControlNode()
        {
            // Not snapped yet: snapping starts as soon as a node is in range.
            if (!_snappedNode)
            {
                if (_nearestControlNodeInRange)
                {
                    // Detaches the detector from the tip so it keeps following this object's
                    // parent. The detector then marks where the hand really is while the body is
                    // pulled onto the node.
                    snappingDetector.parent = transform.parent;
                    _snappedNode = _nearestControlNodeInRange;

                    if (OnActiveSnappedNodeChanged != null)
                    {
                        OnActiveSnappedNodeChanged(this, _snappedNode);
                    }

                    if (_activeUser is ViveUser)
                    {
                        ISteamVR_Wrapper steamVR = _activeUser.transform.GetComponent<ISteamVR_Wrapper>();
                        steamVR.HapticFeedback(steamVR.right, 500);
                    }
                }
            }
            else
            {
                // Snapped: each frame the whole body is shifted so the tip sits exactly on the
                // node.
                transform.position += _snappedNode.transform.position - tip.position;
                float distance = Vector3.Distance(snappingDetector.position, tip.position);
                // Unsnaps when the hand has moved more than 0.02 away from the tip. A trigger held
                // at 0.8 or more keeps the tool snapped however far the hand drifts.
                if (distance > .02f && _activeUser.rightDevice.input.axisTrigger < .8f)
                {
                    // Reattaching the detector to the tip and zeroing both local positions returns
                    // the tool to the hand.
                    snappingDetector.parent = tip;
                    snappingDetector.localPosition = Vector3.zero;
                    transform.localPosition = Vector3.zero;
                    _snappedNode = null;

                    if (OnActiveSnappedNodeChanged != null)
                    {
                        OnActiveSnappedNodeChanged(this, _snappedNode);
                    }
                }
            }
        }

        /// <summary>
        /// The two tips touching within the measuring radius counts as an auto test.
        /// </summary>
        private void CheckAutoTest()
        {
            if (Vector3.Distance(_passiveDDT.tip.position, tip.position) <= measureRangeRadius)
            {
                autoTesting = true;
            }
            else
            {
                autoTesting = false;
            }
        }

        public bool autoTesting
        {
            get { return _autoTesting; }
            // Acts only when the value changes. "onAutoTest" is sent once per contact, on the
            // change from false to true.
            set
            {
                if (_autoTesting != value)
                {
                    _autoTesting = value;
                    if (value)
                    {
                        NotifyManager.SendMessage(this, "onAutoTest");
                    }
                }
            }
        }

        public Potential measuredPotential
        {
            get { return _measuredPotential; }
        }

        public ElectricalNode snappedNode
        {
            get { return _snappedNode; }
        }

        /// <summary>
        /// Both sequence methods do nothing while no sequence is set.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
            }
        }

        #region IPointerHandler

        /// <summary>
        /// Dereferences userDevice, so callers must pass a device despite the default of null.
        /// </summary>
        bool OnPointerEnter(IUserDevice userDevice = null)
        {
            bool result = false;
                       
            //handle 2h ddt
            if (userDevice.activeUser != null)
            {
                // Taking the tool uses both hands, so the pointer only counts when both of the
                // user's devices are DeviceDefault.
                bool isValid = (userDevice.activeUser.rightDevice is DeviceDefault) && (userDevice.activeUser.leftDevice is DeviceDefault);

                result |= isValid && Target.ValidateInteraction(PointerEvent.ENTER, this, typeof(ITargetDefault), userDevice);
                if (result)
                {
                    if (tooltip != null && message != null)
                    {
                        tooltip.text = message.Trim();
                        // The tooltip is shown only when the trimmed message is longer than one
                        // character.
                        if (tooltip.text.Length > 1)
                        {
                            tooltip.Show();
                        }
                    }
                }
                // Writes one log line for each target type of the device.
                foreach (System.Type type in userDevice.targetTypes)
                {
                    Debug.LogFormat("{0} OnPointerEnter on {1}", ReplayManager.prefix, this.GetName());
                }
            }
            
            return result;
        }

        /// <summary>
        /// Unlike OnPointerEnter, this does not require both hands to be free.
        /// </summary>
        bool OnPointerExit(IUserDevice userDevice = null)
        {
            bool result = false;

            result |= Target.ValidateInteraction(PointerEvent.EXIT, this, typeof(ITargetDefault), userDevice);
            if (result)
            {
                if (tooltip != null)
                {
                    tooltip.Hide();
                }
            }

            return result;
        }

        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool result = false;

            switch (pointer)
            {
                case PointerEvent.ENTER:
                    result = OnPointerEnter(userDevice);
                    break;

                // Staying on the object always counts as handled.
                case PointerEvent.STAY:
                    result = true;
                    break;

                case PointerEvent.EXIT:
                    result = OnPointerExit(userDevice);
                    break;

                default:
                    break;
            }

            return result;
        }

        #endregion

        #region IInteractionHandler

        public override void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                // Reacts only on the frame the trigger button goes down.
                if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER))
                {
                    bool isValid = (userDevice.activeUser.rightDevice is DeviceDefault) && (userDevice.activeUser.leftDevice is DeviceDefault);

                    if (isValid)
                    {
                        switch (state)
                        {
                            case ActiveDDT.State.Stored:
                                
                                // Grabbing from storage only happens after the container releases
                                // the object.
                                if (container != null && container.Remove(this))
                                {
                                    NotifyManager.highlight.Off(_passiveDDT.gameObject);

                                    // The grab order depends on which hand pressed. A right-hand
                                    // press grabs the partner into the left hand first, and a
                                    // left-hand press grabs this tool first.
                                    if (userDevice.side == Side.RIGHT)
                                    {
                                        _passiveDDT.Grab(Side.LEFT, userDevice.activeUser);
                                        Grab(Side.RIGHT, userDevice.activeUser);
                                    }
                                    else
                                    {
                                        Grab(Side.RIGHT, userDevice.activeUser);
                                        _passiveDDT.Grab(Side.LEFT, userDevice.activeUser);
                                    }
                                    // If the grab did not succeed, the item is put back into the
                                    // container, or counts as dropped if the container refuses it.
                                    if (state != State.Handled)
                                    {
                                        Debug.Log("{0} Grab failed - return to stored state");
                                        if (!Store())
                                        {
                                            state = State.Dropped;
                                        }
                                    }
                                }                                                                                     
                                break;

                            // A dropped tool is picked up the same way but without touching the
                            // container. A Handled tool ignores the trigger.
                            case ActiveDDT.State.Dropped:
                                if (userDevice.side == Side.RIGHT)
                                {
                                    _passiveDDT.Grab(Side.LEFT, userDevice.activeUser);
                                    Grab(Side.RIGHT, userDevice.activeUser);
                                }
                                else
                                {
                                    Grab(Side.RIGHT, userDevice.activeUser);
                                    _passiveDDT.Grab(Side.LEFT, userDevice.activeUser);
                                }                                
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
