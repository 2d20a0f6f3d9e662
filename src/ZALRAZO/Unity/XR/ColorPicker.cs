/*
 * Lets a hand controller pick up the color picker device on the same GameObject. OnPointer accepts
 * a pointer only when the device's top UIs are set and validation passes. OnInteract, on a grip
 * press, records the current transform, grabs the device, disables its collider, stores the hand
 * side, shows its UI and snaps it to that hand.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class ColorPicker : MonoBehaviour, ITargetDefault
    {
        private DeviceColorPicker _device;
        [SerializeField] private bool _active = true;
        public bool active { get => _active; set => _active = value; }

        void Start()
        {
            // Fetched once here; OnPointer and OnInteract dereference it, so they rely on Start
            // having run first.
            _device = GetComponent<DeviceColorPicker>();
        }
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            var r = false;
            r |= _device.uiTopUIs != null && Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return r;
        }

        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice) && userDevice.input.buttonDown.Contains(ButtonID.grip))
            {
                _device.transformData.CopyFrom(transform);
                userDevice.activeUser.Grab(userDevice.side, _device.gameObject, animated: false);
                _device.SetColliderState(false);
                _device.side = userDevice.side;
                _device.ShowUI();
                
                _device.transform.SetParent(NotifyManager.instance.activeUser.GetHand(_device.side).transform);
                _device.transform.localPosition = Vector3.zero;
                _device.transform.localRotation = Quaternion.identity;
            }
        } 
    }
}
