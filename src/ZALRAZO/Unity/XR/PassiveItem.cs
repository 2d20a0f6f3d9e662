/*
 * Makes an object that can be picked up and released. Grabbing saves and removes its Rigidbody and
 * hands the object to the user; the matching release message adds a Rigidbody back with the saved
 * settings. While activeUser is set, Update turns the object toward that user's head, or to a
 * fixed local rotation, and can pin its local position every frame.
 */
using System;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Target/Passive Item [ITargetDefault]")]
    public class PassiveItem : MonoBehaviour, ITargetDefault, IUserItem
    {
        public bool applyCustomRotation;
        public bool applyCustomPosition;
        public Vector3 customRotation;
        public Vector3 customPosition;
        /// <summary>
        /// Settings of the removed Rigidbody, kept between Grab and Release; null when there is
        /// nothing to restore.
        /// </summary>
        private RigidbodyAttributes rigidbodySettings;
        private IUser _activeUser = null;
        [SerializeField] private bool _active = true;
        
        public bool lookAtUser = true;
        
        public IUser activeUser 
        { 
            get => _activeUser;
            set => _activeUser = value; 
        }

        public bool active
        {
            get => _active;
            set => _active = value;
        }

        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool valid = false;


            valid |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);


            return valid;
        }

        /// <summary>
        /// Facing the head takes priority, so applyCustomRotation matters only when lookAtUser is
        /// off. Nothing happens while activeUser is null.
        /// </summary>
        private void Update()
        {
            if (activeUser != null)
            {
                if (lookAtUser)
                {
                    transform.LookAt(activeUser.head.transform.position);
                }
                else if (applyCustomRotation)
                {
                    transform.localEulerAngles = customRotation;
                }

                if (applyCustomPosition)
                {
                    transform.localPosition = customPosition;
                }
            }
        }
        
        /// <summary>
        /// The two buttons are checked separately, so if both are pressed in the same input, the
        /// grab runs first and then the release.
        /// </summary>
        public void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                if (userDevice.input.buttonDown.Contains(ButtonID.Grab))
                {
                    gameObject.transform.DOKill();
                    Grab(userDevice.side, userDevice.activeUser);
                }

                if (userDevice.input.buttonDown.Contains(ButtonID.Touchpad))
                {
                    NotifyManager.instance.activeUser.Release(gameObject, true);
                }
            }
        }
        /// <summary>
        /// Saves and removes the Rigidbody, then grabs with the user's hand on the given side. The
        /// returned device identifies the matching release message.
        /// </summary>
        private void Grab(Side side, IUser user)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if(rb)
            {
                rigidbodySettings = new RigidbodyAttributes(rb);
                Destroy(rb);
            }
            var device = user.Grab(side, gameObject);
            Message.OnMessageDelegate messageDelegate = null;

            // The handler removes itself on the first release for this device, so each grab
            // restores the Rigidbody at most once.
            messageDelegate = (sender, message, parameters) =>
            {
                if (message == "release" && parameters.Length > 0 && parameters[0] == device)
                {
                    NotifyManager.instance.OnMessage -= messageDelegate;
                    Release();
                }
            };

            NotifyManager.instance.OnMessage += messageDelegate;

            if (this.applyCustomPosition)
            {
                this.transform.DOKill();
            }
        }

        /// <summary>
        /// Does nothing if the object had no Rigidbody when it was grabbed.
        /// </summary>
        private void Release()
        {
            if (rigidbodySettings != null)
            {
                Rigidbody rb = gameObject.AddComponent<Rigidbody>();
                rigidbodySettings.CopyTo(rb);
                rigidbodySettings = null;
            }
        }
        
    }
        
}
