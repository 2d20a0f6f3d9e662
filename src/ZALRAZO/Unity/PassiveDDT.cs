/*
 * Lets a user pick this object up together with its ActiveDDT, animates its trigger, pins its tip
 * onto a nearby electrical control node to read that node's potential, and puts it back when
 * released. Start records the trigger's rest pose and the object's scene pose, and OnMessage
 * tracks the active user. Update runs only while that user's left device is this object: each
 * frame DDTUpdate finds the nearest node, copies the snapped node's potential and, for Rift, Vive
 * and Cave users, attaches or detaches the tip. OnInteract grabs both objects, and a release
 * message tweens this one back to its saved pose.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Unity.XR.ElectricalSystem;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity {
    public class PassiveDDT : XR.ContainerItem, XR.ITargetDefault, ISequence {
        public Transform snappingDetector;
        public Transform trigger;
        public Transform tip;
        public GameObject wirePoint;

        /// <summary>
        /// Raised with this object and the new node whenever the tip attaches to a node, and again
        /// with null when it detaches.
        /// </summary>
        public ObjectsEvent OnPassiveSnappedNodeChanged;
        
        /// <summary>
        /// Set only from "active_user_change" messages in OnMessage; Update does nothing until one
        /// has arrived.
        /// </summary>
        private XR.IUser _activeUser;
        private ActiveDDT _activeDDT;
        private ElectricalNode _nearestControlNodeInRange;
        private ElectricalNode _snappedNode;
        /// <summary>
        /// Search radius in world units around snappingDetector; a control node counts as in range
        /// only within this distance.
        /// </summary>
        private float _measureRangeRadius = .005f;
        private Potential _measuredPotential;

        private Sequence _currentSequence;
        /// <summary>
        /// Pose saved by SaveTransform at Start; RestoreTransform tweens back to it and skips the
        /// tween while it is still null.
        /// </summary>
        private TransformData _transformData;
        /// <summary>
        /// Rest local pose of the trigger, so the press offset in Update is always applied from the
        /// same origin rather than piling up each frame.
        /// </summary>
        private TransformData _triggerData = new TransformData();

        public ActiveDDT activeDDT { get { return _activeDDT; } set { _activeDDT = value; } }
        public Potential measuredPotential { get { return _measuredPotential; } set { _measuredPotential = value; } }
        public ElectricalNode snappedNode { get { return _snappedNode; } }
        public float measureRangeRadius { get { return _measureRangeRadius; } set { _measureRangeRadius = value; } }

        protected override void Start() {
            // Must run before anything moves the trigger, since later frames offset from this
            // recorded rest position.
            _triggerData.CopyFrom(trigger);
            SaveTransform();
        }

        void Update() {
            // GetComponent<XR.IUserDevice>() is looked up on this object, so all per-frame logic
            // runs only while this object is the active user's left device.
            if(_activeUser != null && _activeUser.leftDevice == GetComponent<XR.IUserDevice>()) {

                DDTUpdate();
                
                if (_activeUser is XR.RiftUser || _activeUser is XR.ViveUser || _activeUser is XR.CaveUser) {
                    float pressure = _activeUser.leftDevice.input.axisTrigger;
                    // The trigger slides back along local Z by up to 0.02 in proportion to the
                    // trigger axis; for example a pressure of 0.5 moves it -0.01 from rest.
                    Vector3 addPos = new Vector3(0, 0, -0.02f * pressure);
                    Vector3 newPos = _triggerData.localPosition + addPos;
                    trigger.localPosition = newPos;
                }

                // Cave users get the local offset (0, 0, 0.1) forced every frame, the same offset
                // Grab applies once.
                if(_activeUser is XR.CaveUser) {
                    transform.localPosition = new Vector3(0, 0, 0.1f);
                }
            }
        }

        void OnEnable() {
            XR.NotifyManager.instance.OnMessage += OnMessage;
        }

        void OnDisable() {
            if (XR.NotifyManager.instance != null) {
                // Unsubscribes only while a manager instance still exists, so disabling does not
                // dereference a missing manager.
                XR.NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        public void Grab(XR.Side side, XR.IUser user) {
            if(user != null) {
                // Always grabs with the left side, whatever side was passed in; nothing further
                // happens unless the user returns a device.
                XR.IUserDevice device = user.Grab(XR.Side.Left, gameObject, true, true);
                if (device != null) {
                    // The delegate is declared before it is assigned so the lambda can unsubscribe
                    // itself; it reacts only to a "release" whose first parameter is the device
                    // from this grab, then calls Release once.
                    XR.Message.OnMessageDelegate releaseDelegate = null;
                    releaseDelegate = (MonoBehaviour sender, string message, object[] parameters) => {
                        if (message == "release" && parameters.Length > 0 && parameters[0] == device) {
                            XR.NotifyManager.instance.OnMessage -= releaseDelegate;
                            Release(user);
                        }
                    };
                    XR.NotifyManager.instance.OnMessage += releaseDelegate;
                    XR.NotifyManager.highlight.Off(gameObject);

                    if (!(user is XR.ClassicUser)) {
                        user.SetControllerVisible(XR.Side.Left, false);
                        user.SetRayVisible(XR.Side.Left, false);
                    }
                    // The collider stays off while held and is turned back on in
                    // PlacePassiveDDTWithActiveDDT.
                    GetComponent<Collider>().enabled = false;

                    if (user is XR.CaveUser) {
                        transform.localPosition = new Vector3(0, 0, 0.1f);
                    }
                }
            }
        }

        public void PlacePassiveDDTWithActiveDDT() {
            // Acts on _activeUser rather than on the user passed to Release, so it relies on the
            // active user having been set.
            _activeUser.SetControllerVisible(XR.Side.Left, true);
            _activeUser.SetRayVisible(XR.Side.Left, true);
            GetComponent<Collider>().enabled = true;
            RestoreTransform();
        }

        public void Release(XR.IUser user) {
            PlacePassiveDDTWithActiveDDT();
            if (user.rightDevice is XR.DeviceDDT) {
                // The ActiveDDT is released as well only when the user's right device is a
                // DeviceDDT.
                user.Release(_activeDDT.gameObject, true);
            }
        }

        public void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {
            // parameters[0] is read with no length check, so this message must carry at least one
            // argument.
            if (sender is XR.NotifyManager && message == "active_user_change" && parameters[0] is XR.IUser) {
                _activeUser = parameters[0] as XR.IUser;
            }
        }

        void DDTUpdate() {
            // Recomputed every frame even while snapped, but it is used only to choose a node when
            // nothing is snapped yet.
            _nearestControlNodeInRange = FindNearestControlNodeInRange();
            
            if (_snappedNode) {
                _measuredPotential = _snappedNode.potential;
            }
            else {
                // With no snapped node the reading falls back to Potential.None rather than
                // keeping the last value.
                _measuredPotential = Potential.None;
            }
            
            if(_activeUser is XR.RiftUser || _activeUser is XR.ViveUser || _activeUser is XR.CaveUser) {
                SnapActiveVATOnControlNode();
            }
        }

        ElectricalNode FindNearestControlNodeInRange() {
            ElectricalNode closestNode = null;
            // The radius is the starting bound, and each match tightens it to that node's
            // distance, so only a nearer node can replace the current one; with nodes at 0.004 and
            // 0.002 under a 0.005 radius the 0.002 node wins, and a later node at exactly the same
            // distance replaces an earlier one.
            float minDistance = _measureRangeRadius;

            foreach (ElectricalNode node in ElectricalSystemManager.controlNodes) {
                if (Vector3.Distance(node.transform.position, snappingDetector.position) <= minDistance) {
                    closestNode = node;
                    minDistance = Vector3.Distance(closestNode.transform.position, snappingDetector.position);
                }
            }

            return closestNode;
        }

        void SnapActiveVATOnControlNode() {
            
            //Snap la VAT sur le Node
            if (!_snappedNode) {
                if (_nearestControlNodeInRange) {
                    // The parent setter keeps the world position, so moving the detector onto this
                    // object's parent leaves it following the hand while the body below is pinned
                    // to the node.
                    snappingDetector.parent = transform.parent;
                    _snappedNode = _nearestControlNodeInRange;

                    OnPassiveSnappedNodeChanged?.Invoke(this, _snappedNode);

                    if (_activeUser is XR.ViveUser) {
                        ISteamVR_Wrapper wrapper = _activeUser.transform.GetComponent<ISteamVR_Wrapper>();
                        // Vive users get a haptic pulse of 500 on the wrapper's right device at
                        // the moment of snapping.
                        wrapper.HapticFeedback(wrapper.right, 500);
                    }
                }
            }
            
            //Modifie la position de la VAT en fonction du node sur lequel elle est snappé
            else {
                // Each frame the whole object shifts by the gap between node and tip, so the tip
                // stays on the node however the hand moves.
                transform.position += _snappedNode.transform.position - tip.position;
                
                //Si on tire sur la pointe, la VAT se détache du point de mesure
                float movementDistance = Vector3.Distance(snappingDetector.position, tip.position);
                // It detaches only when the hand-following detector is more than 0.02 from the
                // pinned tip and the trigger axis is below 0.8; holding the trigger at 0.8 or more
                // keeps it snapped however far the hand pulls.
                if (movementDistance > 0.02f && _activeUser.leftDevice.input.axisTrigger < 0.8f) {
                    // The detector goes back under the tip at zero offset and the body returns to
                    // its local origin, ready for the next snap.
                    snappingDetector.parent = tip;
                    snappingDetector.localPosition = Vector3.zero;
                    transform.localPosition = Vector3.zero;
                    _snappedNode = null;
                    
                    OnPassiveSnappedNodeChanged?.Invoke(this, _snappedNode);
                }
            }
        }
        
        void RestoreTransform() {
            if (_transformData != null) {
                // Any running tweens on this transform are stopped first so they do not fight the
                // return animation.
                transform.DOKill();
                transform.parent = _transformData.parent;
                // Rotation, position and scale are joined into one sequence, so all three run in
                // parallel over one second with an InBack ease.
                Sequence sequence = DOTween.Sequence();
                sequence.Append(transform.DOLocalRotate(_transformData.localRotation.eulerAngles, 1f).SetEase(Ease.InBack));
                sequence.Join(transform.DOLocalMove(_transformData.localPosition, 1f).SetEase(Ease.InBack));
                sequence.Join(transform.DOScale(_transformData.scale, 1f).SetEase(Ease.InBack));
                // Stored so Kill and Complete act on this return animation.
                _currentSequence = sequence;
            }
        }
        
        void SaveTransform() {
            // Stops any return animation still running so the pose copied next is not a point
            // mid-tween.
            Kill();
            _transformData = new TransformData();
            _transformData.CopyFrom(transform);
        }
        
        #region ISequence interface
        public void Kill(bool complete = false) {
            if (_currentSequence != null) {
                _currentSequence.Kill(complete);
            }
        }

        public void Complete(bool withCallbacks = true) {
            if (_currentSequence != null) {
                _currentSequence.Complete(withCallbacks);
            }
        }
        #endregion
        #region ITargetDefault interface
        bool OnPointerEnter(XR.IUserDevice userDevice = null) {
            bool validInteraction = false;
            if (userDevice.activeUser != null) {
                bool bothControllers = userDevice.activeUser.rightDevice is XR.DeviceDefault && userDevice.activeUser.leftDevice is XR.DeviceDefault;
                validInteraction |= bothControllers && XR.Target.ValidateInteraction(XR.PointerEvent.Enter, this, typeof(XR.ITargetDefault), userDevice);
                // Only a valid enter with both a tooltip and a message on the ActiveDDT highlights
                // the ActiveDDT's object rather than this one and fills its tooltip.
                if (validInteraction && activeDDT.tooltip != null && activeDDT.message != null) {
                    XR.NotifyManager.highlight.On(activeDDT.gameObject, XR.Highlight.Color.Yellow, true, true);
                    activeDDT.tooltip.text = activeDDT.message.Trim();
                    // After trimming, the tooltip is shown only when the text has more than one
                    // character.
                    if (activeDDT.tooltip.text.Length > 1) {
                        activeDDT.tooltip.Show();
                    }
                }

                foreach (Type type in userDevice.targetTypes) {
                    Debug.LogFormat("{0} OnPointerEnter on {1}", XR.ReplayManager.prefix, this.GetName());
                }
            }

            return validInteraction;
        }

        bool OnPointerExit(XR.IUserDevice userDevice = null) {
            bool validInteraction = false;
            // Unlike enter, exit does not require both controllers to be default devices; a valid
            // exit removes the ActiveDDT's highlight and hides its tooltip.
            validInteraction |= XR.Target.ValidateInteraction(XR.PointerEvent.Exit, this, typeof(XR.ITargetDefault), userDevice);
            if (validInteraction) {
                XR.NotifyManager.highlight.Off(activeDDT.gameObject);
                if (activeDDT.tooltip != null) {
                    activeDDT.tooltip.Hide();
                }
            }

            return validInteraction;
        }

        public override bool OnPointer(XR.PointerEvent pointer, XR.IUserDevice userDevice = null) {
            bool validInteraction = false;
            switch (pointer) {
                case XR.PointerEvent.Enter:
                    validInteraction = OnPointerEnter(userDevice);
                    break;
                case XR.PointerEvent.Hover:
                    // Hover is always accepted without any validation.
                    validInteraction = true;
                    break;
                case XR.PointerEvent.Exit:
                    validInteraction = OnPointerExit(userDevice);
                    break;
            }
            return validInteraction;
        }

        public override void OnInteract(XR.IUserDevice userDevice) {
            if (XR.Target.ValidateDevice(this, typeof(XR.ITargetDefault), userDevice) && userDevice.input.buttonDown.Contains(XR.ButtonID.MainButton)) {
                // Grabbing needs both of the user's devices to be DeviceDefault, so it cannot
                // start while either hand already holds something else.
                bool bothControllers = userDevice.activeUser.rightDevice is XR.DeviceDefault && userDevice.activeUser.leftDevice is XR.DeviceDefault;
                if (bothControllers) {
                    // This object always goes to the left hand and the ActiveDDT to the right;
                    // only the order of the two grabs depends on which side pressed.
                    switch (activeDDT.state) {
                        case ActiveDDT.State.Stored:
                            if(activeDDT.container != null) {
                                // Taking the ActiveDDT out of its container comes first; if
                                // removal fails it is added back and nothing is grabbed.
                                if (activeDDT.container.Remove(_activeDDT)) {
                                    if (userDevice.side == XR.Side.Right) {
                                        Grab(XR.Side.Left, userDevice.activeUser);
                                        _activeDDT.Grab(XR.Side.Right, userDevice.activeUser);
                                    }
                                    else {
                                        _activeDDT.Grab(XR.Side.Right, userDevice.activeUser);
                                        Grab(XR.Side.Left, userDevice.activeUser);
                                    }
                                }
                                else {
                                    activeDDT.container.Add(_activeDDT);
                                }
                            }
                            break;
                        case ActiveDDT.State.Dropped:
                            if (userDevice.side == XR.Side.Right) {
                                Grab(XR.Side.Left, userDevice.activeUser);
                                _activeDDT.Grab(XR.Side.Right, userDevice.activeUser);
                            }
                            else {
                                _activeDDT.Grab(XR.Side.Right, userDevice.activeUser);
                                Grab(XR.Side.Left, userDevice.activeUser);
                            }
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
