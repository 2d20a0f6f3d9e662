/*
 * Lets a hand controller pick up the eraser device on the same GameObject. On a grip press it
 * saves the current transform, hides that hand's controller, grabs the eraser, sends a tablet_lock
 * message, disables the eraser's collider and snaps it to the hand with zero local offset.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Eraser : MonoBehaviour, ITargetDefault
    {
        private DeviceEraser _device; 
        [SerializeField] private bool _active = true;
        public bool active { get => _active; set => _active = value; }

        void Start()
        {
            _device = GetComponent<DeviceEraser>();
        }
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            var r = false;
            // Unlike the color picker and tape, no UI check gates this, so the result is only the
            // validation outcome.
            r |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return r;
        }

        public void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice) && userDevice.input.buttonDown.Contains(ButtonID.grip))
            {
                // Copied before the device is reparented, so it holds the pickup pose.
                _device.initialTransform.CopyFrom(transform);

                userDevice.activeUser.SetControllerVisible(userDevice.side, false);
                var parent = userDevice.activeUser.GetHand(userDevice.side).transform;

                userDevice.activeUser.Grab(userDevice.side, _device.gameObject, animated: false);
                NotifyManager.SendMessage(this, "tablet_lock");
                _device.SetColliderActive(false);

                _device.transform.SetParent(parent);
                _device.transform.localPosition = Vector3.zero;
                _device.transform.localRotation = Quaternion.identity;
            }
        }
    }
}
