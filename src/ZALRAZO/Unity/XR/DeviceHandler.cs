/*
 * A device for held objects that can be thrown. It targets ITargetHandler objects, measures its
 * own velocity, and on release either keeps that velocity or applies a charged force along the
 * user's right-hand ray. Update eases the rotation while the object is held and takes velocity
 * samples. In the replay loop, recording chooses the target by raycast, replaying restores it from
 * saved ids, and ReplayUpdate works out charging and release from the action and grab buttons.
 * chargingTime also serves as a flag: zero means no charge is in progress.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Handler (DeviceHandler)")]
    public class DeviceHandler : DeviceBase, IReplayable
    {
        [HeaderAttribute("Handler Settings")]
        public bool reorient = true;
        /// <summary>
        /// minForce is the force a charge starts at when action is pressed, and maxForce is where
        /// charging stops.
        /// </summary>
        public float minForce = 500f;
        public float maxForce = 5000f;
        /// <summary>
        /// Force added per second while action is held, once chargingMinTime has passed.
        /// </summary>
        public float forceChargePerSec = 500f;
        /// <summary>
        /// Minimum number of seconds between two velocity samples.
        /// </summary>
        public float updateVelocityTime = 0.02f;
        /// <summary>
        /// Seconds action must be held before charging begins. Releasing sooner drops the object
        /// with its tracked velocity instead of applying force.
        /// </summary>
        public float chargingMinTime = 0.5f;

        private ITargetHandler _target;

        /// <summary>
        /// Time of the last velocity sample, measured in timeSinceLevelLoad.
        /// </summary>
        private float velocityTime = 0f;
        private Vector3 lastPosition = new Vector3();
        private Vector3 currentVelocity = new Vector3();

        private float currentForce = 0f;
        /// <summary>
        /// timeSinceLevelLoad at the action press that started the charge. A value of 0 means no
        /// charge is in progress.
        /// </summary>
        private float chargingTime = 0f;

        public override List<Type> targetTypes
        {
            get
            {
                if (_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(ITargetHandler));
                }

                return _targetTypes;
            }
        }

        protected override void ClearTargets()
        {
            target = null;
        }

        private ITargetHandler target
        {
            get
            {
                return _target;
            }

            // Unlike the other devices, the setter only stores the value: no pointer events,
            // activeTargets changes or highlighting.
            set
            {
                if (_target != value)
                {
                    _target = value;
                }
            }
        }

        public override Highlight.Color highlightColor
        {
            get
            {
                // Highlight.Color.HandlerReady is a particular color for devices 
                // what occupies the handlers and can occupy objects linked, 
                // this is present in the condition of occupation and catch
                return Highlight.Color.HandlerReady; 
            }
			
            set
            {
                //Nothing to do. See getter
            }
        }

        #region IReplayable implementation
        void Reset()
        {
            GenerateReplayId();
        }
		
        void Start()
        {
            ReplayManager.instance.Register(this);
        }

        void Update()
        {
            if (activeUser != null && this.reorient)
            {
                // While held, the rotation moves a deltaTime fraction of the remaining way toward
                // a fixed rotation each frame.
                this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.Euler(Vector3.up), Time.deltaTime);
            }
            UpdateVelocity();
        }

        /// <summary>
        /// Updates the velocity.
        /// </summary>
        private void UpdateVelocity()
        {
            // A sample is taken only once more than updateVelocityTime has passed, so the velocity
            // is averaged over that window. For example, moving 0.1 units over 0.025 s gives a
            // speed of 4 units per second.
            float deltaTime = Time.timeSinceLevelLoad - this.velocityTime;
            if (deltaTime > this.updateVelocityTime)
            {
                this.currentVelocity = (this.transform.position - this.lastPosition) / deltaTime;
                this.lastPosition = this.transform.position;
                this.velocityTime = Time.timeSinceLevelLoad;
            }
        }

        /// <summary>
        /// Unregisters only when a manager exists, so destroying this device does not create one.
        /// </summary>
        void OnDestroy()
        {
            if (ReplayManager.isInstantiated)
            {
                ReplayManager.instance.Unregister(this);
            }
        }
        public void ReplayAwake() { }
        public void ReplayPreUpdate() { }

        /// <summary>
        /// Recording needs an active device, an unlocked user and active input. Otherwise the
        /// target is kept, not cleared.
        /// </summary>
        public void ReplayUpdateRecording()
        {
            if(active && activeUser != null && !activeUser.locked && input.active){
                if (targetLocked) { }
                else
                {
                    target = this.RaycastWith<ITargetHandler>();
                }                
            }
        }

        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                target = ReplayManager.GetOrCreateInstance().GetReplayObjectComponent<ITargetHandler>(data.fd1.target);
            }
        }

        public void ReplayUpdate()
        {
            if (targeterReady)
            {
                if (target != null)
                    target.OnInteract(this);
                // Pressing action starts a charge at minForce and records the start time.
                if (input.buttonDown.Contains(ButtonID.action))
                {
                    currentForce = minForce;
                    chargingTime = Time.timeSinceLevelLoad;
                }

                if (chargingTime > 0f)
                {
                    // Example: with minForce 500, a charge rate of 500 per second and a minimum
                    // time of 0.5 s, holding for 2.5 s charges for 2 s and gives about 1500. One
                    // frame can push past maxForce, and the next frame sets it back to maxForce.
                    if (input.buttonPressed.Contains(ButtonID.action) && (Time.timeSinceLevelLoad - chargingTime) >= chargingMinTime)
                    {
                        if (currentForce < this.maxForce)
                        {
                            currentForce += forceChargePerSec * Time.deltaTime;
                        }
                        else
                        {
                            currentForce = maxForce;
                        }
                    }

                    if (input.buttonUp.Contains(ButtonID.action))
                    {
                        // The direction is read before Release is called.
                        Vector3 shootDirection = activeUser.GetRay(Side.right, RaycastPass.Actuator).direction;
                        activeUser.Release(gameObject);
                        Rigidbody rigidBody = this.gameObject.GetComponent<Rigidbody>();
                        if (rigidBody)
                        {
                            float deltaTime = Time.timeSinceLevelLoad - chargingTime;
                            // A release before chargingMinTime keeps the tracked velocity.
                            // Otherwise AddForce pushes along the ray, scaled by the charged
                            // amount.
                            if (deltaTime < chargingMinTime)
                            {
                                rigidBody.velocity = currentVelocity;
                            }
                            else
                            {
                                Vector3 direction = shootDirection * currentForce;
                                rigidBody.AddForce(direction);
                            }
                        }

                        // Ends the charge, so the next release needs a new action press.
                        chargingTime = 0f;
                    }
                }

                // Letting go of grab drops the object with its tracked velocity and cancels any
                // charge.
                if (input != null && input.buttonUp.Contains(ButtonID.grab))
                {
                    activeUser.Release(gameObject);
                    Rigidbody rigidBody = this.gameObject.GetComponent<Rigidbody>();
                    if (rigidBody)
                    {
                        rigidBody.velocity = currentVelocity;
                    }

                    chargingTime = 0f;
                }
            }
            else
            {
                // A targeter that is not ready cancels any charge in progress.
                if (chargingTime > 0f)
                {
                    chargingTime = 0f;
                }
            }
        }

        public void ReplayPostUpdate() { }

        public void SaveData(long tick, long subtick)
        {
            // A new FrameData is created for every save, unlike the cached instance other devices
            // use.
            FrameData newFrameData = new FrameData();
            newFrameData.target = ReplayManager.GetOrCreateInstance().GetReplayUniqueId(target);
            data.SaveFrame(tick, subtick, newFrameData);
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            // The ratio argument is not passed on; 0 is passed instead, and the result is ignored.
            if(data.LoadFrame(tick, subtick, 0)){}
        }

        private class FrameData
        {
            public string target;

            public override bool Equals(object obj)
            {
                bool ret = obj is FrameData;
                if (ret && target != (obj as FrameData).target) { ret = false; }

                return ret;
            }

            public override int GetHashCode()
            {
                int hash = 13;
                // A null target id hashes as 0, as Equals accepts it.
                hash = (hash * 7) + (target == null ? 0 : target.GetHashCode());
                return hash;
            }

            public override string ToString()
            {
                return string.Format("{0} modular: {1}",
                    ReplayManager.prefix,
                    target);
            }
        }

        private ReplayData<FrameData> data = new ReplayData<FrameData>();

        public IReplayData replayData
        {
            get
            {
                return data;
            }

            set
            {
                data = value as ReplayData<FrameData>;
            }
        }

        public string replayId
        {
            get
            {
                return _replayId;
            }

            set
            {
                _replayId = value;
            }
        }
        #endregion
    }
}
